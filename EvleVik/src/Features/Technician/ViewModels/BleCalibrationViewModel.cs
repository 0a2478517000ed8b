using Prism.Navigation;
using Prism.Services;
using SH.Shared.Dto;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Humanizer;
using Prism.Commands;
using EvleVik.BLE.RssiAnalyzer;
using EvleVik.Helpers;
using SH.Shared;
using EvleVik.BLE.Utils;

namespace EvleVik.Features.Technician.ViewModels
{
    public class BleCalibrationViewModel : TechnicianBaseViewModel, IConfirmNavigationAsync
    {
        private readonly ObservableCollection<RssiCaptureDto> _captureDtos = new ObservableCollection<RssiCaptureDto>();

        public virtual ObservableCollection<RssiCaptureDto> Captures
        {
            get => _captureDtos;
        }

        public virtual int MinSamples => 25;
        public virtual int MaxSamples => 150;

        private int? _distance;
        public virtual int? Distance => _distance;

        private int _samples = 25;
        public virtual int Samples
        {
            get => _samples;
            set
            {
                // This returns early when the value is unchanged, so no change notification is
                // raised.
                if (_samples == value) return;
                SetProperty(ref _samples, value);
            }
        }

        private int? _rssi;
        public virtual int? Rssi => _rssi;

        private int? _medianFilter;
        public virtual int? MedianFilter => _medianFilter;

        private int? _modeFilter;
        public virtual int? ModeFilter => _modeFilter;

        private readonly List<int> _captures = new List<int>();
        private readonly Dictionary<string, List<int>> _others = new Dictionary<string, List<int>>();
        public virtual int CaptureStatus => _captures.Count;

        public static string FriendlyName => "BLE Calibration";
        public override string Title => FriendlyName;

        private readonly DelegateCommand _startCaptureCommand;
        public virtual DelegateCommand StartCaptureCommand => _startCaptureCommand;
        private readonly DelegateCommand _stopCaptureCommand;
        public virtual DelegateCommand StopCaptureCommand => _stopCaptureCommand;

        private readonly DelegateCommand<RssiCaptureDto> _selectCaptureCommand;
        public virtual DelegateCommand<RssiCaptureDto> SelectCaptureCommand => _selectCaptureCommand;

        private readonly DelegateCommand _saveCommand;
        public virtual DelegateCommand SaveCommand => _saveCommand;

        private readonly HashSet<Guid> _saved = new HashSet<Guid>();
        private bool _rssiIgnoreFilter = false;

        public BleCalibrationViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _startCaptureCommand = new DelegateCommand(ExecuteStartCaptureCommand);
            _stopCaptureCommand = new DelegateCommand(() => StopCapturing(false));
            _selectCaptureCommand = new DelegateCommand<RssiCaptureDto>(ExecuteSelectCaptureCommand);
            _saveCommand = new DelegateCommand(ExecuteSaveCommand);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Kontakt beacons use a target of 25 samples and all other types use 100. Both values
            // lie within MinSamples to MaxSamples.
            Samples = BleDeviceTypeParameter == BleDeviceType.Kontakt
                ? 25
                : 100;
            // The scanner's filter setting is remembered here and then turned off while on this
            // page, so raw RSSI reaches the capture. OnNavigatedFrom puts the remembered value
            // back.
            _rssiIgnoreFilter = Scanner.RssiIgnoreFilter;
            Scanner.RssiIgnoreFilter = false;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // This drops any capture still in progress when leaving, so no readings are added
            // after the page is gone.
            MessagingCenter.Unsubscribe<object, BLE.Devices.IBleDevice>(this, "BleDeviceRssiUpdated");
            Scanner.RssiIgnoreFilter = _rssiIgnoreFilter;
        }

        public virtual async Task<bool> CanNavigateAsync(INavigationParameters parameters)
        {
            // A capture counts as unsaved until its CaptureGuid is recorded by a successful
            // upload. Deleting a capture removes it from this count too.
            var count = Captures.Count(capture => !_saved.Contains(capture.CaptureGuid));

            if (count == 0) return true;

            // Navigation goes ahead only if the user confirms with "Yes".
            var res = await DisplayAlertAsync("You have unsaved captures", "Do you want to continue?", "Yes", "No");
            return res;
        }

