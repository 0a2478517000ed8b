using System.Collections.Generic;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.LightRail.Services;
using EvleVik.Features.LightRail.ViewModels.Common;

namespace EvleVik.Features.LightRail.ViewModels
{
    /// <summary>
    /// Lists a line's stops. Tapping a stop lets the user open either the stop view or the
    /// destination view for it.
    /// </summary>
    public class LightRailRouteViewModel : BaseLightRailViewModel
    {
        private readonly DelegateCommand<ObtenexStopViewModel> _selectCommand;
        private readonly DelegateCommand<ObtenexStopViewModel> _longPressedCommand;

        public LightRailRouteViewModel(ILightRailService lightRailService, INavigationService navigationService, IPageDialogService dialogService) : base(lightRailService, navigationService, dialogService)
        {
            _selectCommand = new DelegateCommand<ObtenexStopViewModel>(ExecuteSelectCommand);
            _longPressedCommand = new DelegateCommand<ObtenexStopViewModel>(ExecuteLongPressedCommand);
        }
        public virtual DelegateCommand<ObtenexStopViewModel> SelectCommand => _selectCommand;

        public virtual DelegateCommand<ObtenexStopViewModel> LongPressedCommand => _longPressedCommand;

        /// <summary>
        /// A parameter of "1" opens the stop page with a debug text. Null or any other value goes
        /// to the base handler.
        /// </summary>
        protected override async void OnExecuteDebugCommand(object commandParameter)
        {
            if (commandParameter == null)
            {
                base.OnExecuteDebugCommand(null);
            }
            else if (commandParameter.ToString() == "1")
            {
                await NavigationService.NavigateAsync("LightRailStopPage",
                    new NavigationParameters { { "DebugText", "something" } });
            }
            else
                base.OnExecuteDebugCommand(commandParameter);
        }

        private async void ExecuteSelectCommand(ObtenexStopViewModel arg)
        {
            // This stays empty unless a page button is tapped, so Close, or dismissing the sheet,
            // skips navigation.
            var pageName = string.Empty;

            // This is set before the sheet is shown so that its stop id can be passed once a page
            // is chosen.
            SelectedStop = arg;

            var actionSheetButtons = new List<Prism.Services.IActionSheetButton>();

            var pageNames = new[]
                 {
                     "LightRailStopPage",
                     "LightRailDestinationPage",
                 };

            for (int i = 0; i < pageNames.Length; i++)
            {
                // Copying to a local gives each button callback its own page name instead of
                // sharing the loop counter.
                var pgName = pageNames[i];
                var button = Prism.Services.ActionSheetButton.CreateButton(
                    pgName,
                    () =>
                    {
                        pageName = pgName;
                    });
                actionSheetButtons.Add(button);
            }

            actionSheetButtons.Add(Prism.Services.ActionSheetButton.CreateCancelButton(
                "Close",
                () =>
                {

                }));

            await DisplayActionSheetAsync($"Debug", actionSheetButtons.ToArray());

            if (!string.IsNullOrEmpty(pageName))
            {
                // The route id and the stop id are passed so the target page can find the same
                // line and stop.
                await NavigationService.NavigateAsync(pageName,
                new NavigationParameters {
                    { "RouteId", SelectedRoute.Dto.RouteId },
                    { "StopId", SelectedStop.Dto.StopId },
                });

                // The selection is cleared only after navigating. A cancelled sheet leaves the
                // stop selected.
                SelectedStop = null;
            }
        }

        private async void ExecuteLongPressedCommand(ObtenexStopViewModel arg)
        {
            SelectedStop = arg;
            await DisplayAlertAsync($"{GetType().Name} - LongPressed", arg.Dto.StopName, "Close");
        }
    }
}
