using EvleVik.Extensions;
using EvleVik.Features.Maps.ViewModels;
using EvleVik.Features.Maps.Views;
using EvleVik.Helpers;
using EvleVik.Models;
using EvleVik.Views.BaseViews;
using System.Reactive.Linq;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Maps.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapPage : BaseContentPage<MapViewModel>
	{
		public MapPage () : base()
		{
			InitializeComponent ();

			this.NavigationFAIcon = Helpers.FontAwesome.FAArrowLeft;
			// Only administrators get a tools icon; for everyone else it is null, and the value is
			// read once, when the page is constructed.
			this.ToolsFAIcon = Account.Instance.IsAdministrator ? Helpers.FontAwesome.FATools : null;
		}
	}
}
