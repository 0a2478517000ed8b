using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Resources.Styles
{
    /// <summary>
    /// Class ListStyles.
    /// </summary>
    /// <seealso cref="Xamarin.Forms.ResourceDictionary" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListStyles : ResourceDictionary
    {
        public ListStyles()
        {
            // Loads the XAML; Colors is merged first so the theme colour StaticResource keys
            // resolve.
            InitializeComponent();
        }
    }
}
