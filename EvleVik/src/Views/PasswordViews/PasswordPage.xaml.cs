using EvleVik.Helpers;
using EvleVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Views.PasswordViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPage
    {
        /// <summary>
        /// Code-behind for the four-digit password screen; the view model is wired by Prism.
        /// </summary>
        public PasswordPage()
        {
            InitializeComponent();

            // Back arrow icon for the page's navigation bar; the base page reads NavigationFAIcon.
            NavigationFAIcon = FontAwesome.FAArrowLeft;
        }
    }
}
