/*
 * Runs an action after a delay, once or repeatedly, on a platform timer that has no cancel call.
 * Each Start registers a fresh wrapper whose RunTask is the timer callback. Stop turns off every
 * wrapper's running flag, so each pending callback returns false at its next tick and that
 * platform timer ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace EvleVik.Helpers
{
    public class DeviceTimer
    {
        private readonly Action _task;
        private readonly TimeSpan _interval;

        public virtual bool IsRecurring => _isRecurring;

        public virtual bool IsRunning => _tasks.Any(t => t.IsRunning);

        public DeviceTimer(Action task, TimeSpan interval, bool isRecurring = false, bool start = false) : this(task, interval, isRecurring,
            start, Device.StartTimer)
        {
        }

        private readonly List<TaskWrapper> _tasks = new List<TaskWrapper>();
        private readonly bool _isRecurring;
        private readonly Action<TimeSpan, Func<bool>> _deviceTimer;

        /// <summary>
        /// The public constructor passes Device.StartTimer; a null timer function is rejected here,
        /// before Start could call it.
        /// </summary>
        protected DeviceTimer(Action task, TimeSpan interval, bool isRecurring = false, bool start = false, Action<TimeSpan, Func<bool>>? deviceTimer = null)
        {
            _deviceTimer = deviceTimer ?? throw new ArgumentNullException(nameof(deviceTimer));
            _task = task;
            _interval = interval;
            _isRecurring = isRecurring;
            if (start)
            {
                Start();
            }
        }

        public virtual void Restart()
        {
            Stop();
            Start();
        }

        public virtual void Start()
        {
            // A one-shot wrapper that has already fired reports not running but stays in the list
            // until Stop, so Start can launch a new one.
            if (IsRunning)
            {
                return;
            }

            var taskWrapper = new TaskWrapper(_task, IsRecurring, true);
            _tasks.Add(taskWrapper);
            _deviceTimer(_interval, taskWrapper.RunTask);
        }

        public virtual void Stop()
        {
            foreach (var t in _tasks)
            {
                t.IsRunning = false;
            }

            _tasks.Clear();
        }

        private class TaskWrapper
        {
            public TaskWrapper(Action task, bool isRecurring, bool isRunning)
            {
                _task = task;
                _isRecurring = isRecurring;
                IsRunning = isRunning;
            }

            private readonly bool _isRecurring;
            private readonly Action _task;

            public virtual bool IsRunning { get; set; }

            /// <summary>
            /// Returning true keeps the platform timer going. A recurring wrapper returns true only
            /// while running; a one-shot wrapper runs the action once, then marks itself stopped.
            /// </summary>
            public virtual bool RunTask()
            {
                if (IsRunning)
                {
                    _task();
                    if (_isRecurring)
                    {
                        return true;
                    }
                }

                return IsRunning = false;
            }
        }
    }
}
