using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Models;

namespace EvleVik.Features.Technician.ViewModels
{
  public class TechnicianMenuViewModel : TechnicianBaseViewModel
  {
    /// <summary>
    /// Each Id is cast to CommandId when selected, so every Id must equal its matching enum value.
    /// </summary>
    private static IEnumerable<XfMenuItem> DeviceMenuItems { get; } = new List<XfMenuItem>
    {
      new XfMenuItem {Id = 1, Name = "Device Properties", FAIcon = FontAwesome.FAPencil},
      new XfMenuItem {Id = 2, Name = "Button 1", FAIcon = FontAwesome.FABorderAll},
      new XfMenuItem {Id = 3, Name = "Button 2", FAIcon = FontAwesome.FABorderAll},
      new XfMenuItem {Id = 4, Name = "Button 3", FAIcon = FontAwesome.FABorderAll},
      new XfMenuItem {Id = 5, Name = "Points of Interest", FAIcon = FontAwesome.FACompass},
      new XfMenuItem {Id = 6, Name = "RSSI Proximity Calculator", FAIcon = FontAwesome.FACalculator},
      new XfMenuItem {Id = 7, Name = "Home", FAIcon = FontAwesome.FAHome}
    };

    private readonly List<XfMenuItem> _menuItems;

    public virtual List<XfMenuItem> MenuItems => _menuItems;

    private readonly DelegateCommand<XfMenuItem> _itemSelectedCommand;

    public virtual DelegateCommand<XfMenuItem> ItemSelectedCommand => _itemSelectedCommand;

    public TechnicianMenuViewModel(INavigationService navigationService, IPageDialogService dialogService) :
      base(navigationService, dialogService)
    {
      // Non-beta testers lose the RSSI calculator entry. It is hidden before the visible items are
      // copied into _menuItems.
      if (!Account.Instance.IsBetaTester)
      {
        var rssiProximityMenu = DeviceMenuItems.FirstOrDefault(menuItem => menuItem.Id == 6);
        if (rssiProximityMenu != null)
          rssiProximityMenu.IsVisible = false;
      }

      // Only visible items are listed, so the command receives just these entries.
      _menuItems = DeviceMenuItems.Where(item => item.IsVisible).ToList();

      // Exceptions are written to the console and reported, not rethrown from the async command.
      _itemSelectedCommand = new DelegateCommand<XfMenuItem>(async menuItem =>
      {
        try
        {
          await ExecuteItemSelectedCommand(menuItem);
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex);
          HandleException(ex);
        }
      });
    }

    protected override async void OnExecuteNavigationCommand()
    {
      // Managed by hamburger icon; should always navigate to HomePage no matter what navigation stack is in place 
      await NavigationService.NavigateAsync("/" + App.NavigationPage + "/HomePage");
    }

    

    private async Task ExecuteItemSelectedCommand(XfMenuItem menuItem)
    {
      // A null selection navigates back instead of opening a page.
      if (menuItem == null)
      {
        await NavigationService.GoBackAsync();
        return;
      }
      
      var commandId = (CommandId) menuItem.Id;

      // The parameters keep the originally chosen command id, even when the selection is later
      // redirected to Properties.
      var navigationParameters = new NavigationParameters
      {
        {"DeviceIdentifierParameter", DeviceIdentifierParameter},
        {"BleDeviceTypeParameter", BleDeviceTypeParameter},
        {"CommandIdParameter", commandId}
      };

      switch (commandId)
      {
        case CommandId.Button1:
        case CommandId.Button2:
        case CommandId.Button3:
          // An Id of zero marks an unsaved device. Ok redirects to the properties page, and Cancel
          // stays on the menu without navigating.
          if (DeviceDto.Id == 0)
          {
            if (await PageDialogService.DisplayAlertAsync(
              "New Device",
              "First, you have to fill the device properties",
              "Ok", "Cancel"))
              commandId = CommandId.Properties;
            else
              return;
          }

          break;
        case CommandId.Poi:
          if (DeviceDto.Id == 0)
          {
            if (await PageDialogService.DisplayAlertAsync(
              "New Device",
              "First, you have to fill the device properties",
              "Ok", "Cancel"))
              commandId = CommandId.Properties;
            else
              return;
          }

          break;
        case CommandId.None:
        case CommandId.Properties:
        case CommandId.ProximityCalc:
        case CommandId.Home:
        default:
          break;
      }

      // Si el id es cero, indica que el device es nuevo y por lo tanto aun no inserta, no se pueden 
      // generar puntos de interes ni propiedades de boton 
      switch (commandId)
      {
        case CommandId.Properties:
          await NavigateToPage("DevicePropertiesPage", navigationParameters);
          break;
        case CommandId.Button1:
        case CommandId.Button2:
        case CommandId.Button3:
          await NavigateToPage("ButtonPropertiesPage", navigationParameters);
          break;
        case CommandId.Poi:
          // The compass page receives the device DTO itself and opens in technician mode.
          navigationParameters.Add("TechnicianMode", true);
          navigationParameters.Add("DeviceDto", DeviceDto);
          await NavigateToPage("CompassPage", navigationParameters);
          break;
        case CommandId.ProximityCalc:
          navigationParameters.Add("DeviceIdentifierParameter", DeviceIdentifierParameter);
          navigationParameters.Add("BleDeviceTypeParameter", BleDeviceTypeParameter);
          await NavigateToPage("ProximityCalcPage", navigationParameters);
          break;
        case CommandId.Home:
          // Home reuses the hamburger navigation, so it always resets the stack to HomePage.
          NavigationCommand.Execute();
          break;
        case CommandId.None:
        default:
          // Any id outside the menu set, including None, is rejected.
          throw new ArgumentOutOfRangeException();
      }
    }

    private async Task NavigateToPage(string pageName, NavigationParameters navigationParameters) =>
      await NavigationService.NavigateAsync(pageName, TransitionType.Default, navigationParameters);
  }
}
