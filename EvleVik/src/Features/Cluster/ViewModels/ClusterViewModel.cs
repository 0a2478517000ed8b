using System;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.Cluster.Models;
using EvleVik.Features.Home.Helpers;
using EvleVik.Helpers;
using EvleVik.Helpers.NuGet;
using EvleVik.Models;
using EvleVik.Resources;
using EvleVik.ViewModels;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Dto;
using System.Collections.ObjectModel;

namespace EvleVik.Features.Cluster.ViewModels
{
    public class ClusterViewModel : ShBaseViewModel, IIAutoInitialize
    {
        #region Fields

        private ShDeviceDto _clusterDtoParameter;
        private ObservableCollection<ClusterMember> _items;
        private ClusterMember _currentClusterMember;
        private readonly DelegateCommand<ClusterMember> _selectItemCommand;
        private readonly DelegateCommand<ClusterMember> _navigateToCommand;
        private readonly DelegateCommand<XfMenuItem> _clusterDeviceCommand;

        #endregion

        public ClusterViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = string.Empty;
            _selectItemCommand = new DelegateCommand<ClusterMember>(ExecuteSelectItemCommand);
            _navigateToCommand = new DelegateCommand<ClusterMember>(ExecuteNavigateToCommand);
            _clusterDeviceCommand = new DelegateCommand<XfMenuItem>(ExecuteClusterCommand);
        }

        #region Properties, Indexers

        public virtual ShDeviceDto ClusterDtoParameter
        {
            get => _clusterDtoParameter;
            set
            {
                if (Equals(_clusterDtoParameter, value)) return;
                SetProperty(ref _clusterDtoParameter, value);
            }
        }

        public virtual ObservableCollection<ClusterMember> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public virtual string AccessibilityName => string.Empty;

        #endregion

        #region Commands

        public virtual DelegateCommand<ClusterMember> SelectItemCommand => _selectItemCommand;

        public virtual DelegateCommand<ClusterMember> NavigateToCommand => _navigateToCommand;

        public virtual DelegateCommand<XfMenuItem> ClusterDeviceCommand => _clusterDeviceCommand;

        public virtual ObservableCollection<XfMenuItem> MenuItems => _menuItems;
        #endregion

        private readonly ObservableCollection<XfMenuItem> _menuItems = new ObservableCollection<XfMenuItem>();

        public override void AutoInitialize(INavigationParameters parameters)
        {
            base.AutoInitialize(parameters);
            // This fills ClusterDtoParameter from the navigation parameters, so everything below
            // reads the value that was passed in.
            AutoInitialize<ShDeviceDto>(parameters, nameof(ClusterDtoParameter));

            if (!(ClusterDtoParameter is null))
            {
                Title = ClusterDtoParameter.ShortDescription;

                // This reuses the sequence when it is already an array, so it is enumerated only
                // once for both the emptiness check and the projection.
                var members = ClusterDtoParameter.ClusterMembers as ShDeviceDto[] ?? ClusterDtoParameter.ClusterMembers.ToArray();

                // An empty member list leaves Items null rather than an empty collection, so
                // command handlers that loop over Items must not be reached for an empty cluster.
                Items = members.Any()
                    ? new ObservableCollection<ClusterMember>(
                        members.Select(dto => new ClusterMember {Dto = dto}))
                    : null;

                // Create menu items
                if (!string.IsNullOrWhiteSpace(ClusterDtoParameter.ThePhone))
                {
                    MenuItems.Add(DeviceMenuViewModel.MenuItem(DeviceMenuViewModel.CommandId.Dial));
                }

                if (!string.IsNullOrWhiteSpace(ClusterDtoParameter.TheWebSite))
                {
                    MenuItems.Add(DeviceMenuViewModel.MenuItem(DeviceMenuViewModel.CommandId.Browse));
                }

                // This item is built here instead of coming from DeviceMenuViewModel.MenuItem,
                // because its label is the cluster's AppName.
                if (!string.IsNullOrWhiteSpace(ClusterDtoParameter.ExternalAppUri))
                {
                    var item = new XfMenuItem
                    {
                        Id = (int) DeviceMenuViewModel.CommandId.OpenExternalApp,
                        Name = ClusterDtoParameter.AppName,
                        FAIcon = FontAwesome.FAMobileAlt
                    };
                    MenuItems.Add(item);
                }

                // The toast below is reached only when no cluster parameter arrived with the
                // navigation.
                return;
            }

            ToastService.LongAlert("Cluster parameter is missing");
        }

