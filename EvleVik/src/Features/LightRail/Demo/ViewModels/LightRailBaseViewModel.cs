using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;

namespace EvleVik.Features.LightRail.Demo.ViewModels
{
	public class DebugViewModel : BindableBase
	{
		public bool DebugViewMode = false;
		
		/// <summary>
		/// Colours stay transparent until debug mode is on, so bound page areas only show their
		/// tint after ToggleView.
		/// </summary>
		public virtual Color ByPelvoNoColor => (!DebugViewMode) ? Color.Transparent : Color.Yellow;
		public virtual Color ByAlexColor => (!DebugViewMode) ? Color.Transparent : Color.CornflowerBlue;
		public virtual Color ByMotColor => (!DebugViewMode) ? Color.Transparent : Color.LimeGreen;
		/// <summary>
		/// DebugViewMode is a plain field, so the colour getters are re-read only when these
		/// notifications fire.
		/// </summary>
		public virtual void ToggleView()
		{
			DebugViewMode = !DebugViewMode;
			RaisePropertyChanged("ByPelvoNoColor");
			RaisePropertyChanged("ByAlexColor");
			RaisePropertyChanged("ByMotColor");
		}
		
		/// <summary>
		/// Shared by every page, so toggling from any screen tints all of them.
		/// </summary>
		public static DebugViewModel Instance { get; } = new DebugViewModel();
		
	}


	public class LightRailBaseViewModel : ShBaseViewModel
	{
		protected List<IActionSheetButton> _debugActionButtons;

		protected readonly bool _hebrew;

		public LightRailBaseViewModel(INavigationService navigationService, IPageDialogService dialogService)
			: base(navigationService, dialogService)
		{
			Title = "Jerusalem Light Rail";
			_hebrew = Settings.CultureInfoName.Equals("he");
		}

		protected override async void OnExecuteToolsCommand()
		{
			// The tools sheet appears only when a derived view model has filled this list; null or
			// empty does nothing.
			if (_debugActionButtons?.Any() == true)
			{
				// Copied so the debug toggle and Close buttons are never appended to the shared
				// list.
				var buttons = _debugActionButtons.ToList();
				// The label names the state the tap switches to, read when the sheet is built.
				buttons.Add(ActionSheetButton.CreateButton($"Turn debug view mode {(DebugViewModel.Instance.DebugViewMode ? "OFF" : "ON")}", () => { DebugViewModel.Instance.ToggleView(); }));
				buttons.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
				await DisplayActionSheetAsync("SIMULATOR", buttons.ToArray());
			}
		}

		protected virtual void SendBeepingCommand(bool showToast = true)
		{
			VibrationHelper.TryVibrate();

			if (showToast)
				ToastService.LongAlert("Follow the beeping device", false);
		}
	}

}
