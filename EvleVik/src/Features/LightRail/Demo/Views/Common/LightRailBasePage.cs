using EvleVik.Features.LightRail.Demo.ViewModels;
using EvleVik.Helpers;
using EvleVik.Views.BaseViews;

namespace EvleVik.Features.LightRail.Demo.Views.Common
{
    /// <summary>
    /// Base for light-rail demo pages; T must derive from LightRailBaseViewModel, so every page
    /// binds a light-rail view model.
    /// </summary>
    public class LightRailBasePage<T> : BaseContentPage<T> where T: LightRailBaseViewModel
    {
        public LightRailBasePage()
        {
            // Set in the constructor so each derived page shows a back arrow and ellipsis unless
            // it reassigns them.
            NavigationFAIcon = FontAwesome.FAArrowLeft;
            ToolsFAIcon = FontAwesome.FAEllipsisV;
        }
    }
}
