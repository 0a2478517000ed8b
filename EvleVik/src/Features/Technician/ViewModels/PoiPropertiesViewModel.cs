using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using EvleVik.Controls;
using EvleVik.Extensions;
using SH.Shared.Dto;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace EvleVik.Features.Technician.ViewModels
{
    public class PoiPropertiesViewModel : TechnicianBaseViewModel
    {
        private ShPoiDto _pointOfInterestParameter;
        public virtual ShPoiDto PointOfInterestParameter
        {
            get => _pointOfInterestParameter;
            set
            {
                // Returning early on an equal value skips raising the two dependent property
                // notifications below.
                if (Equals(_pointOfInterestParameter, value))
                {
                    return;
                }
                SetProperty(ref _pointOfInterestParameter, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExistingPoi)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanExecuteAcceptCommand)));
            }
        }

        public PoiPropertiesViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // A placeholder DTO with no Poi keeps the accept command disabled until a real
            // parameter arrives.
            _pointOfInterestParameter = new ShPoiDto();
            AcceptCommand = new DelegateCommand(ExecuteAcceptCommand).ObservesCanExecute(() => CanExecuteAcceptCommand);
            DeclineCommand = new DelegateCommand(async () => await NavigationService.GoBackAsync());
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // ReSharper disable once ExplicitCallerInfoArgument
            RaisePropertyChanged(nameof(IsExistingPoi));
            if (PointOfInterestParameter?.Poi == null)
            {
                return;
            }
            // The handlers are only attached for new points, because only new points depend on the
            // description and distance for their accept rule. They are added again on every
            // navigation to this page.
            if (!IsExistingPoi)
            {
                PointOfInterestParameter.Poi.PropertyChanged += (sender, eventArgs) =>
                {
                    if (eventArgs.PropertyName.Equals(nameof(PointOfInterestParameter.Poi.ShortDescription)))
                    {
                        // ReSharper disable once ExplicitCallerInfoArgument
                        RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                    }
                };
                PointOfInterestParameter.PropertyChanged += (sender, eventArgs) =>
                {
                    if (eventArgs.PropertyName.Equals(nameof(PointOfInterestParameter.Distance)))
                    {
                        // ReSharper disable once ExplicitCallerInfoArgument
                        RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                    }
                };
            }
        }

        public override void AutoInitialize(INavigationParameters parameters)
        {
            base.AutoInitialize(parameters);
            AutoInitialize<ShPoiDto>(parameters, nameof(PointOfInterestParameter));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            switch (args.PropertyName)
            {
                case nameof(IsBusy):
                // Changes to either busy state or the whole parameter can flip the accept rule, so
                // the command's enabled state is recomputed.
                case nameof(PointOfInterestParameter):
                    // ReSharper disable once ExplicitCallerInfoArgument
                    RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                    break;
            }
        }

        public virtual DelegateCommand AcceptCommand { get; }
        public virtual DelegateCommand DeclineCommand { get; }
        public virtual bool CanExecuteAcceptCommand
        {
            get
            {
                if (IsBusy)
                {
                    return false;
                }
                if (PointOfInterestParameter?.Poi == null)
                {
                    return false;
                }
                // An existing point (nonzero Id) can always be accepted, because accepting it
                // means deleting it. A new one needs a non-empty short description and a positive
                // distance, so a distance of 0 keeps the button disabled.
                return PointOfInterestParameter.Id != 0 ||
                       (!string.IsNullOrEmpty(PointOfInterestParameter.Poi.ShortDescription) &&
                        PointOfInterestParameter.Distance > 0);
            }
        }
        public virtual bool IsExistingPoi => PointOfInterestParameter.Id != 0;

        private async void ExecuteAcceptCommand()
        {
            try
            {
                IsBusy = true;
                // Id 0 marks a point not yet stored, so accepting inserts it. Any other Id means
                // accepting deletes it.
                if (PointOfInterestParameter.Id == 0)
                {
                    // Values are sent as strings under the DTO member names, numbers in the
                    // invariant culture.
                    var queryParameters = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>(nameof(PointOfInterestParameter.DeviceId), PointOfInterestParameter.DeviceId.ToString()),
                        new KeyValuePair<string, string>(nameof(PointOfInterestParameter.Poi.ShortDescription), PointOfInterestParameter.Poi.ShortDescription),
                        new KeyValuePair<string, string>(nameof(PointOfInterestParameter.Poi.LongDescription), PointOfInterestParameter.Poi.LongDescription),
                        new KeyValuePair<string, string>(nameof(PointOfInterestParameter.Azimuth), PointOfInterestParameter.Azimuth?.ToString(CultureInfo.InvariantCulture)),
                        new KeyValuePair<string, string>(nameof(PointOfInterestParameter.Distance), PointOfInterestParameter.Distance?.ToString(CultureInfo.InvariantCulture))
                    };
                    await TechnicianService.InsertPoiAsync(TechnicianSession, queryParameters);
                }
                else
                {
                    var result = await PageDialogService.DisplayAlertAsync("Delete Point of Interest", "Are you sure you want to delete this Point of Interest?", "Yes", "No");
                    if (!result)
                        return;
                    await TechnicianService.DeletePoiAsync(TechnicianSession, PointOfInterestParameter.Id);
                }
                ChangesSaved();
                // The device is reloaded after the save so the compass receives the current point
                // list, including the insertion or deletion just made.
                DeviceDto = await DeviceDtoByIdentifierAsync();
                var poiNavigationParameters = new NavigationParameters
                {
                    {nameof(DeviceIdentifierParameter), DeviceIdentifierParameter},
                    {nameof(BleDeviceTypeParameter), BleDeviceTypeParameter},
                    {nameof(CommandIdParameter), CommandId.Poi},
                    {"TechnicianMode", true},
                    {nameof(DeviceDto), DeviceDto}
                };
                // The "../../" prefix pops two pages off the stack before pushing CompassPage, so
                // the user lands on a freshly loaded compass rather than the page this one was
                // opened from.
                await NavigationService.NavigateAsync("../../CompassPage", TransitionType.Default, poiNavigationParameters, null, true);
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
            finally
            {
                // IsBusy is reset on the main thread because the awaited calls above may resume
                // elsewhere, and the flag drives the bound accept button.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => IsBusy = false);
            }
        }
    }
}
