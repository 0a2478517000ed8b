using Prism.Commands;
using Prism.Logging;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvleVik.Features.Admin.ViewModels;
using EvleVik.Models;
using EvleVik.Services;

namespace EvleVik.Features.Admin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppConfigPopup : PopupPage
    {
        /// <summary>
        /// Layout comes from the paired XAML file, compiled at build time.
        /// Popup view; InitializeComponent must run first so XAML-declared controls exist before
        /// any use.
        /// </summary>
        public AppConfigPopup()
        {
            // Must run first; named elements from the XAML are null before it.
            InitializeComponent();
            SettingsView.Content = CreateSettingsContent();
        }

        /// <summary>
        /// Reloads after the opening animation, so the popup shows current values each time it
        /// appears. A null BindingContext makes vm null and throws, and so does a context of
        /// another type. The ?. guards only the command.
        /// </summary>
        protected override Task OnAppearingAnimationEndAsync()
        {
            var vm = (AppConfigViewModel)BindingContext;

            vm.ReloadCommand?.Execute();

            return base.OnAppearingAnimationEndAsync();
        }

        /// <summary>
        /// Returning true consumes the back press, so the popup can't be closed this way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private View CreateSettingsContent()
        {
            var reloadButton = new Button { Text = "Reload" };
            reloadButton.SetBinding(Button.CommandProperty, nameof(AppConfigViewModel.ReloadCommand));

            var transitButtonPicker = new Picker { ItemDisplayBinding = new Binding("Key") };
            transitButtonPicker.SetBinding(Picker.ItemsSourceProperty, nameof(AppConfigViewModel.TransitButtonValues));
            // The path points into AppSettings, so the picked item is written back there.
            transitButtonPicker.SetBinding(Picker.SelectedItemProperty, new Binding("AppSettings.TransitButton",
                converter: new Converters.PickerItemConverter(), converterParameter: transitButtonPicker));

            var pausedInBackgroundSwitch = new Switch();
            pausedInBackgroundSwitch.SetBinding(Switch.IsToggledProperty, "BleConfig.PausedInBackground.Value");

            var rssiWindowSlider = new Slider();
            rssiWindowSlider.SetBinding(Slider.MaximumProperty, "AnalyzerConstants.MaxRssiWindow");

            return new StackLayout
            {
                Children =
                {
                    reloadButton,
                    CreateValueEditor("AppSettings.PoiCompassTolerance"),
                    CreateValueEditor("AppSettings.AutoPlayPause"),
                    CreateValueEditor("AppSettings.NumOfPelvoNoBeeps"),
                    CreateValueEditor("AppSettings.DataCachingRadius"),
                    transitButtonPicker,
                    CreateRangeEditor("AnalyzerConstants.MaxScanTime", "BleConfig.ScanTime", "AnalyzerConstants.MinScanTime"),
                    CreateRangeEditor("AnalyzerConstants.MaxScanTime", "BleConfig.ScanPauseTime", "AnalyzerConstants.MinScanTime"),
                    CreateRangeEditor("AnalyzerConstants.MaxOperationTimeout", "BleConfig.OperationTimeout", "AnalyzerConstants.MinOperationTimeout"),
                    pausedInBackgroundSwitch,
                    rssiWindowSlider
                }
            };
        }

        private static View CreateValueEditor(string path)
        {
            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, path);

            // The label and the entry share one path, so the label shows the value the entry last
            // wrote back.
            var valueEntry = new Entry { Keyboard = Keyboard.Numeric };
            valueEntry.SetBinding(Entry.TextProperty, path);

            return new StackLayout { Children = { valueLabel, valueEntry } };
        }

        private static View CreateRangeEditor(string maximumPath, string valuePath, string minimumPath)
        {
            var valueSlider = new Slider();
            // Maximum is bound first. A Slider starts at 0..1 and throws if Minimum would exceed
            // Maximum, so a minimum above 1 needs the larger maximum in place. Value is then
            // clamped into whatever range holds.
            valueSlider.SetBinding(Slider.MaximumProperty, maximumPath);
            valueSlider.SetBinding(Slider.ValueProperty, valuePath);
            valueSlider.SetBinding(Slider.MinimumProperty, minimumPath);

            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, valuePath);

            return new StackLayout { Children = { valueSlider, valueLabel } };
        }
    }
}
