/*
 * Cancels and then disposes a CancellationTokenSource, doing nothing on null. Any exception is
 * swallowed, so disposal is skipped if Cancel throws, for instance from a registered callback.
 */
using System.Threading;

namespace EvleVik.Extensions
{
    public static class CancellationTokenSourceExtension
    {
        #region Methods

        public static void SafeDispose(this CancellationTokenSource self)
        {
            try
            {
                self?.Cancel();
                self?.Dispose();
            }
            catch
            {
                // ignored
            }
        }

        #endregion
    }
}
