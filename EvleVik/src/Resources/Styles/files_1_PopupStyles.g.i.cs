using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Resources.Styles {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PopupStyles : global::Xamarin.Forms.ResourceDictionary {
        
        public PopupStyles() {
            this.InitializeComponent();
        }
    }
}
