using EvleVik.Features.LightRail.ViewModels.Common;
using EvleVik.Views.BaseViews;

namespace EvleVik.Features.LightRail.Views
{
    /// <summary>
    /// Base page for light rail views; it ties each page to a view model derived from
    /// BaseLightRailViewModel.
    /// </summary>
    public class BaseLightRailPage<T> : BaseContentPage<T>
        where T : BaseLightRailViewModel
    {
    }
}
