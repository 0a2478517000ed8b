namespace EvleVik.Resources.Styles {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ImplicitStyles : global::Xamarin.Forms.ResourceDictionary {
        /// <summary>
        /// Merged Colors dictionary supplies the StaticResource keys; InitializeComponent must load
        /// it before styles resolve.
        /// </summary>
        public ImplicitStyles() {
            this.InitializeComponent();
        }
    }
}
