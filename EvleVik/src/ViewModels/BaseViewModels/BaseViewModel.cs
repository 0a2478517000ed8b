using EvleVik.Models;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Prism;
using Prism.AppModel;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Helpers;
using Application = Xamarin.Forms.Application;
using Keyboard = Xamarin.Forms.Keyboard;
using DependencyService = Xamarin.Forms.DependencyService;
using Device = Xamarin.Forms.Device;
using EvleVik.Helpers.NuGet;

namespace EvleVik.ViewModels.BaseViewModels
{
    /// <summary>
    /// Base Model for all my ViewModels
    /// </summary>
#pragma warning disable IDE0040
    public class BaseViewModel : DebugViewModel, INavigationAware, INavigatedAware, IInitialize, IActiveAware, IDestructible
#pragma warning restore IDE0040
    {
#pragma warning disable IDE1006 // Naming Styles
        readonly INavigationService navigationService;
        readonly IPageDialogService dialogService;

        readonly DelegateCommand navigationCommand;
        readonly DelegateCommand toolsCommand;
        
        bool _isActive;
        string _title;
        string _subTitle;
        bool _isBusy;

        EventHandler isActiveChanged;
#pragma warning restore IDE1006 // Naming Styles

        [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
        [SuppressMessage("Style", "IDE1006:NamingStyles")]
        protected virtual INavigationService NavigationService => navigationService;
        [SuppressMessage("CodeQuality", "IDE0079:Remove unnecessary suppression")]
        [SuppressMessage("Style", "IDE1006:NamingStyles")]
        protected virtual IPageDialogService PageDialogService => dialogService;
        public virtual DelegateCommand NavigationCommand => navigationCommand;
        public virtual DelegateCommand ToolsCommand => toolsCommand;

        /// <summary>
        /// Gets the CanExecute status of the Navigation Command. Filters multiple navigation while processing
        /// </summary>
        /// <value>The can execute navigation command.</value>
        public virtual bool CanExecuteNavigationCommand => true;

        /// <summary>
        /// IActiveAware required event
        /// </summary>
        public virtual event EventHandler IsActiveChanged
        {
            add => isActiveChanged += value;
            remove => isActiveChanged -= value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        public virtual bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                    return;
                SetProperty(ref _isActive, value, RaiseIsActiveChanged);
            }
        }

        /// <summary>
        /// Gets or sets the context aware title of the View. Used to display a custom title on 
        /// the NavigationBar based upon the CurrentPage.Title, ViewModel.Title, or Default Title
        /// </summary>
        /// <value>The context aware title.</value>
        public virtual string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value))
                    return;
                SetProperty(ref _title, value);
                OnPropertyChanged(MemberNames.HelpText);
            }
        }

        /// <summary>
        /// Gets or sets the context aware title of the View. Used to display a custom title on 
        /// the NavigationBar based upon the CurrentPage.Title, ViewModel.Title, or Default Title
        /// </summary>
        /// <value>The context aware title.</value>
        public virtual string SubTitle
        {
            get => _subTitle;
            set
            {
                if (string.Equals(_subTitle, value))
                    return;
                SetProperty(ref _subTitle, value);
            }
        }

        public virtual string HelpText => Title;

        /// <summary>
        /// Used to determine if the Page should be Busy or not
        /// </summary>
        /// <value><c>true</c> if is busy; otherwise, <c>false</c>.</value>
        public virtual bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value)
                    return;
                SetProperty(ref _isBusy, value, OnBusyChanged);
                OnPropertyChanged(MemberNames.IsNotBusy);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is not busy.
        /// </summary>
        /// <value><c>true</c> if this instance is not busy; otherwise, <c>false</c>.</value>
        public virtual bool IsNotBusy => !IsBusy;

        protected virtual void OnBusyChanged()
        {
            RaisePropertyChanged(nameof(IsNotBusy));
        }

        public virtual bool IsAdministrator => Account.Instance.IsAdministrator;
		public virtual bool IsZalmetiaMidatia => IsSpecialAdministrator("special.admin@example.com");
		public virtual bool IsSolvaNo => IsSpecialAdministrator("solvano@example.com");
		public virtual bool IsAlonBodeg => IsSpecialAdministrator("alon.bodeg@example.com");

		private bool IsSpecialAdministrator(string user) =>
				IsAdministrator && Account.Instance.FullName.Equals(user, StringComparison.OrdinalIgnoreCase);

		public virtual bool IsDebug =>
#if DEBUG
            true;
#else
            false;
#endif

#pragma warning disable IDE1006 // Naming Styles
        public BaseViewModel(INavigationService navigationService, IPageDialogService dialogService)
