using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvleVik.Features.Settings.Models;
using EvleVik.Models.Enums;

namespace EvleVik.Resources.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Fonts : ResourceDictionary
    {
        private readonly double _fontFactor;

        public Fonts()
        {
            InitializeComponent();

            // Replaces the fixed XAML values with this platform's named sizes.
            this["DefaultFontSize"] = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            this["SmallFontSize"] = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            this["MediumFontSize"] = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            this["LargeFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            // Step between the platform's Large and Medium sizes, used to extrapolate sizes above
            // Large. Example: Medium 18 and Large 22 give 4, so Large+4 is 26 and Large+2*4 is 30.
            _fontFactor = Device.GetNamedSize(NamedSize.Large, typeof(Label)) - Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            // Overwrites the values just set when the saved setting is Medium or Large.
            Initialize(Settings.Instance.TextSize);

            // Re-runs Initialize whenever a TextSize is sent under the message name "TextSize", so
            // resources already in use pick up the new sizes.
            MessagingCenter.Subscribe<object, TextSize>(this, nameof(TextSize), (sender, arg) => { Initialize(arg); });
        }

        private void Initialize(TextSize textSize)
        {
            switch (textSize)
            {
                case TextSize.Default:

                    this["DefaultFontSize"] = Device.GetNamedSize(NamedSize.Default, typeof(Label));
                    this["SmallFontSize"] = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                    this["MediumFontSize"] = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    this["LargeFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label));

                    break;

                case TextSize.Medium:

                    this["DefaultFontSize"] = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    this["SmallFontSize"] = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    this["MediumFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    // Platform sizes stop at Large, so sizes beyond it are built by adding the
                    // step.
                    this["LargeFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + _fontFactor;

                    break;

                case TextSize.Large:

                    this["DefaultFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    this["SmallFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                    this["MediumFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + _fontFactor;
                    this["LargeFontSize"] = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 2 * _fontFactor;

                    break;

                default:
                    // Any TextSize value other than Default, Medium or Large throws here,
                    // including from the constructor.
                    throw new System.ArgumentOutOfRangeException(nameof(textSize), textSize, null);
            }
        }
    }
}
