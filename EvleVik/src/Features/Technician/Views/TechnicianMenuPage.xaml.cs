using Xamarin.Forms;
using EvleVik.Features.Technician.ViewModels;
using Prism.Navigation;
using EvleVik.Features;
using EvleVik.Views.BaseViews;

namespace EvleVik.Features.Technician.Views
{
    public partial class TechnicianMenuPage : BaseContentPage<TechnicianMenuViewModel>
    {

        /// <summary>
        /// Created from XAML with the view model wired up by Prism's ViewModelLocator, so the
        /// constructor takes no services.
        /// </summary>
        public TechnicianMenuPage()
        {
            // Builds the XAML tree; item buttons reach ViewModel.ItemSelectedCommand through the
            // page name "Me".
            InitializeComponent();
        }

    }
}
