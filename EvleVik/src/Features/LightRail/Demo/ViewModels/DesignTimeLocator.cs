namespace EvleVik.Features.LightRail.Demo.ViewModels
{
	internal static class DesignTimeLocator
	{
		/// <summary>
		/// Every entry is null; it only names view model types for design-time binding.
		/// </summary>
		public static LightRailMenuViewModel LightRailMenuViewModel => null;

		
		public static  LightRailPrefViewModel LightRailPrefViewModel=> null;

		public static StationListViewModel StationListViewModel => null;

		public static StationViewModel StationViewModel => null;

		public static TrainViewModel TrainViewModel => null;
	}
}
