using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using EvleVik.Features.Notifications.Shiny;
using EvleVik.Helpers;
using EvleVik.Helpers.Net;
using SH.Shared.Dto;
using Shiny;
using Shiny.Jobs;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;

namespace EvleVik.Features.Notifications.Services
{
    public class NotificationService : HttpService, INotificationService
    {
        public virtual async Task<List<NotificationDto>> GetNotifications(CancellationToken cancellationToken)
        {
            var uri = new Uri($"{BaseRestUrl}/notifications");
            using var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            
            try {
                var location = await EvleVik.Helpers.XfEssentials.GeoLocatorHelper.GetLastKnownLocationAsync();
                if(location != null) {
                    // The invariant culture keeps the decimal point as "." whatever the device
                    // locale, so the server can parse it.
                    requestMessage.Headers.Add("sh-latitude", location.Latitude.ToString(CultureInfo.InvariantCulture));
                    requestMessage.Headers.Add("sh-longitude", location.Longitude.ToString(CultureInfo.InvariantCulture));
                }
            }
            catch (Exception ex){ Crashes.TrackError(ex); }
            
            // Position headers are optional. A failed location lookup is tracked and the request
            // is still sent without them.
            var response = await Client.SendAsync(requestMessage, cancellationToken);
            return await DeserializeObject<List<NotificationDto>>(response);
        }
        
        public virtual async Task LogNotification(int notificationId, CancellationToken cancellationToken)
        {
            var uri = new Uri($"{BaseRestUrl}/notifications?notificationId={notificationId.ToString(CultureInfo.InvariantCulture)}");
            using var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            var response = await Client.SendAsync(requestMessage, cancellationToken);
            // A failure body that deserializes to an Exception is rethrown as is. An empty or null
            // body falls back to a status-code message.
            if (!response.IsSuccessStatusCode)
                throw JsonConvert.DeserializeObject<Exception>(await response.Content.ReadAsStringAsync()) ?? new Exception($"response status-code: {response.StatusCode}");
        }
        
        public virtual async Task<AccessState> RequestAccess()
        {
            return await ShinyHost.Resolve<IJobManager>().RequestAccess();
        }
        
        public virtual async Task ClearNotificationsLog(int days, CancellationToken cancellationToken)
        {
            // The value of days is passed unchecked. Its meaning, including for zero or negative
            // values, is left to the server.
            var uri = new Uri($"{BaseRestUrl}/notifications?days={days}");
            using var requestMessage = new HttpRequestMessage(HttpMethod.Delete, uri);
            var response = await Client.SendAsync(requestMessage, cancellationToken);
            if (!response.IsSuccessStatusCode)
                throw JsonConvert.DeserializeObject<Exception>(await response.Content.ReadAsStringAsync()) ?? new Exception($"response status-code: {response.StatusCode}");
        }
        
        public virtual async Task RunNotificationJob(CancellationToken cancellationToken)
        {
            var manager = ShinyHost.Resolve<IJobManager>();
            var access = await manager.RequestAccess();
            if (access == AccessState.Available)
            {
                // Fixed identifier, so registering again replaces the earlier on-demand job.
                // Repeat false makes it run once.
                var jobInfo = new JobInfo(typeof(NotificationJob), "on_demand_notification_job") {Repeat = false};
                await manager.Register(jobInfo);

                // A failure caught inside the job never reaches the result, since Run tracks and
                // swallows it. Only failures outside the job are rethrown here.
                var result = await manager.Run("on_demand_notification_job", cancellationToken);
                if (result.Exception != null)
                    throw result.Exception;
            }
            else
                throw new Exception($"Shiny JobManager Access: {access.ToString()}");
        }
    }
}
