using Prism.Navigation;
using EvleVik.ViewModels.BaseViewModels;
using Prism.Commands;
using EvleVik.Helpers.NuGet;
using Prism.Services;

namespace EvleVik.Features.Admin.ViewModels
{
    /// <summary>
    /// Generic text prompt that returns its result to the previous page through navigation
    /// parameters.
    /// </summary>
    public class PromptViewModel : ShBaseViewModel, IIAutoInitialize
    {
        #region fields

        private string _value;
        private string _navigatedFrom;

        #endregion

        #region constructor

        public PromptViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _value = string.Empty;
            Title = "Enter data";

            _acceptCommand = new DelegateCommand(() => NavigateBack(true))
                .ObservesCanExecute(() => CanExecuteAcceptCommand);
            _rejectCommand = new DelegateCommand(() => NavigateBack(false));
        }

        #endregion

        #region properties

        public virtual string Value
        {
            get => _value;
            set
            {
                if (string.Equals(_value, value)) return;
                SetProperty(ref _value, value);
                // Raised by hand because the accept command observes this derived property, which
                // has no setter of its own.
                OnPropertyChanged(nameof(CanExecuteAcceptCommand));
            }
        }

        public virtual string NavigatedFrom
        {
            get => _navigatedFrom;
            set
            {
                if (string.Equals(_navigatedFrom, value)) return;
                _navigatedFrom = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region commands

        private readonly DelegateCommand _acceptCommand;
        private readonly DelegateCommand _rejectCommand;

        public virtual DelegateCommand AcceptCommand => _acceptCommand;
        public virtual DelegateCommand RejectCommand => _rejectCommand;
        /// <summary>
        /// Accepting is blocked while the value is empty or null.
        /// </summary>
        public virtual bool CanExecuteAcceptCommand => !string.IsNullOrEmpty(Value);

        /// <summary>
        /// The origin is always sent back so the caller can tell which prompt replied; Value is
        /// included only on accept, so its absence means the prompt was rejected.
        /// </summary>
        private async void NavigateBack(bool accept)
        {
            var parameters = new NavigationParameters
            {
                { "NavigatedFrom", NavigatedFrom }
            };
            if (accept)
                parameters.Add("Value", Value);

            await NavigationService.GoBackAsync(parameters);
        }

        #endregion

        #region methods

        public override void AutoInitialize(INavigationParameters parameters)
        {
            base.AutoInitialize(parameters);

            // Title and Value can be preset by the caller through navigation parameters of the
            // same name.
            AutoInitialize<string>(parameters, nameof(Title));
            AutoInitialize<string>(parameters, nameof(Value));
        }
        #endregion
    }
}
