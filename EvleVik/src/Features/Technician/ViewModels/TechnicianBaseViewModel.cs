using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using EvleVik.BLE.Utils;
using EvleVik.Features.Technician.Helpers;
using EvleVik.Features.Technician.Services;
using EvleVik.Helpers;
using EvleVik.Helpers.NuGet;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Dto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvleVik.Features.Technician.ViewModels
{
    public class TechnicianBaseViewModel : ShBaseViewModel, IIAutoInitialize
    {
        protected bool _navigatedFrom;

        public enum CommandId
        {
            None,
            Properties,
            Button1,
            Button2,
            Button3,
            Poi,
            ProximityCalc,
            Home
        }

        private string _deviceIdentifierParameter = string.Empty;

        private BleDeviceType _bleDeviceTypeParameter;

        private CommandId _commandIdParameter;

        private readonly DelegateCommand<string> _dialCommand;

        private ShDeviceDto _deviceDto = new ShDeviceDto();

        private bool _loadingError;

        protected virtual TechnicianSession TechnicianSession => TechnicianSession.Factory(DeviceIdentifierParameter);

        private CancellationTokenSource _cancellationTokenSource;

        protected static ITechnicianService TechnicianService { get; } = App.ContainerProvider.Resolve<ITechnicianService>();

        public TechnicianBaseViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // Errors from the dialer are routed to HandleException, so they are reported and do
            // not escape the command.
            _dialCommand = new DelegateCommand<string>(async phoneNumber =>
            {
                try
                {
                    await OpenPhoneDialer(phoneNumber, true);
                }
                catch (Exception ex)
                {
                    HandleException(ex);
                }
            });
        }

        public override string Title
        {
            get
            {
                try
                {
                    // ShortDescription wins only when it has visible characters, while Identifier
                    // needs only to be non-empty. A blank description therefore falls through to
                    // the identifier.
                    if (!string.IsNullOrWhiteSpace(DeviceDto?.ShortDescription))
                    {
                        return DeviceDto.ShortDescription;
                    }

                    if (!string.IsNullOrEmpty(DeviceDto?.Identifier))
                    {
                        return DeviceDto.Identifier;
                    }

                    return DefaultTitle;
                }
                catch (Exception e)
                {
                    HandleException(e, $"{GetType().Name}:Title: {e}");
                    return DefaultTitle;
                }
            }
        }


        public virtual string DeviceIdentifierParameter
        {
            get => _deviceIdentifierParameter;
            set
            {
                // The ordinal comparison means an identifier that differs only in case counts as a
                // change and raises all three notifications.
                if (string.Equals(_deviceIdentifierParameter, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deviceIdentifierParameter = value;
                // TechnicianSession and BleDevice are computed from the identifier on every read,
                // so their bindings are raised here whenever the identifier changes.
                OnPropertyChanged(nameof(TechnicianSession));
                OnPropertyChanged(nameof(BleDevice));
                OnPropertyChanged(nameof(DeviceIdentifierParameter));
            }
        }

        public virtual BleDeviceType BleDeviceTypeParameter
        {
            get => _bleDeviceTypeParameter;
            set
            {
                if (_bleDeviceTypeParameter == value)
                {
                    return;
                }

                _bleDeviceTypeParameter = value;
                OnPropertyChanged(nameof(BleDeviceTypeParameter));
            }
        }

        public virtual CommandId CommandIdParameter
        {
            get => _commandIdParameter;
            set
            {
                if (_commandIdParameter == value)
                {
                    return;
                }

                _commandIdParameter = value;
                OnPropertyChanged(nameof(CommandIdParameter));
            }
        }

        protected virtual BLE.Devices.IBleDevice BleDevice => Scanner.GetDeviceByIdentifier(DeviceIdentifierParameter);

        public virtual DelegateCommand<string> DialCommand => _dialCommand;

        public virtual ShDeviceDto DeviceDto
        {
            get => _deviceDto;
            set
            {
                if (Equals(_deviceDto, value))
                {
                    return;
                }

                SetProperty(ref _deviceDto, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public virtual bool LoadingError
        {
            get => _loadingError;
            set
            {
                if (_loadingError == value)
                {
                    return;
                }

                SetProperty(ref _loadingError, value);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            switch (args.PropertyName)
            {
                // DeviceDto changes raised through SetProperty also notify Title here, so the
                // setter's extra Title call makes Title fire twice for each assignment.
                case nameof(DeviceDto):
                    RaisePropertyChanged(nameof(Title));
                    break;
            }
        }

        public override void AutoInitialize(INavigationParameters parameters)
        {
            base.AutoInitialize(parameters);

            // Each value is read from the navigation parameters under the property's own name, so
            // the keys a caller passes must match these names.
            AutoInitialize<string>(parameters, nameof(DeviceIdentifierParameter));
            AutoInitialize<BleDeviceType>(parameters, nameof(BleDeviceTypeParameter));
            AutoInitialize<CommandId>(parameters, nameof(CommandIdParameter));
        }

        /// <summary>
        /// The _navigatedFrom flag makes a return to this page skip the reload, so the record is
        /// fetched only on the first arrival. A push and pop keeps the loaded DeviceDto instead of
        /// fetching it again.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (_navigatedFrom)
            {
                _navigatedFrom = false;
                return;
            }

            try
            {
                IsBusy = true;
                DeviceDto = await DeviceDtoByIdentifierAsync();
                LoadingError = false;
            }
            catch (Exception e)
            {
                // On failure the page still gets a record that carries the requested identifier,
                // so Title falls back to the identifier rather than DefaultTitle.
                DeviceDto = new ShDeviceDto {Identifier = DeviceIdentifierParameter};
                LoadingError = true;
                HandleException(e);
            }
            finally
            {
                IsBusy = false;
            }
        }


        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            _navigatedFrom = true;
        }

        protected virtual async Task<ShDeviceDto> DeviceDtoByIdentifierAsync()
        {
            // The using block disposes the source when the fetch finishes, and the field still
            // points to the disposed instance afterwards.
            using (_cancellationTokenSource = new CancellationTokenSource())
            {
                var device = await TechnicianService.SingleOrDefaultDeviceByIdentifierAsync(TechnicianSession,
                    DeviceIdentifierParameter, _cancellationTokenSource.Token);
                // A missing device is not an error: a stub with the requested identifier and
                // DevType 0 is returned, so LoadingError stays false.
                if (device == null)
                {
                    device = new ShDeviceDto
                    {
                        Identifier = DeviceIdentifierParameter,
                        DevType = 0
                    };
                }

                return device;
            }
        }

        protected virtual void ChangesSaved()
        {
            // The identifier travels as the payload, so listeners can tell which device's settings
            // were saved.
            MessagingCenter.Send<object, string>(this, XfMessages.TechnicianDevicePropertiesChanged, DeviceIdentifierParameter);
        }
        /// <summary>
        /// Because this is async void, callers continue before the alert closes. The error is
        /// tracked before any UI is shown.
        /// </summary>
        protected virtual async void HandleException(Exception exception, string message = null)
        {
            var properties = new Dictionary<string, string>
            {
                {"technician", Models.Account.Instance.FullName},
                {"device", DeviceIdentifierParameter},
                {"message", message}
            };
            Crashes.TrackError(exception, properties);
            // A denied request leaves the page after the alert, so the toast is never shown for
            // it.
            if (exception is UnauthorizedException)
            {
                await DisplayAlertAsync("Access is denied", 
                    "You do not have permission to change this resource.", "Close");
                GoBack();
                return;
            }

            // The order of precedence is the caller's message, then the exception's own message,
            // then the fixed fallback text.
            ToastService.LongAlert(string.IsNullOrEmpty(message) ? string.IsNullOrEmpty(exception.Message) ?
                "@An unexpected error has occurred" : exception.Message : message, false);
        }
    }
}
