namespace EvleVik.Features.Favorites.Views
{
	public partial class FavoriteLocationsPage
	{
		/// <summary>
		/// Code-behind only loads XAML; Prism autowiring attaches the view model.
		/// </summary>
		public FavoriteLocationsPage()
		{
			InitializeComponent();
		}
	}
}
