using Xamarin.Forms.Xaml;
using EvleVik.Features.LightRail.Demo.ViewModels;
using EvleVik.Features.LightRail.Demo.Views.Common;

namespace EvleVik.Features.LightRail.Demo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainPage : LightRailBasePage<TrainViewModel>
    {
        /// <summary>
        /// Layout, bindings and the NoTrain visibility triggers live in the XAML; the view model is
        /// autowired.
        /// </summary>
        public TrainPage()
        {
            // Must run first so XAML-declared elements and merged styles exist before use.
            InitializeComponent();
        }
    }
}
