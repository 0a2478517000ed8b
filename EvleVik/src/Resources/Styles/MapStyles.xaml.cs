using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Resources.Styles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapStyles : ResourceDictionary
	{
		/// <summary>
		/// Merged into app resources so the CurrLocationButton style resolves via StaticResource.
		/// </summary>
		public MapStyles()
		{
			// Loads the XAML styles; FontAwesomeRegular must already exist as a resource, or
			// loading fails.
			InitializeComponent();
		}
	}
}