        protected override async void OnExecuteToolsCommand()
        {
            var infoSb = new StringBuilder();
            infoSb.AppendLine($"ID: {DeviceIdentifierParameter}");
            infoSb.AppendLine($"TY: {BleDeviceTypeParameter}");
            var bleDevice = BleDevice;
            if (bleDevice?.DeviceDto != null)
            {
                infoSb.AppendLine(bleDevice.DeviceDto.ShortDescription);
            }
            await DisplayAlertAsync(Title, infoSb.ToString(), "Close");
            base.OnExecuteToolsCommand();
        }

        protected override Task<ShDeviceDto> DeviceDtoByIdentifierAsync()
        {
            return Task.FromResult(new ShDeviceDto
            {
                Identifier = DeviceIdentifierParameter,
                DevType = ShDevType.BLE
            });
        }

        private async void ExecuteStartCaptureCommand()
        {
            var actions = new List<IActionSheetButton>();
            foreach (var distance in new int[] { 1,3,5,10,15,20 })
            {
                var item = ActionSheetButton.CreateButton($"{distance} meters", async () => await StartCapturing(distance));
                actions.Add(item);
            }
            var manuel = ActionSheetButton.CreateButton($"Enter distance manually", async () =>
            {
                var inp = await DisplayPromptAsync("Enter distance (meters)");
                if (!string.IsNullOrEmpty(inp))
                {
                    // If the input is not an integer, nothing happens and no capture starts. The
                    // parsed number is not checked, so zero or negative distances are accepted.
                    if (int.TryParse(inp, out int distance))
                    {
                        await StartCapturing(distance);
                    }
                }
            });
            actions.Add(manuel);
            actions.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
            await DisplayActionSheetAsync("Start Capturing", actions.ToArray());
        }

        private Task StartCapturing(int distance)
        {
            IsBusy = true;
            _distance = distance;
            RaisePropertyChanged(nameof(Distance));
            // Readings left over from an earlier capture are cleared so they never mix into the
            // new one.
            _captures.Clear();
            _others.Clear();
            RaisePropertyChanged(nameof(CaptureStatus));
            // Each capture adds a fresh subscription. Stopping, or leaving the page, removes it
            // under the same message name, so only one handler stays active at a time.
            MessagingCenter.Subscribe<object, EvleVik.BLE.Devices.IBleDevice>(this, "BleDeviceRssiUpdated", (sender, device) =>
            {
                // Only known beacons are kept. Unknown advertisers never reach the target samples
                // or the neighbour readings.
                if (!device.IsKnownDevice) return;

                // Readings from any other known beacon are only collected for the "Others"
                // summary. They never count toward the sample target and never stop the capture.
                if (!string.Equals(device.Identifier, DeviceIdentifierParameter))
                {
                    if (!_others.ContainsKey(device.Identifier))
                    {
                        _others.Add(device.Identifier, new List<int>());
                    }
                    _others[device.Identifier].Add(device.RawRssi);
                    return;
                }
                _rssi = device.RawRssi;
                _captures.Add(_rssi.Value);
                RaisePropertyChanged(nameof(CaptureStatus));
                // The median is cast to int, so any fractional part is dropped. For example,
                // samples -60 and -63 give a median of -61.5, which is stored as -61.
                _medianFilter = (int)Analyzer.Median(_captures);
                _modeFilter = Analyzer.Mode(_captures);
                RaiseReadings();
                // The capture ends itself once the target beacon has delivered Samples readings,
                // for example 25 for Kontakt devices. Then StopCapturing(true) turns the readings
                // into a saved entry.
                if (IsCaptureDone())
                {
                    StopCapturing(true);
                }
            });
            return Task.CompletedTask;
        }

