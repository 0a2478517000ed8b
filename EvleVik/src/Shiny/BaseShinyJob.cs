using System;
using System.Threading.Tasks;
using Shiny;
using Shiny.Jobs;
using Shiny.Notifications;

namespace EvleVik.Shiny
{
    /// <summary>
    /// Base for background jobs that post local notifications on one shared channel with high
    /// importance.
    /// </summary>
    public abstract class BaseShinyJob : IJob
    {
        private static Channel _channel;
        protected readonly INotificationManager _notifications;

        protected BaseShinyJob(INotificationManager notifications)
        {
            _notifications = notifications;
        }

        public abstract Task Run(JobInfo jobInfo, System.Threading.CancellationToken cancelToken);

        protected virtual async Task SendNotification(string title, string message)
        {
            // Permission is requested on every send; when access is not Available the notification
            // is silently dropped.
            var access = await _notifications.RequestAccess();
            if (access == AccessState.Available)
            {
                // The channel is static, so it is created and registered once per process and
                // reused by every job instance.
                if (_channel == null)
                {
                    _channel = new Channel
                    {
                        Identifier = "MyChannel",
                        Importance = ChannelImportance.High
                    };
                    await _notifications.AddChannel(_channel);
                }

                var notification = new Notification
                {
                    Title = title,
                    Message = message,
                    Channel = _channel.Identifier
                };
                await _notifications.Send(notification);
            }
        }
    }
}
