using Prism;
using Prism.Ioc;

namespace EvleVik.Droid
{
    /// <summary>
    /// The head's services reach the app through DependencyService, so the container gets nothing more here.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