        private async void ExecuteSelectCaptureCommand(RssiCaptureDto captureDto)
        {
            var actions = new List<IActionSheetButton>();
            if (captureDto != null)
            {
                // Removing a capture also takes it out of the unsaved-capture check, so the user
                // is not warned about it later.
                var deleteAction = ActionSheetButton.CreateButton($"Delete capture", () => Captures.Remove(captureDto));
                actions.Add(deleteAction);

                var commentAction = ActionSheetButton.CreateButton($"Edit comment", async () =>
                {
                    var inp = await DisplayPromptAsync("Enter comment", keyboard: Keyboard.Default, initialValue: captureDto.Comment);
                    // A null result is treated as a cancelled prompt and leaves the comment as it
                    // was. An empty string does clear the comment.
                    if (inp != null)
                    {
                        captureDto.Comment = inp;
                    }
                });
                actions.Add(commentAction);
                actions.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
                await DisplayActionSheetAsync("Select command", actions.ToArray());
            }
        }

        private async void ExecuteSaveCommand()
        {
            // Nothing is saved, and no message is shown, when no device identifier was passed in.
            if (!string.IsNullOrEmpty(DeviceIdentifierParameter))
            {
                if (!Captures.Any())
                {
                    await DisplayAlertAsync(Title, "There is nothing to save", "Close");
                }
                else
                {
                    var yes = await DisplayAlertAsync(Title,"Saving RSSI captures to the PelvoNo cloud", "OK", "Cancel");
                    if (yes)
                    {
                        // A snapshot is taken so that only the captures actually uploaded are
                        // marked as saved, even if the list changes during the await.
                        var captures = Captures.ToList();
                        try
                        {
                            await TechnicianService.LogRssiCapturesAsync(TechnicianSession, captures);
                            foreach (var capture in captures)
                            {
                                // GUIDs are recorded only after the upload call finishes without
                                // an exception. If it fails, every capture stays unsaved.
                                if (!_saved.Contains(capture.CaptureGuid))
                                {
                                    _saved.Add(capture.CaptureGuid);
                                }
                            }
                            ToastService.LongAlert("RSSI captures saved successfully.", false);
                        }
                        catch (Exception exception)
                        {
                            HandleException(exception);
                        }
                    }
                }
            }
        }

        private bool IsCaptureDone()
        {
            return _captures.Count >= Samples;
        }

        /// <summary>
        /// A manual stop passes save = false and throws away every sample collected so far. Either
        /// way the live values and the counter are reset and IsBusy is cleared.
        /// </summary>
        private void StopCapturing(bool save)
        {
            MessagingCenter.Unsubscribe<object, EvleVik.BLE.Devices.IBleDevice>(this, "BleDeviceRssiUpdated");
            if (save)
            {
                var captureDto = new RssiCaptureDto
                {
                    CaptureGuid = Guid.NewGuid(),
                    DeviceIdentifier = DeviceIdentifierParameter,
                    Distance = Distance ?? 0,
                    Samples = Samples,
                    MedianRssi = MedianFilter,
                    ModeRssi = ModeFilter
                };
                if (_others.Any())
                {
                    // Others is left null when no neighbouring beacon was heard, rather than set
                    // to an empty list.
                    captureDto.Others = new List<RssiCaptureDto>();
                    foreach (var device in _others.Keys)
                    {
                        // Neighbour entries have no CaptureGuid and a Distance of 0. Their Samples
                        // is however many readings arrived, which can be fewer or more than the
                        // target's count.
                        captureDto.Others.Add(new RssiCaptureDto
                        {
                            DeviceIdentifier = device,
                            Distance = 0,
                            Samples = _others[device].Count,
                            MedianRssi = (int?)Analyzer.Median(_others[device]),
                            ModeRssi = Analyzer.Mode(_others[device])
                        });
                    }
                }

                // New captures go to the top of the list. Until a save succeeds, they count as
                // unsaved in CanNavigateAsync.
                Captures.Insert(0, captureDto);
            }
            _rssi = null;
            _medianFilter = null;
            _modeFilter = null;
            _captures.Clear();
            RaisePropertyChanged(nameof(CaptureStatus));
            RaiseReadings();
            IsBusy = false;
        }

        private void RaiseReadings()
        {
            RaisePropertyChanged(nameof(Rssi));
            RaisePropertyChanged(nameof(MedianFilter));
            RaisePropertyChanged(nameof(ModeFilter));
        }
    }
}
