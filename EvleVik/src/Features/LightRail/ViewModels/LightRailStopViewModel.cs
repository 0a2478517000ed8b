using System.Collections.ObjectModel;
using System.Linq;
using EvleVik.Features.LightRail.Models;
using EvleVik.Features.LightRail.Services;
using EvleVik.Features.LightRail.ViewModels.Common;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace EvleVik.Features.LightRail.ViewModels
{
    /// <summary>
    /// Shows a sample list of 25 entries and marks the tapped or long-pressed entry as selected.
    /// </summary>
    public class LightRailStopViewModel : BaseLightRailViewModel
    {
        private readonly ObservableCollection<BaseLightRailModel> _items = new ObservableCollection<BaseLightRailModel>();
        private readonly DelegateCommand<BaseLightRailModel> _selectCommand;
        private readonly DelegateCommand<BaseLightRailModel> _longPressedCommand;

        public LightRailStopViewModel(ILightRailService lightRailService, INavigationService navigationService, IPageDialogService dialogService) : base(lightRailService, navigationService, dialogService)
        {
            _selectCommand = new DelegateCommand<BaseLightRailModel>(ExecuteSelectCommand);
            _longPressedCommand = new DelegateCommand<BaseLightRailModel>(ExecuteLongPressedCommand);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The list is filled only when it is empty, so coming back to this page does not add
            // the entries again.
            if (!Items.Any())
            {
                // The entries are numbered No.0 through No.24 and prefixed with the view model's
                // type name.
                for (int i = 0; i < 25; i++)
                {
                    Items.Add(new BaseLightRailModel { Text = $"{GetType().Name} No.{i}" });
                }
            }
        }

        public virtual ObservableCollection<BaseLightRailModel> Items => _items;

        public virtual DelegateCommand<BaseLightRailModel> SelectCommand => _selectCommand;

        public virtual DelegateCommand<BaseLightRailModel> LongPressedCommand => _longPressedCommand;

        protected virtual void SelectItem(BaseLightRailModel arg)
        {
            foreach (var item in Items)
            {
                // Exactly one item ends up selected, the one matching arg by reference. An arg not
                // in the list clears every selection.
                item.Selected = item == arg;
            }
        }

        private async void ExecuteSelectCommand(BaseLightRailModel arg)
        {
            SelectItem(arg);
            await DisplayAlertAsync($"{GetType().Name} - Select", arg.Text, "Close");
        }

        private async void ExecuteLongPressedCommand(BaseLightRailModel arg)
        {
            SelectItem(arg);
            await DisplayAlertAsync($"{GetType().Name} - LongPressed", arg.Text, "Close");
        }
    }
}
