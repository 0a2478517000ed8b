using System.Diagnostics;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Devices;
using EvleVik.Features.Settings.Models;
using EvleVik.Models.Enums;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;

namespace EvleVik.Features.Home.Helpers
{
    /// <summary>
    /// Chooses between the real button command and a null command for a PelvoNo, depending on
    /// whether the phone already played the audio.
    /// </summary>
    class PelvoNoCommander
    {
        private readonly ShBaseViewModel _viewModel;
        private readonly PelvoNo _pelvoNo;
        private readonly ButtonCommand.Button _buttonId;

        public PelvoNoCommander(ShBaseViewModel viewModel, PelvoNo pelvoNo, ButtonCommand.Button buttonId)
        {
            _viewModel = viewModel;
            _pelvoNo = pelvoNo;
            _buttonId = buttonId;
        }

        public virtual void ExecuteCommand(bool audioPlayed, bool autoPlay)
        {
            // Audio counts as automatic only if the phone played it and the setting says PelvoNo
            // should not play it.
            var isAutomaticAudio = audioPlayed
                                && Settings.Models.Settings.Instance.PelvoNoAudioPlayingMethod == PelvoNoAudioPlayingMethod.No;

            // No need to send any audio in pelvono to play
            if (isAutomaticAudio && AppSettings.Instance.NumOfPelvoNoBeeps == 0)
            {
                Trace.WriteLine("Not playing auto audio in PelvoNo ");
                return;
            }

            // When audio is automatic, a null command is still sent so the device registers the
            // press, presumably to beep, without repeating the audio.
            var command = isAutomaticAudio
                ? new NullButtonCommand(_pelvoNo, _buttonId)
                : (IBleCommand)_pelvoNo.NewButtonCommand(_buttonId);

            _viewModel.SendCommandToBle(command, autoPlay);
        }
    }
}
