using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShEntry : ShEntryView
    {
        private static readonly System.Type DeclaringType = typeof(ShEntry);

        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(
            "IsPassword",
            typeof(bool),
            DeclaringType,
            default(bool)
        );

        public virtual bool IsPassword
        {
            // The inner Entry's masking follows this value.
            get { return (bool)GetValue(IsPasswordProperty); }
        }

        public ShEntry()
        {
            // Loads the XAML layout, whose bindings read this control's properties through the Me
            // reference.
            InitializeComponent();
        }
    }
}
