using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Models;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;

namespace EvleVik.ViewModels
{
    public class AppMenuViewModel : ShBaseViewModel
    {
        public virtual AppInformation AppInformation => _appInformation;
        public virtual List<XfMenuItem> MenuItems => _contactMenuItems;

        public enum CommandId
        {
            None = 0,
            Settings,
            Account,                
            Messages,
            Information,
            ContactUs,
            PrivacyPolicy,
            Share,
            AppConfig,
            Home,
            Debug
        }
        /// <summary>
        /// Static, so every view model shares these item objects, and the IsVisible flags set in
        /// the constructor persist on them. Each new instance overwrites the Share, Account and
        /// AppConfig flags, and the last constructor run decides them for all.
        /// </summary>
        private static IEnumerable<XfMenuItem> AppMenuItems { get; } 
            = new List<XfMenuItem>
            {
                new XfMenuItem { Id = (int)CommandId.Settings, Name = nameof(AppResources.AppMenu_Settings), FAIcon = FontAwesome.FACog },
                new XfMenuItem { Id = (int)CommandId.Account, Name = nameof(AppResources.AppMenu_Account), FAIcon = FontAwesome.FAUserEdit },
                new XfMenuItem { Id = (int)CommandId.Information, Name = nameof(AppResources.AppMenu_Information), FAIcon = FontAwesome.FAInfoCircle },
                new XfMenuItem { Id = (int)CommandId.ContactUs, Name = nameof(AppResources.AppMenu_ContactUs), FAIcon = FontAwesome.FAAt },
                new XfMenuItem { Id = (int)CommandId.PrivacyPolicy, Name = nameof(AppResources.AppMenu_Legal), FAIcon = FontAwesome.FAFileCertificate },
                new XfMenuItem { Id = (int)CommandId.Share, Name = nameof(AppResources.AppMenu_Share), FAIcon = FontAwesome.FAShareAlt },
                new XfMenuItem { Id = (int)CommandId.AppConfig, Name = "App-Config", FAIcon = FontAwesome.FAGlobe },
                new XfMenuItem { Id = (int)CommandId.Home, Name = nameof(AppResources.AppMenu_Home), FAIcon = FontAwesome.FAHome }
            };
        /// <summary>
        /// Looks up by Id among the items above. It returns null for ids with no entry there, such
        /// as None, Messages and Debug.
        /// </summary>
        public static XfMenuItem MenuItem(CommandId commandId)
            => AppMenuItems.FirstOrDefault(menuItem => menuItem.Id == (int)commandId);

        readonly AppInformation _appInformation =
            PreferencesHelper<AppInformation>.GetFromPreferences();
        readonly List<XfMenuItem> _contactMenuItems;
        public virtual DelegateCommand<XfMenuItem> ItemSelectedCommand { get; }

        public AppMenuViewModel(INavigationService navigationService,
            IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = AppResources.AppMenu_Title;

            // Sharing is offered only when there is text to share, so an empty or missing
            // ShareApplicationText hides the entry.
            MenuItem(CommandId.Share).IsVisible = !string.IsNullOrEmpty(AppInformation.ShareApplicationText);

            // The Account entry follows the developer-options flag, not an account or role check.
            MenuItem(CommandId.Account).IsVisible = 
                Account.Instance.IsDeveloperOptionsEnabled;
            MenuItem(CommandId.AppConfig).IsVisible =
                Account.Instance.IsAdministrator;

            // This must run after the visibility flags are set, because it takes a one-time
            // snapshot. Flag changes made later do not reach this list.
            _contactMenuItems = AppMenuItems.Where(item => item.IsVisible).ToList();

            // A null selection, for example a cleared list selection, is treated as leaving the
            // menu.
            ItemSelectedCommand = new DelegateCommand<XfMenuItem>(async menuItem =>
            {
                if (menuItem is null)
                {
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    switch (menuItem.Id)
                    {
                        case (int)CommandId.Settings:
                            await NavigateToPageAsync("SettingsPage");
                            break;
                        case (int)CommandId.Account:
                            await NavigateToPageAsync("AccountPage");
                            break;
                        case (int)CommandId.Messages:
                            await DisplayToBeDoneAlertAsync(menuItem, Messages.FeatureNotSupported);

                            await NavigationService.GoBackAsync();

                            break;
                        case (int)CommandId.Information:
                            await NavigateToPageAsync("InformationPage");
                            break;
                        case (int)CommandId.ContactUs:
                            // Actions that do not open a page close the menu themselves afterwards
                            // by going back.
                            await InformationViewModel.EmailMessageToPelvoNo();

                            await NavigationService.GoBackAsync();
                            break;
                        case (int)CommandId.PrivacyPolicy:
                            await NavigateToPageAsync("PrivacyPolicyPage");
                            break;
                        case (int)CommandId.Share:
                            var request = new ShareTextRequest
                            {
                                Title = "PelvoNo",
                                Text = _appInformation.ShareApplicationText
                            };

                            await Share.RequestAsync(request);

                            await NavigationService.GoBackAsync();
                            break;
                        case (int)CommandId.AppConfig:
                            await NavigateToPopupAsync("AppConfigPopup");
                            break;
                        case (int)CommandId.Home:
                            await NavigationService.GoBackAsync();
                            break;
                        case (int)CommandId.Debug:
                            if (await DisplayAlertAsync("Confirm", "Generate test crash?", "Yes", "No"))
                            {
                                // The event is tracked before the throw so the crash can be
                                // matched to an analytics record with an invariant-culture
                                // timestamp.
                                Analytics.TrackEvent("GenerateTestCrash Event",
                                    new Dictionary<string, string>
                                    {
                                        {"Time", DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)},
                                    });
                                // Thrown on purpose after the user confirms, so it escapes the
                                // async command handler. Choosing No leaves the menu open.
                                throw new Exception("Generate-test-crash");
                            }
                            break;
                        // Any id without a case is rejected here, including None. New CommandId
                        // values need a case.
                        case (int)CommandId.None:
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            });
        }

        private async Task DisplayToBeDoneAlertAsync(XfMenuItem menuItem, string text)
        {
            // The alert title comes from the static item's Label, looked up by the selected item's
            // Id.
            await PageDialogService.DisplayAlertAsync(
                    MenuItem((CommandId)(menuItem.Id)).Label, text, "To-Be-Done");
        }

        private async Task NavigateToPageAsync(string pageName)
        {
            // The relative "../" path replaces the menu page with the target, so Back from the
            // target does not return to the menu.
            await NavigationService.NavigateAsync($"../{pageName}", TransitionType.SlideFromRight);
        }
  
        private async Task NavigateToPopupAsync(string popupName)
        {
            // Popups are pushed without "../", so the menu stays underneath.
            await NavigationService.NavigateAsync(popupName);
        }
    }
}
