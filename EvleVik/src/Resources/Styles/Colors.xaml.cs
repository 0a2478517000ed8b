using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Resources.Styles {
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Colors : global::Xamarin.Forms.ResourceDictionary {
        
        /// <summary>
        /// Loads the XAML keys; OnPlatform entries reference keys defined above them via
        /// StaticResource.
        /// </summary>
        public Colors() {
            this.InitializeComponent();
        }
    }
}
