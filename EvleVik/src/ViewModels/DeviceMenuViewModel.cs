using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Models;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;
using Xamarin.Essentials;

namespace EvleVik.ViewModels;

public class DeviceMenuViewModel : DeviceBaseViewModel
{
    /// <summary>
    /// Static and shared by all instances, so IsVisible set on an item here stays set for every
    /// later menu.
    /// </summary>
    private static IEnumerable<XfMenuItem> DeviceMenuItems { get; } = new List<XfMenuItem>
    {
        new() { Id = (int)CommandId.Compass, Name = nameof(AppResources.DeviceMenu_Compass), FAIcon = FontAwesome.FACompass },
        new() { Id = (int)CommandId.Dial, Name = nameof(AppResources.DeviceMenu_Dial), FAIcon = FontAwesome.FAPhone },
        new() { Id = (int)CommandId.Browse, Name = nameof(AppResources.DeviceMenu_Browse), FAIcon = FontAwesome.FAGlobe },
        new() { Id = (int)CommandId.OpenExternalApp, FAIcon = FontAwesome.FAMobileAlt },
        new() { Id = (int)CommandId.Share, Name = nameof(AppResources.DeviceMenu_Share), FAIcon = FontAwesome.FAShareAlt },
        new() { Id = (int)CommandId.Home, Name = nameof(AppResources.DeviceMenu_Home), FAIcon = FontAwesome.FAHome }
    };

    /// <summary>
    /// Id values in DeviceMenuItems are these enum values cast to int, and the selection handler
    /// casts them back.
    /// </summary>
    public enum CommandId { None, Dial, Browse, OpenExternalApp, Compass, Share, Home }

    private readonly AppInformation _appInformation = PreferencesHelper<AppInformation>.GetFromPreferences();

    public virtual AppInformation AppInformation => _appInformation;
    
    private readonly ObservableCollection<XfMenuItem> _menuItems = new();
    
    /// <summary>
    /// Returns null for an id not in the list, such as None.
    /// </summary>
    public static XfMenuItem MenuItem(CommandId commandId) => DeviceMenuItems.FirstOrDefault(menuItem => menuItem.Id == (int)commandId);

    public virtual ObservableCollection<XfMenuItem> MenuItems => _menuItems;
    
    private readonly DelegateCommand<XfMenuItem> _itemSelectedCommand;

    public virtual DelegateCommand<XfMenuItem> ItemSelectedCommand => _itemSelectedCommand;
    
    public DeviceMenuViewModel(INavigationService navigationService, IPageDialogService dialogService) 
        : base(navigationService, dialogService, CommandId.None)
    {
        // Share is hidden when there is no share text, so ShareDeviceAsync is only reached with a
        // non-empty template.
        MenuItem(CommandId.Share).IsVisible = !string.IsNullOrEmpty(AppInformation.ShareDeviceText);

        foreach (var menuItem in DeviceMenuItems)
        {
            if (menuItem.IsVisible)
            {
                // The static OpenExternalApp entry has no name; a new item named after the current
                // device's app is added instead, and only when the device has an external app uri.
                if (menuItem.Id == (int) CommandId.OpenExternalApp)
                {
                    // Add "OpenExternalApp" only if there is an "ExternalAppUri".
                    if (ShDevice.Current.DeviceDto is { ExternalAppUri: not null } 
                        && !string.IsNullOrEmpty(ShDevice.Current.DeviceDto.ExternalAppUri))
                    {
                        // Add menu item for third-party app by name.
                        MenuItems.Add(new XfMenuItem { Id = (int) CommandId.OpenExternalApp, Name = ShDevice.Current.DeviceDto.AppName, FAIcon = FontAwesome.FAMobileAlt });
                    }
                }
                else
                {
                    MenuItems.Add(menuItem);
                }
            }
        }

        // A null item comes from a selection not in the list and only navigates back.
        _itemSelectedCommand = new(async menuItem =>
        {
            // Go back when not an item from the list.
            if (menuItem == null)
            {
                await NavigationService.GoBackAsync();

                return;
            }

            var commandId = (CommandId) menuItem.Id;

            switch (commandId)
            {
                case CommandId.Dial:
                    await ExecuteCommand_Dial(ShDevice.Current.DeviceDto);
                    await NavigationService.GoBackAsync();
                    break;
                case CommandId.Browse:
                    await ExecuteCommand_Browse(ShDevice.Current.DeviceDto);
                    await NavigationService.GoBackAsync();
                    break;
                case CommandId.OpenExternalApp:
                    await ExecuteCommand_OpenExternalApp(ShDevice.Current.DeviceDto);
                    await NavigationService.GoBackAsync();
                    break;
                case CommandId.Compass:
                    await NavigateToPage("CompassPage");
                    break;
                
                // Any failure or cancellation while sharing is swallowed, and the menu still goes
                // back afterwards.
                case CommandId.Share:
                    try
                    {
                        // IsBusy is reset in finally so the page is never left busy after an
                        // exception.
                        IsBusy = true;

                        using CancellationTokenSource cts = FACancellationTokenSource = new();

                        await ShareDeviceAsync(FACancellationTokenSource.Token);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        IsBusy = false;
                    }

                    await NavigationService.GoBackAsync();
                    break;
                case CommandId.Home:
                    await NavigationService.GoBackAsync();
                    break;
                
                case CommandId.None:
                default:
                    // None and unknown ids are never in MenuItems, so reaching here means an id
                    // outside the menu.
                    throw new ArgumentOutOfRangeException();
            }
        });
    }
    
    private async Task ShareDeviceAsync(CancellationToken token)
    {
        // text from AppInformation properties.
        string result = AppInformation.ShareDeviceText;
        
        Location? location = null;

        // Location is only fetched when the text has a placeholder that needs it; if no fix is
        // found nothing is shared.
        if (result.Contains("{LOCATION}") || result.Contains("{ADDRESS}"))
        {
            ToastService.LongAlert("Finding your location", false);
            location = await GeoLocatorHelper.GetLocationAsync(GeolocationAccuracy.Default, token);

            if (location == null)
            {
                return;
            }
        }

        // Checked after the slow location lookup so a cancelled share does not go on to build text
        // or open the share sheet.
        token.ThrowIfCancellationRequested();

        if (result.Contains("{LOCATION}"))
        {
            // With latitude 48.1 and longitude 11.5 the placeholder becomes a maps search link
            // ending in query=48.1,11.5.
            result = result.Replace("{LOCATION}", FormattableString.Invariant($"https://www.google.com/maps/search/?api=1&query={location.Latitude},{location.Longitude}"));
        }

        if (result.Contains("{ADDRESS}"))
        {
            // Location is non-null here because an {ADDRESS} placeholder made the earlier lookup
            // required.
            var address = await location.GetAddressAsync();
            
            result = result.Replace("{ADDRESS}", address);
        }

        if (!string.IsNullOrEmpty(result))
        {
            // Checked again after the address lookup, just before the share sheet opens.
            token.ThrowIfCancellationRequested();

            await Share.RequestAsync(new ShareTextRequest
            {
                Title = "PelvoNo",
                Text = result,
            });
        }        
    }

    /// <summary>
    /// The "../" prefix tells Prism to navigate relative to the parent, so the new page replaces
    /// this menu rather than stacking above it.
    /// </summary>
    private async Task NavigateToPage(string pageName)
    {
        // NOTE: a custom page transition on navigation to this (modal) page will cover a base page which has its own page transition.
        await NavigationService.NavigateAsync($"../{pageName}", 
            transitionType:TransitionType.CurveUp, 
            parameters: new NavigationParameters { {"param-name", "param-value"} });
    }
}
