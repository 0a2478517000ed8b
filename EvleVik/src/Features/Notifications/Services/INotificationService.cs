/*
 * Fetches notifications, logs one by id, asks for access through Shiny's AccessState, clears the
 * log and runs the notification job. Every call except RequestAccess takes a cancellation token
 * that defaults to none.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SH.Shared.Dto;
using Shiny;

namespace EvleVik.Features.Notifications.Services
{
    public interface INotificationService
    {
        Task<List<NotificationDto>> GetNotifications(CancellationToken cancellationToken = default);

        Task LogNotification(int notificationId, CancellationToken cancellationToken = default);

        Task<AccessState> RequestAccess();

        Task ClearNotificationsLog(int days, CancellationToken cancellationToken = default);

        Task RunNotificationJob(CancellationToken cancellationToken = default);
    }
}
