/*
 * Shows short or long Android toasts through the application context and remembers the most recent
 * one so it can be cancelled.
 */
using System;
using Android.Widget;
using EvleVik.Helpers;
using Context = Android.App.Application;

namespace EvleVik.Droid.PlatformSpecific
{
    /// <summary>
    /// Toast that fades after some time
    /// </summary>
    /// <inheritdoc />
    public class AndroidToast : IToast
    {
        /// <summary>
        /// Each new alert overwrites this reference, so only the last toast shown can be dismissed.
        /// </summary>
        private Toast _toast;

        public void LongAlert(string message)
        {
            _toast = Toast.MakeText(Context.Context, message, ToastLength.Long);
            _toast.Show();
        }

        public void ShortAlert(string message)
        {
            _toast = Toast.MakeText(Context.Context, message, ToastLength.Short);
            _toast.Show();
        }

        /// <summary>
        /// Exceptions from cancelling are written to the console instead of propagating.
        /// </summary>
        public void DismissLastAlert()
        {
            try
            {
                _toast?.Cancel();
                _toast = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
