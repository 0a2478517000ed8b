using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Shiny;
using Shiny.Jobs;
using Shiny.Notifications;

namespace EvleVik.Shiny
{
    public class MyShinyJob : BaseShinyJob
    {
        private static int _counter = 0;
        private static readonly Stopwatch _stopwatch = new Stopwatch();

        public MyShinyJob(INotificationManager notifications) : base(notifications)
        {
        }

        public override async Task Run(JobInfo jobInfo, System.Threading.CancellationToken cancelToken)
        {
            try
            {
                // Static counter, so runs are counted across all instances for the life of the
                // process.
                _counter++;
                IJobManager jobManager = ShinyHost.Resolve<IJobManager>();
                await jobManager.RequestAccess();
                // The job cancels itself after its first run, so later scheduled runs do not
                // happen.
                await jobManager.Cancel(jobInfo.Identifier);
                jobManager = null;
            }
            catch (Exception ex)
            {
                // Failures are reported to App Center and swallowed, so the job never throws to
                // the scheduler.
                Crashes.TrackError(ex);
            }
            finally
            {
                // Restarted whether or not cancelling succeeded.
                _stopwatch.Restart();
            }
        }
    }
}
