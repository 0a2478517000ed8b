// Stands in for Shiny's startup and host: ShinyStartup, ShinyHost (Init, Resolve) and the service-collection extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Shiny.Jobs;
using Shiny.Notifications;
using Stubs;

namespace Shiny
{
    public enum AccessState { Unknown, NotSupported, NotSetup, Disabled, Restricted, Denied, Available }

    public interface IPlatform { }

    class HostPlatform : IPlatform { }

    public abstract class ShinyStartup
    {
        public abstract void ConfigureServices(IServiceCollection services, IPlatform platform);
        public virtual void ConfigureLogging(ILoggingBuilder builder, IPlatform platform) { }
        /// <summary>Null: the host builds its own provider from the services.</summary>
        public virtual IServiceProvider CreateServiceProvider(IServiceCollection services) => null;
    }

    public static class ShinyHost
    {
        static JobManager _jobs;

        public static IServiceProvider ServiceProvider { get; private set; }

        /// <summary>Starts Shiny with the app's startup: its services, logging, registered jobs and their timers.</summary>
        public static void Init(ShinyStartup startup, IPlatform platform = null)
        {
            _jobs?.Stop();
            platform ??= new HostPlatform();
            var services = new ServiceCollection();
            var settings = ShinySettings.Of(services);
            var jobs = new JobManager();
            services.AddSingleton(platform);
            services.AddSingleton<ILoggerFactory>(LoggerFactory.Create(b => startup.ConfigureLogging(b, platform)));
            services.AddSingleton<IJobManager>(jobs);
            startup.ConfigureServices(services, platform);
            var provider = startup.CreateServiceProvider(services) ?? services.BuildServiceProvider();
            ServiceProvider = provider;
            _jobs = jobs;
            jobs.Start(provider, settings.ForegroundInterval);
            foreach (var job in settings.Jobs) jobs.Register(job);
        }

        public static T Resolve<T>() => (T)Resolve(typeof(T));

        public static object Resolve(Type type) =>
            (ServiceProvider ?? throw new InvalidOperationException("Shiny has not been started (ShinyHost.Init)")).GetService(type);

        /// <summary>An access answer from the device file's "permissions" (by name, else "default"; "Granted" = Available).</summary>
        internal static AccessState Access(string permission)
        {
            // Read from the device file in this stub, whereas in Shiny the answer comes from the
            // platform's permission state.
            var all = DeviceFile.Root["permissions"] as JObject;
            var value = (string)(all?.Properties().FirstOrDefault(p => string.Equals(p.Name, permission, StringComparison.OrdinalIgnoreCase))?.Value
                                 ?? all?["default"]) ?? "Granted";
            if (value.Equals("Granted", StringComparison.OrdinalIgnoreCase)) return AccessState.Available;
            return Enum.TryParse(value, true, out AccessState state) ? state : AccessState.Denied;
        }
    }

    class ShinySettings
    {
        public readonly List<JobInfo> Jobs = new List<JobInfo>();
        public TimeSpan? ForegroundInterval;

        public static ShinySettings Of(IServiceCollection services)
        {
            if (services.FirstOrDefault(d => d.ServiceType == typeof(ShinySettings))?.ImplementationInstance is ShinySettings s) return s;
            services.AddSingleton(s = new ShinySettings());
            return s;
        }
    }

    public static class ShinyServiceCollectionExtensions
    {
        public static void RegisterJob(this IServiceCollection services, JobInfo jobInfo) => ShinySettings.Of(services).Jobs.Add(jobInfo);

        /// <summary>While the app runs, jobs marked RunOnForeground run on this interval.</summary>
        public static void UseJobForegroundService(this IServiceCollection services, TimeSpan interval) => ShinySettings.Of(services).ForegroundInterval = interval;

        public static void UseNotifications(this IServiceCollection services)
        {
            if (services.All(d => d.ServiceType != typeof(INotificationManager)))
                services.AddSingleton<INotificationManager>(new NotificationManager());
        }
    }
}

namespace Shiny.Logging
{
    public static class Log
    {
        public static void Error(string message) =>
            (ShinyHost.ServiceProvider?.GetService(typeof(ILoggerFactory)) as ILoggerFactory)?.CreateLogger("Shiny").LogError(message);
    }
}
