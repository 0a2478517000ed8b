/*
 * Binds compiled XAML markup to a ShEntryView subclass when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShEditor : ShEntryView
	{
		public ShEditor()
		{
			// Builds the XAML-defined elements; they don't exist before this call.
			InitializeComponent();
		}
	}
}
