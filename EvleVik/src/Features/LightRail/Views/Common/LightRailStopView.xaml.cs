using EvleVik.Features.LightRail.ViewModels.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailStopView : ContentView
    {
        private static readonly System.Type DeclaringType = typeof(LightRailStopView);

        /// <summary>
        /// OneWay default binding; null default leaves both labels empty.
        /// </summary>
        public static readonly BindableProperty StopViewModelProperty =
            BindableProperty.Create("StopViewModel", typeof(ObtenexStopViewModel), DeclaringType, default(ObtenexStopViewModel), BindingMode.OneWay);

        /// <summary>
        /// Read-only from code; the value is set only through StopViewModelProperty, and the labels
        /// bind to it by element reference rather than BindingContext.
        /// </summary>
        public virtual ObtenexStopViewModel StopViewModel => (ObtenexStopViewModel)GetValue(StopViewModelProperty);

        public LightRailStopView()
        {
            InitializeComponent();
        }
    }
}
