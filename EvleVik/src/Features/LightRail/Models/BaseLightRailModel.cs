using System.ComponentModel;

namespace EvleVik.Features.LightRail.Models
{
    /// <summary>
    /// PropertyChanged is declared but never raised here; the build's property weaving is relied on
    /// for change notifications.
    /// </summary>
    public class BaseLightRailModel : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;
        
        public virtual string Text { get; set; }

        public virtual string AccessibilityName { get; set; }

        public virtual bool Selected { get; set; } = false;


    }
}