#pragma warning restore IDE1006 // Naming Styles
        {
            this.navigationService = navigationService;
            this.dialogService = dialogService;

            navigationCommand = new DelegateCommand(OnExecuteNavigationCommand)
                .ObservesCanExecute(() => CanExecuteNavigationCommand);
            toolsCommand = new DelegateCommand(OnExecuteToolsCommand);
        }

        [SuppressMessage("Style", "IDE1006:NamingStyles")]
        protected virtual async void OnExecuteNavigationCommand() =>
            await NavigationService.GoBackAsync();

        protected virtual void OnExecuteToolsCommand()
        {
        }

#pragma warning disable IDE1006 // Naming Styles
        public virtual async void GoBack(INavigationParameters parameters = null)
        {
            await NavigationService.GoBackAsync(parameters);
        }
#pragma warning restore IDE1006 // Naming Styles

        public virtual void Initialize(INavigationParameters parameters)
        {
            if (this is IIAutoInitialize)
                AutoInitialize(parameters);
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
		{
		}
		public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
		}

		public virtual void AutoInitialize(INavigationParameters parameters)
		{
		}

		protected virtual void AutoInitialize<T>(INavigationParameters parameters, string key, Action<T> setPropertyValue)
		{
			if (!parameters.ContainsKey(key))
				return;
			var navigatedValue = parameters.GetValue<T>(key);
			setPropertyValue(navigatedValue);
		}
		protected virtual void AutoInitialize<T>(INavigationParameters parameters, string propertyName)
		{
			if (!parameters.ContainsKey(propertyName))
				return;
			var navigatedValue = parameters.GetValue<T>(propertyName);
            var propertyInfo = GetType().GetProperty(propertyName);
            propertyInfo?.SetValue(this, navigatedValue);
		}

		protected virtual void RaiseIsActiveChanged()
        {
            var theValue = IsActive;
            isActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void OnViewAppearing()
        {
		}

        public virtual void Destroy()
        {
		}

        #region PageDialogs

        public virtual Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return PageDialogService.DisplayAlertAsync(title, message, cancelButton);
        }

        public virtual Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return PageDialogService.DisplayAlertAsync(title, message, acceptButton, cancelButton);
        }

        /// <summary>
        /// Displays the action sheet asynchronous.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="buttons">Buttons.</param>
        public virtual Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            return PageDialogService.DisplayActionSheetAsync(title, buttons);
        }

        public virtual Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
        {
            return PageDialogService.DisplayActionSheetAsync(title, cancelButton, destroyButton, otherButtons);
        }

        public virtual Task<string> DisplayPromptAsync(
            string title,
            string message = null,
            string accept = "OK",
            string cancel = "Cancel",
            string placeholder = null,
            int maxLength = -1,
            Keyboard keyboard = null,
            string initialValue = "")
		{
            return Application.Current.MainPage.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
        }

        protected static async Task BrowseAsync(string uriString, BrowserLaunchMode browserLaunchMode = BrowserLaunchMode.External)
        {
            try
            {
                await Browser.OpenAsync(new Uri(uriString), browserLaunchMode);
            }
            catch (Exception ex)
            {
                // Unable to launch the browser
                ToastService.LongAlert(ex.Message);
            }
        }

        /// <summary>
        /// Open a native mobile app using a URL scheme.  If the app is not available,
        /// then open the browser and load a web page.
        /// </summary>
        /// <param name="androidPackageId">The Android PackageId to determine if the app is installed</param>
        /// <param name="iOSBundleUrlScheme">The iOS UrlScheme to determine if the app is installed</param>
        /// <param name="googlePlayUrl">If the native app is not installed</param>
        /// <param name="appleAppStoreUrl">If the native app is not installed</param>
        /// <returns></returns>
        protected static async Task<bool> OpenExternalApp(
            string androidPackageId,
            string iOSBundleUrlScheme,
            string googlePlayUrl,
            string appleAppStoreUrl)
        {
            IOpenExternalApp openExternalApp;
            try
            {
                var appUrl = OpenExternalAppHelper.ExternalAppUri(androidPackageId, iOSBundleUrlScheme);
                if (string.IsNullOrWhiteSpace(appUrl))
                    return false;
                openExternalApp = DependencyService.Get<IOpenExternalApp>();
                if (await openExternalApp.LaunchApp(appUrl))
                    return true;
            }
            catch (Exception e2)
            {
                Console.WriteLine($"{e2.GetType().Namespace}: {e2.Message}");
            }


            // Could not open the native app, so open the browser
            try
            {
                var uri = string.Empty;
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        uri = googlePlayUrl;
                        break;
                    case Device.iOS:
                        uri = appleAppStoreUrl;
                        break;

                    default:
                        break;
                }
                if (string.IsNullOrWhiteSpace(uri))
                    return false;
                return await Launcher.TryOpenAsync(uri);
            }
            catch (Exception e2)
            {
                Console.WriteLine($"{e2.GetType().Namespace}: {e2.Message}");
                return false;
            }
        }
#endregion
    }
}
