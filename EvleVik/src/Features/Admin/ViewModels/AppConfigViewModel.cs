using Prism.Navigation;
using EvleVik.ViewModels.BaseViewModels;
using Prism.Commands;
using EvleVik.BLE.RssiAnalyzer;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Models;
using EvleVik.Models.Dto;
using SH.Shared;
using SH.Shared.Transit;
using Prism.Services;

namespace EvleVik.Features.Admin.ViewModels
{
    /// <summary>
    /// View model for the config screen; it edits the shared singletons directly, so changes apply
    /// at once and are persisted only on leaving the page.
    /// </summary>
    public class AppConfigViewModel : ShBaseViewModel
    {
        #region fields

        private readonly AnalyzerConstants _analyzerConstants = new AnalyzerConstants();
        private readonly XfPickerItemsSource _transitButtonValues = EnumExtension.GetPickerItemsSource<TransitButton>();
        private readonly XfPickerItemsSource _smoothingFilterValues = EnumExtension.GetPickerItemsSource<SmoothingFilter>();
        private readonly XfPickerItemsSource _movingAverageMethodValues = EnumExtension.GetPickerItemsSource<MovingAverageMethod>();
        private string _serverBuildDate;
        private readonly DelegateCommand _reloadCommand;
        private readonly DelegateCommand _acceptCommand;

        #endregion

        #region constructor

        public AppConfigViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            Title = "App Config";

            _reloadCommand = new DelegateCommand(() =>
            {
                // Only starts a refresh of the shared config; the command does not wait for it to
                // finish.
                AppConfig.Instance.BeginRefresh();
            });

            _acceptCommand = new DelegateCommand(() => { NavigationService.GoBackAsync(); });
        }

        #endregion

        #region properties

        /// <summary>
        /// Each property returns the live singleton rather than a copy, so bindings write straight
        /// into shared state.
        /// </summary>
        public virtual AppConfig AppConfig => AppConfig.Instance;
        public virtual AppSettings AppSettings => AppSettings.Instance;
        public virtual BleConfig BleConfig => BleConfig.Instance;
        public virtual AnalyzerConstants AnalyzerConstants => _analyzerConstants;

        public virtual string ServerBuildDate
        {
            get => _serverBuildDate;
            private set
            {
                // Skips the change notification when the date is unchanged.
                if (string.Equals(_serverBuildDate, value)) return;
                _serverBuildDate = value;
                OnPropertyChanged();
            }
        }

        public virtual XfPickerItemsSource TransitButtonValues => _transitButtonValues;
        public virtual XfPickerItemsSource SmoothingFilterValues => _smoothingFilterValues;
        public virtual XfPickerItemsSource MovingAverageMethodValues => _movingAverageMethodValues;
        public virtual DelegateCommand ReloadCommand => _reloadCommand;
        public virtual DelegateCommand AcceptCommand => _acceptCommand;

        #endregion

        #region methods

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Runs after the base navigation logic; as async void, an exception from the server
            // call is not observed by the caller.
            ServerBuildDate = await ShService.GetServerBuildDateAsync();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Saved on every navigation away, including via the accept command, so there is no
            // cancel path for edits made here.
            BleConfig.SetToPreferences();
            Settings.SetToPreferences();
        }

        #endregion
    }
}
