/*
 * Shows a labelled switch with an icon. Its bindable properties carry the label text, the icon
 * string and the on/off state. The view lays itself out right-to-left when the current locale
 * reads that way.
 */
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShSwitch : ContentView
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(
            nameof(Label),
            typeof(string),
            typeof(ShEntry),
            string.Empty);

        public static readonly BindableProperty FaIconProperty = BindableProperty.Create(
            nameof(FaIcon),
            typeof(string),
            typeof(ShEntry),
            string.Empty);

        /// <summary>
        /// Value binds two-way by default, so toggling the switch writes back to the bound source
        /// without the consumer setting a mode.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value),
            typeof(bool),
            typeof(ShEntry),
            false,
            BindingMode.TwoWay);

        public virtual string Label => (string) GetValue(LabelProperty);

        public virtual string FaIcon => (string) GetValue(FaIconProperty);

        public virtual bool Value { get => (bool) GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public ShSwitch()
        {
            // Flow direction is chosen from the current culture before InitializeComponent runs.
            // Left-to-right cultures keep the default direction.
            if (LocaleService.CurrentCultureInfo.TextInfo.IsRightToLeft) FlowDirection = FlowDirection.RightToLeft;

            InitializeComponent();
        }
    }
}
