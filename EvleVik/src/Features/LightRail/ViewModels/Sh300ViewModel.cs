using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using EvleVik.BLE;
using EvleVik.BLE.Commands.Sh300;
using EvleVik.BLE.Devices;
using EvleVik.Features.LightRail.Models;
using EvleVik.Helpers.NuGet;
using EvleVik.ViewModels.BaseViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace EvleVik.Features.LightRail.ViewModels
{
    /// <summary>
    /// View model for the SH300 control page: sounds the device's beepers, sets or queries its
    /// transmit power, and refreshes its last-seen state while the page is shown.
    /// </summary>
    public class Sh300ViewModel : ShBaseViewModel, IIAutoInitialize
    {
        private Sh300 _sh300;
        private int _volume;
        private bool _navigatedFrom;

        public Sh300ViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = "SH300 Control";

            ExternalBeepCommand = new DelegateCommand(() => { ExecuteBeepCommand(BeepCommand.Beeper.ExternalBeeper); })
                .ObservesCanExecute(() => IsNotBusy);

            InternalBeepCommand = new DelegateCommand(() => { ExecuteBeepCommand(BeepCommand.Beeper.InternalBeeper); })
                .ObservesCanExecute(() => IsNotBusy);

            // Refreshes the bound device, its advertisement and last-seen values once a second;
            // returning false after navigating away stops the timer, and it is not restarted on return.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                RaisePropertyChanged(nameof(Sh300Parameter));
                RaisePropertyChanged(nameof(AdvertisementData));
                RaisePropertyChanged(nameof(LastSeen));
                return !_navigatedFrom;
            });
        }

        public virtual DelegateCommand ExternalBeepCommand { get; }
        public virtual DelegateCommand InternalBeepCommand { get; }

        public virtual int Volume
        {
            get => _volume;
            set
            {
                if (_volume == value) return;
                SetProperty(ref _volume, value);
            }
        }

        /// <summary>
        /// Yields null once the device is disposed, so every command and binding treats a disposed
        /// device as absent.
        /// </summary>
        public virtual Sh300 Sh300Parameter => _sh300?.IsDisposed == false ? _sh300 : null;
        public virtual Sh300AdvertisementData AdvertisementData => Sh300Parameter?.AdvertisementData;
        public virtual DateTime? LastSeen => Sh300Parameter?.LastSeen;

        #region -- AutoInitialize implementation --

        public override void AutoInitialize(INavigationParameters parameters)
        {
            base.AutoInitialize(parameters);
            // Fills Sh300Parameter from the navigation parameters under its own name; the
            // subscription below only happens if that produced a live device.
            base.AutoInitialize<Sh300>(parameters, nameof(Sh300Parameter), value => _sh300 = value);

            if (Sh300Parameter != null)
            {
                // Relays only LastSeen changes so the page updates between timer ticks; the
                // handler is never removed.
                Sh300Parameter.PropertyChanged += (sender, args) =>
                {
                    if (string.Equals(args.PropertyName, nameof(Sh300Parameter.LastSeen)))
                    {
                        RaisePropertyChanged(nameof(LastSeen));
                    }
                };
            }
        }

        #endregion //-- AutoInitialize implementation --

        #region -- INavigationAware implementation --

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            _navigatedFrom = true;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            _navigatedFrom = false;
        }

        #endregion //-- INavigationAware implementation --

        #region -- Overrides of ShBaseViewModel --

        protected override async void OnExecuteToolsCommand()
        {
            var actionSheetButtons = new List<IActionSheetButton>();
            // Signed dBm levels offered as set options; each label also shows the byte sent, e.g.
            // -4 is shown as 0xFC.
            sbyte[] txPowers = { -40, -20, -16, -12, -8, -4, 0, 3, 4 };

            for (var i = 0; i < txPowers.Length; i++)
            {
                var txPower = txPowers[i];
                var actionSheetButton = ActionSheetButton.CreateButton($"Set TxPower: {txPower} (0x{(byte) txPower:X2})",
                                                                       () => SendTxPowerCommand(txPower));
                actionSheetButtons.Add(actionSheetButton);
            }

            {
                // 0x7F is sent as the query request rather than a level, hence its separate
                // "Query" label.
                var txPower = (sbyte) 0x7F;
                var actionSheetButton =
                    ActionSheetButton.CreateButton($"Query TxPower: {txPower} (0x{(byte) txPower:X2})",
                                                   () => SendTxPowerCommand(txPower));
                actionSheetButtons.Add(actionSheetButton);
            }

            actionSheetButtons.Add(ActionSheetButton.CreateCancelButton("Close",
                                                                        delegate { return; }));

            await DisplayActionSheetAsync("SH300 - Tools", actionSheetButtons.ToArray());
        }

        #endregion //-- Overrides of ShBaseViewModel --

        private void SendTxPowerCommand(sbyte txPower)
        {
            // Without a live device nothing is sent and IsBusy stays unchanged.
            if (Sh300Parameter == null) return;

            IsBusy = true;
            var cmd = new TxPowerCommand(Sh300Parameter, txPower);
            // IsBusy is cleared whatever the result, so the beep buttons (bound to IsNotBusy) are
            // enabled again even after a failed send.
            cmd.Send((command, result) => { IsBusy = false; });
        }

        private void ExecuteBeepCommand(BeepCommand.Beeper beeper)
        {
            if (Sh300Parameter == null) return;

            IsBusy = true;
            // The volume is truncated to a byte, e.g. 300 becomes 44 and -1 becomes 255.
            var cmd = new BeepCommand(Sh300Parameter, beeper, (byte) Volume);
            cmd.Send((command, result) => { IsBusy = false; });
        }
    }
}
