// Stand-in for the Android main looper: one UI thread running posted work and timers in order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Forms.Platform.Android
{
    public static class UiLoop
    {
        sealed class Timer { public double Due, Interval; public Func<bool> Callback; }

        static readonly object Lock = new object();
        static readonly Queue<Action> Work = new Queue<Action>();
        static readonly List<Timer> Timers = new List<Timer>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static Thread _thread;
        static bool _busy;
        static double _lastWork;

        static double Now => Clock.Elapsed.TotalMilliseconds;

        /// <summary>Runs after every piece of work (the platform's frame: lifecycle events, dialogs).</summary>
        public static event Action AfterWork;

        /// <summary>An exception that escaped the app's code on the UI thread (on a phone, a crash).</summary>
        public static event Action<Exception> Crashed;

        public static bool IsOnLoop => Thread.CurrentThread == _thread;

        public static void Start()
        {
            lock (Lock)
                if (_thread == null)
                {
                    _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
                    _thread.Start();
                }
        }

        public static void Post(Action action)
        {
            Start();
            lock (Lock)
            {
                Work.Enqueue(action);
                Monitor.PulseAll(Lock);
            }
        }

        /// <summary>Calls back on the UI thread every interval while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Start();
            lock (Lock)
            {
                Timers.Add(new Timer { Due = Now + interval.TotalMilliseconds, Interval = interval.TotalMilliseconds, Callback = callback });
                Monitor.PulseAll(Lock);
            }
        }

        /// <summary>Runs on the UI thread and waits for the result (inline when already there).</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsOnLoop) return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>Waits until the UI thread has had nothing to do for quietMs (at most maxMs). Not on the UI thread.</summary>
        public static bool WaitIdle(int quietMs, int maxMs)
        {
            if (IsOnLoop) return false;
            var end = Now + maxMs;
            lock (Lock)
                while (true)
                {
                    var now = Now;
                    var idle = Work.Count == 0 && !_busy && now - _lastWork >= quietMs && !Timers.Any(t => t.Due <= now + quietMs);
                    if (idle) return true;
                    if (now >= end) return false;
                    Monitor.Wait(Lock, (int)Math.Max(1, Math.Min(quietMs, end - now)));
                }
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            while (true)
            {
                Action next = null;
                lock (Lock)
                {
                    while (next == null)
                    {
                        var now = Now;
                        var timer = Timers.OrderBy(t => t.Due).FirstOrDefault();
                        if (timer != null && timer.Due <= now)
                        {
                            Timers.Remove(timer);
                            next = () =>
                            {
                                if (!timer.Callback()) return;
                                timer.Due = Now + timer.Interval;
                                lock (Lock) Timers.Add(timer);
                            };
                        }
                        else if (Work.Count > 0)
                            next = Work.Dequeue();
                        else
                            Monitor.Wait(Lock, timer == null ? Timeout.Infinite : (int)Math.Max(1, Math.Ceiling(timer.Due - now)));
                    }
                    _busy = true;
                }
                Execute(next);
                Execute(() => AfterWork?.Invoke());
                lock (Lock)
                {
                    _busy = false;
                    _lastWork = Now;
                    Monitor.PulseAll(Lock);
                }
            }
        }

        static void Execute(Action action)
        {
            try { action(); }
            catch (Exception e) { Report(e); }
        }

        /// <summary>A crash shows on the host log as "crash: Type: message" (the trace on standard error); the loop goes on.</summary>
        internal static void Report(Exception e)
        {
            DeviceFile.Log($"crash: {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine(e);
            Crashed?.Invoke(e);
        }

        sealed class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
