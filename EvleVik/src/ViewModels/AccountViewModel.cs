using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using EvleVik.Models.Enums;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;

namespace EvleVik.ViewModels
{
    public class AccountViewModel : AppBaseViewModel
    {
        public static class MyStrings
        {
            public static string Delete => AppResources.Account_Delete;
            public static string DeleteConfirmation => AppResources.Account_DeleteConfirmation;
            public static string Profile => AppResources.Account_Profile;
        }
        #region Fields

        private Gender? _gender;
        private readonly XfPickerItemsSource GenderPickerItemSource = EnumExtension.GetPickerItemsSource<Gender>();

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the pending value, not Account.Gender, which lags until navigation away.
        /// </summary>
        public virtual Gender? Gender
        {
            get => _gender;
            set => SetProperty(ref _gender, value);
        }
        public virtual Account Account => Account.Instance;
        public virtual XfPickerItemsSource GenderValues => GenderPickerItemSource;
        public virtual DelegateCommand EditProfileCommand { get; }
        public virtual DelegateCommand SkipProfileCommand { get; }
        #endregion

        public AccountViewModel(
          INavigationService navigationService,
          IPageDialogService dialogService)
          : base(navigationService: navigationService, dialogService: dialogService, AppMenuViewModel.CommandId.Account)
        {
            _gender = Account.Gender;
            EditProfileCommand = new DelegateCommand(async () => await HandleEditProfile());
            SkipProfileCommand = new DelegateCommand(async () => await HandleSkipProfile());
        }

        /// <summary>
        /// Declared async void because it overrides a void hook, so exceptions thrown after the
        /// dialog returns are not observed by any caller.
        /// </summary>
        protected override async void OnExecuteToolsCommand()
        {
            string message = MyStrings.DeleteConfirmation;
            bool willDelete = await PageDialogService.DisplayAlertAsync(title: MyStrings.Delete, message: message, acceptButton: Translator.Yes, cancelButton: Translator.No);
            if (willDelete)
            {
                Account.Clear();
                // Re-read after Clear so that leaving the screen writes back the cleared gender
                // rather than the one held before deletion.
                Gender = Account.Gender;
                Account.SetToPreferences();
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Gender is only copied into the account here, on leaving, so edits made while the
            // screen is open stay local until then.
            Account.Gender = _gender;
            // A non-admin's password is dropped before saving, so it never persists past this
            // screen; an admin's is kept.
            if (!Account.IsAdminAccount)
                Account.Password = string.Empty;
            Account.SetToPreferences();
        }

        private async Task HandleEditProfile()
        {
            await DisplayAlertAsync(
                "Account-Profile-Page",
                new NotImplementedException().Message,
                "Close");
        }

        /// <summary>
        /// Only the four impairment flags are reset; gender and the rest of the account stay until
        /// OnNavigatedFrom saves them.
        /// </summary>
        private async Task HandleSkipProfile()
        {
            Account.VisualImpairment = false;
            Account.PhysicalImpairment = false;
            Account.HearingImpairment = false;
            Account.CognitiveImpairment = false;
            await NavigationService.GoBackAsync();
        }
    }
}
