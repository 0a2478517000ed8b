using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using EvleVik.Features.Notifications.Services;
using EvleVik.Features.Settings.Models;
using EvleVik.Shiny;
using Shiny;
using Shiny.Jobs;
using Shiny.Notifications;
using SH.Shared.Dto;

namespace EvleVik.Features.Notifications.Shiny
{
    /// <summary>
    /// Background job that pulls pending messages, shows each one locally and reports it back. Any
    /// failure is tracked and swallowed, so the job itself never throws.
    /// </summary>
    public class NotificationJob : BaseShinyJob
    {
        private readonly INotificationService _notificationService;
        
        public NotificationJob(INotificationManager notifications, INotificationService notificationService) : base(notifications)
        {
            _notificationService = notificationService;
        }
        public override async Task Run(JobInfo jobInfo, CancellationToken cancelToken)
        {
            try
            {
                var manager = ShinyHost.Resolve<IJobManager>();
                await manager.RequestAccess();
                
                // The job cancels its own registration on each run, so a registered job runs at
                // most once until registered again.
                await manager.Cancel(jobInfo.Identifier);

                if (Settings.Models.Settings.Instance.AllowPushNotification)
                {
                    var items = await _notificationService.GetNotifications(cancelToken);

                    if (items != null)
                    {
                        foreach (var item in items)
                        {
                            // The message is shown before it is logged. If the log call throws,
                            // the remaining items are skipped and the error is tracked.
                            await this.SendNotification(item.Title, item.Text);
                            await _notificationService.LogNotification(item.NotificationId, cancelToken);
                        }
                    }
                }
            } catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
