// Stands in for Shiny.Notifications: channels and local notifications, shown on the host log as "notification: <title>: <text>".
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Stubs;

namespace Shiny.Notifications
{
    public enum ChannelImportance { Low, Normal, High, Critical }

    public class Channel
    {
        public string Identifier { get; set; }
        public string Description { get; set; }
        public ChannelImportance Importance { get; set; } = ChannelImportance.Normal;
    }

    public class Notification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Channel { get; set; }
    }

    public interface INotificationManager
    {
        Task<AccessState> RequestAccess();
        Task AddChannel(Channel channel);
        Task Send(Notification notification);
    }

    class NotificationManager : INotificationManager
    {
        readonly ConcurrentDictionary<string, Channel> _channels = new ConcurrentDictionary<string, Channel>();
        int _lastId;

        public Task<AccessState> RequestAccess() => Task.FromResult(ShinyHost.Access("Notifications"));

        public Task AddChannel(Channel channel)
        {
            _channels[channel.Identifier] = channel;
            return Task.CompletedTask;
        }

        public Task Send(Notification notification)
        {
            if (notification.Id == 0) notification.Id = System.Threading.Interlocked.Increment(ref _lastId);
            // Only logged: this stub shows nothing, whereas Shiny posts a device notification.
            DeviceFile.Log($"notification: {notification.Title}: {notification.Message}");
            return Task.CompletedTask;
        }
    }
}