        private async void ExecuteSelectItemCommand(ClusterMember arg)
        {
            // Only the tapped member stays marked. If arg is not in Items, every member ends up
            // unselected.
            foreach (var item in Items)
            {
                item.Selected = item == arg;
            }

            // Add deselection to previous marked cluster member
            if (_currentClusterMember != arg)
            {
                if (_currentClusterMember != null)
                {
                    // The member being left goes back to its first button, so selecting it again
                    // starts its command sequence over.
                    _currentClusterMember.CurrentButtonIndex = _currentClusterMember.FirstButtonIndex();

                    // Restore confirmation to unreachable device
                    _currentClusterMember.ConfirmCommandExecutionWhenDeviceUnreachable = ClusterMember.AlwaysConfirmCommandExecutionWhenDeviceUnreachable;
                }

                _currentClusterMember = arg;
                _currentClusterMember.CurrentButtonIndex = _currentClusterMember.FirstButtonIndex();
            }

            // Unless the prompt below is shown and cancelled, the command runs even when no
            // scanned device matches the identifier.
            var executeCommand = true;
            var device = _currentClusterMember.Dto != null
                ? Scanner.GetDeviceByIdentifier(_currentClusterMember.Dto.Identifier)
                : null;

            // Only real devices the scanner cannot see trigger the prompt. Virtual devices, and
            // members without a Dto, run without asking.
            if (device is null && _currentClusterMember.Dto?.IsVirtualDevice == false &&
                _currentClusterMember.ConfirmCommandExecutionWhenDeviceUnreachable)
            {
                executeCommand = await PageDialogService.DisplayAlertAsync(
                    AppResources.Cluster_DeviceUnreachableMessageTitle,
                    AppResources.Cluster_DeviceUnreachableMessageBody,
                    AppResources.Dictionary_Continue, AppResources.Dictionary_Cancel);

                if (executeCommand)
                {
                    // Once the user continues, the member stops asking until another member is
                    // selected, which restores the flag.
                    _currentClusterMember.ConfirmCommandExecutionWhenDeviceUnreachable = false;
                }
            }

            if (executeCommand)
            {
                // Execute command of currently marked button
                await new ButtonCommander(this, _currentClusterMember.CurrentButtonIndex, _currentClusterMember.Dto, device)
                    .ExecuteCommand();

                // At the end of the command execution, ask for the next button command
                var buttonIndex = _currentClusterMember.CurrentButtonIndex;
                // The cycle steps through indexes 0 to 4 and gives up after five tries, so a
                // member whose only defined button is the one just run lands back on it. For
                // example, from index 3 with buttons at 1 and 3 defined, the tries run 4, 0, 1 and
                // the next index becomes 1.
                var attempts = 0;
                do
                {
                    // Without a Dto no button can be found, so every try yields the first index
                    // and the loop ends only through the attempt limit.
                    buttonIndex = _currentClusterMember.Dto != null
                        ? (buttonIndex + 1) % 5
                        : _currentClusterMember.FirstButtonIndex();

                    // Prevent an endless loop
                    if (++attempts < 5) continue;

                    // On failure, go back to the last button on which the command was executed
                    buttonIndex = _currentClusterMember.CurrentButtonIndex;

                    break;
                } while (_currentClusterMember.Dto?.FindButtonByIndex(buttonIndex) == null);

                _currentClusterMember.CurrentButtonIndex = buttonIndex;
            }
        }

        private async void ExecuteNavigateToCommand(ClusterMember arg)
        {
            if (arg?.CanBeNavigateTo == true)
            {
                // Only virtual members with a location get here, because CanBeNavigateTo requires
                // both.
                await NavigationService.NavigateAsync("MapPage",
                    new NavigationParameters
                    {
                        {"Destination", arg.Dto.Location}
                    });
            }
        }

        private async void ExecuteClusterCommand(XfMenuItem arg)
        {
            if (arg is null) return;

            // Ids that match no handled command, including None, throw, so every menu item added
            // in AutoInitialize needs a case here.
            switch ((DeviceMenuViewModel.CommandId) arg.Id)
            {
                case DeviceMenuViewModel.CommandId.Dial:
                    await ExecuteCommand_Dial(ClusterDtoParameter);
                    break;

                case DeviceMenuViewModel.CommandId.Browse:
                    await ExecuteCommand_Browse(ClusterDtoParameter);
                    break;

                case DeviceMenuViewModel.CommandId.OpenExternalApp:
                    await ExecuteCommand_OpenExternalApp(ClusterDtoParameter);
                    break;

                case DeviceMenuViewModel.CommandId.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
