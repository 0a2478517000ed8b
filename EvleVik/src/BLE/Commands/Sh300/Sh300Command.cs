using System;
using System.Text;
using EvleVik.BLE.Devices;
using EvleVik.Helpers;

namespace EvleVik.BLE.Commands.Sh300
{
    public abstract class Sh300Command : BleCommand
    {
        protected Sh300Command(Devices.Sh300 sh300) : base(sh300)
        { }

        /// <summary>
        /// Shows the raw notification bytes as hex, or "none" when null, before the base handling
        /// runs.
        /// </summary>
        protected override void WhenNotificationReceived(byte[] resultData)
        {
            ToastService.LongAlert("Notify: " + (resultData != null ? BitConverter.ToString(resultData) : "none"));
            base.WhenNotificationReceived(resultData);
        }

        /// <summary>
        /// Builds a toast with the reason (blank when null), the exception type and its message,
        /// then defers to the base error handling.
        /// </summary>
        protected override void OnError(ErrorReason? reason, Exception exception)
        {
            var errString = new StringBuilder();
 
            errString.AppendLine("[ERROR (" + (reason.HasValue ? reason.ToString() : String.Empty) + "]");
            // The exception must not be null here, as its type is read unguarded.
            errString.AppendLine("[" + exception.GetType().Name + "]");
            errString.AppendLine(exception.Message ?? "");

            ToastService.LongAlert(errString.ToString());
            base.OnError(reason, exception);
        }
    }
}
