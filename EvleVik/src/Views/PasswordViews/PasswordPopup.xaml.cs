using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Views.PasswordViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordPopup
    {
        public PasswordPopup()
        {
            InitializeComponent();
            // Focus is set on Appearing so the keyboard opens on the current-password field once
            // shown.
            Appearing += (s, e) => CurPasswordEntry.Focus();
        }
    }
}
