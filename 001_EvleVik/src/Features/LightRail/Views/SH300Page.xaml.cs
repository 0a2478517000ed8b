using EvleVik.Features.LightRail.ViewModels;
using EvleVik.Helpers;
using EvleVik.Views.BaseViews;

namespace EvleVik.Features.LightRail.Views
{
    public partial class Sh300Page : BaseContentPage<Sh300ViewModel>
    {
        /// <summary>
        /// Page for the Sh300 view model; content comes from the XAML file, this only sets header
        /// icons.
        /// </summary>
        public Sh300Page()
        {
            // Must run first so markup-defined content exists before the base page uses its icon
            // properties.
            this.InitializeComponent();
            this.NavigationFAIcon = FontAwesome.FAArrowLeft;
            this.ToolsFAIcon = FontAwesome.FACog;
        }
    }
}
