// Stands in for Shiny.Jobs: job descriptions, the job manager, and jobs run when asked and on their interval on the host's timer.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Shiny.Jobs
{
    public enum InternetAccess { None, Any, Unmetered }

    public interface IJob
    {
        Task Run(JobInfo jobInfo, CancellationToken cancelToken);
    }

    public class JobInfo
    {
        public JobInfo(Type jobType, string identifier = null)
        {
            Type = jobType ?? throw new ArgumentNullException(nameof(jobType));
            Identifier = identifier ?? jobType.FullName;
        }
        public Type Type { get; }
        public string Identifier { get; }
        public bool Repeat { get; set; } = true;
        public TimeSpan? PeriodicTime { get; set; }
        public bool RunOnForeground { get; set; }
        public bool DeviceCharging { get; set; }
        public bool BatteryNotLow { get; set; }
        public InternetAccess RequiredInternetAccess { get; set; } = InternetAccess.None;
    }

    public class JobRunResult
    {
        public JobRunResult(JobInfo job, Exception exception) { Job = job; Exception = exception; }
        public JobInfo Job { get; }
        public Exception Exception { get; }
        public bool Success => Exception == null;
    }

    public interface IJobManager
    {
        Task<AccessState> RequestAccess();
        Task Register(JobInfo jobInfo);
        Task Cancel(string jobIdentifier);
        Task<JobRunResult> Run(string jobIdentifier, CancellationToken cancelToken = default);
    }

    class JobManager : IJobManager
    {
        readonly ConcurrentDictionary<string, JobInfo> _jobs = new ConcurrentDictionary<string, JobInfo>();
        IServiceProvider _provider;
        TimeSpan? _foreground;
        volatile bool _stopped;

        public void Start(IServiceProvider provider, TimeSpan? foregroundInterval) { _provider = provider; _foreground = foregroundInterval; }
        public void Stop() => _stopped = true;

        public Task<AccessState> RequestAccess() => Task.FromResult(ShinyHost.Access("Jobs"));

        public Task Register(JobInfo jobInfo)
        {
            _jobs[jobInfo.Identifier] = jobInfo;
            // This stub runs a job on its timer whatever DeviceCharging, BatteryNotLow and
            // RequiredInternetAccess say, whereas in Shiny the platform scheduler holds a job back
            // until those criteria are met.
            var interval = jobInfo.RunOnForeground && _foreground.HasValue ? _foreground.Value : jobInfo.PeriodicTime ?? TimeSpan.Zero;
            if (interval > TimeSpan.Zero) Every(interval, () => OnTimer(jobInfo));
            return Task.CompletedTask;
        }

        public Task Cancel(string jobIdentifier)
        {
            _jobs.TryRemove(jobIdentifier, out _);
            return Task.CompletedTask;
        }

        public async Task<JobRunResult> Run(string jobIdentifier, CancellationToken cancelToken = default)
        {
            if (!_jobs.TryGetValue(jobIdentifier, out var info))
                return new JobRunResult(null, new ArgumentException($"No job registered as '{jobIdentifier}'"));
            try
            {
                var job = (IJob)ActivatorUtilities.CreateInstance(_provider, info.Type);
                await job.Run(info, cancelToken);
                return new JobRunResult(info, null);
            }
            catch (Exception e)
            {
                return new JobRunResult(info, e);
            }
        }

        /// <summary>A timer tick: the job runs if it is still registered as this one; a one-off is then dropped.</summary>
        bool OnTimer(JobInfo info)
        {
            if (_stopped || !_jobs.TryGetValue(info.Identifier, out var current) || !ReferenceEquals(current, info)) return false;
            _ = Task.Run(async () =>
            {
                await Run(info.Identifier);
                if (!info.Repeat) ((System.Collections.Generic.ICollection<System.Collections.Generic.KeyValuePair<string, JobInfo>>)_jobs).Remove(new System.Collections.Generic.KeyValuePair<string, JobInfo>(info.Identifier, info));
            });
            return info.Repeat;
        }

        /// <summary>The host's timer (Forms' Device timer on the phone's UI loop), or a plain timer before Forms starts.</summary>
        static void Every(TimeSpan interval, Func<bool> tick)
        {
            try
            {
                Xamarin.Forms.Device.StartTimer(interval, tick);
            }
            catch (InvalidOperationException)
            {
                Timer timer = null;
                timer = new Timer(_ => { if (!tick()) timer.Dispose(); }, null, interval, interval);
            }
        }
    }
}
