using System.Windows.Input;
using EvleVik.Helpers;
using EvleVik.Effects;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Home.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeButton : BaseContentView
    {
        public static readonly BindableProperty ButtonIdProperty =
            BindableProperty.Create(
                nameof(ButtonId),
                typeof(string),
                typeof(HomeButton));
        public virtual string ButtonId => (string)GetValue(ButtonIdProperty);

        public static readonly BindableProperty InfoTextProperty =
            BindableProperty.Create(
                nameof(InfoText),
                typeof(string),
                typeof(HomeButton));
        public virtual string InfoText => (string)GetValue(InfoTextProperty);

        /// <summary>
        /// Defaults to the info icon; the speed-dial trigger in the XAML replaces the displayed
        /// text with the phone icon.
        /// </summary>
        public static readonly BindableProperty InfoIconProperty =
            BindableProperty.Create(
                nameof(InfoIcon),
                typeof(string),
                typeof(HomeButton),
                FontAwesome.FAInfoCircle);
        public virtual string InfoIcon => (string)GetValue(InfoIconProperty);

        /// <summary>
        /// Defaults to true, so the corner button appears whenever InfoText is non-empty unless
        /// this is turned off.
        /// </summary>
        public static readonly BindableProperty HasInfoButtonProperty =
            BindableProperty.Create(
                nameof(HasInfoButton),
                typeof(bool),
                typeof(HomeButton),
                true);
        public virtual bool HasInfoButton => (bool)GetValue(HasInfoButtonProperty);

        public static readonly BindableProperty SpeedDialButtonProperty =
            BindableProperty.Create(
                nameof(SpeedDialButton),
                typeof(bool),
                typeof(HomeButton));
        public virtual bool SpeedDialButton => (bool)GetValue(SpeedDialButtonProperty);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(
                nameof(TextColor),
                typeof(Color),
                typeof(HomeButton));
        public virtual Color TextColor => (Color)GetValue(TextColorProperty);

        public static BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand), typeof(HomeButton));
        public virtual ICommand Command => (ICommand)GetValue(CommandProperty);

        public static BindableProperty LongPressedCommandProperty = BindableProperty.Create(
            nameof(LongPressedCommand),
            typeof(ICommand), typeof(HomeButton));
        public virtual ICommand LongPressedCommand => (ICommand)GetValue(LongPressedCommandProperty);

        public static BindableProperty InfoCommandProperty = BindableProperty.Create(
            nameof(InfoCommand),
            typeof(ICommand), typeof(HomeButton));
        public virtual ICommand InfoCommand => (ICommand)GetValue(InfoCommandProperty);

        public HomeButton()
        {
            InitializeComponent();

            // Read once at construction; the lambdas below capture this value, so a font scale
            // change after creation isn't picked up.
            var fontScale = DependencyService.Get<IFontScale>().Value;

            // Font size is a fraction of the rendered height, divided by the system font scale so
            // the platform's own scaling doesn't enlarge it again. At height 100 and scale 1.25
            // this gives 100 * 0.6 / 1.25 = 48. It is recomputed on every size change because
            // Height is not final until layout.
            MainButton.SizeChanged += (sender, args) =>
                MainButton.FontSize = MainButton.Height * 0.6 / fontScale;
            // Sized from MainButton's height, not its own, so the corner icon stays at a tenth of
            // the tile. This handler only runs when InfoButton's own size changes, so it can lag
            // if MainButton resizes alone.
            InfoButton.SizeChanged += (sender, args) =>
                InfoButton.FontSize = MainButton.Height * 0.1 / fontScale;
        }
    }
}
