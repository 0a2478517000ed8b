/*
 * Repeats a callback at a fixed interval until stopped, using the cancellation token captured at
 * each Start.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace EvleVik.Helpers
{
    public class DeviceTimer2
    {
        private readonly TimeSpan _timespan;
        private readonly Action _callback;
        private CancellationTokenSource _cancellation;

        public DeviceTimer2(TimeSpan timespan, Action callback)
        {
            _timespan = timespan;
            _callback = callback;
            _cancellation = new CancellationTokenSource();
        }

        public virtual void Start()
        {
            var cts = _cancellation;
            Device.StartTimer(_timespan, () =>
            {
                if (cts.IsCancellationRequested)
                    return false;
                _callback();
                return true;
            });
        }

        public virtual void Stop()
        {
            // Putting in a new token source before cancelling the old one stops every timer
            // started so far at its next tick, while later Start calls get a live token.
            Interlocked.Exchange(ref _cancellation, new CancellationTokenSource()).Cancel();
        }
    }
}
