using Prism.Mvvm;
using Prism.Navigation;
using Prism.Ioc;
using EvleVik.Helpers;

namespace EvleVik.Models
{
    /// <summary>
    /// Lets code outside the model raise change notification for a property by name.
    /// </summary>
    public class XfBindableBase : BindableBase
    {
        public virtual void ForcePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
