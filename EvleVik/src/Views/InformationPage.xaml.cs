using EvleVik.ViewModels;
using EvleVik.Views.BaseViews;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Views
{
    /// <summary>
    /// 
    /// InformationPage
    /// 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationPage : BaseContentPage<InformationViewModel>
    {

        /// <summary>
        /// Hands the base page the first dummy accessibility element declared in the XAML, so
        /// renaming or removing that element breaks this.
        /// </summary>
        public override VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;

        public InformationPage()
        {
	        // Must run first: FirstDummyAccessibilityElement stays null until the XAML is loaded
	        // here.
	        InitializeComponent();
        }

    }

}
