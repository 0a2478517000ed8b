using System;
using Shiny;
using EvleVik.Features.Notifications.Shiny;
using EvleVik.Features.Notifications.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Shiny.Jobs;
using DryIoc;
using DryIoc.Microsoft.DependencyInjection;
using Prism.DryIoc;
using Prism.Ioc;
using Xamarin.Forms;

namespace EvleVik.Shiny
{
    public class MyShinyStartup : ShinyStartup
	{
		public override void ConfigureServices(IServiceCollection services, IPlatform platform)
		{
			var notificationJob = JobInfo(typeof(NotificationJob), nameof(NotificationJob));
			// Overrides the helper's Repeat = true, so the notification job is scheduled as a
			// one-off run.
			notificationJob.Repeat = false;
			services.RegisterJob(notificationJob);
			services.UseNotifications();
			services.AddSingleton<INotificationService, NotificationService>();

			// Foreground job service runs registered jobs every five minutes while the app is
			// open.
			services.UseJobForegroundService(TimeSpan.FromMinutes(5));
		}
		/// <summary>
		/// Defaults: repeat every 15 minutes, also in the foreground, battery not low, charging not
		/// needed, any internet.
		/// </summary>
		static JobInfo JobInfo(Type jobType, string jobIdentifier) => new JobInfo(jobType, jobIdentifier)
		{
			Repeat = true,
			PeriodicTime = TimeSpan.FromMinutes(15),
			RunOnForeground = true,
			DeviceCharging = false,
			BatteryNotLow = true,
			RequiredInternetAccess = InternetAccess.Any
		};

		public override void ConfigureLogging(Microsoft.Extensions.Logging.ILoggingBuilder builder, IPlatform platform)
		{
			builder.AddConsole(opts => opts.LogToStandardErrorThreshold = Microsoft.Extensions.Logging.LogLevel.Debug);
		}
		public override IServiceProvider CreateServiceProvider(IServiceCollection services)
		{
			// Prism's DryIoc container must be set before resolving it, so Shiny's services and
			// Prism share one container.
			ContainerLocator.SetContainerExtension(() => new DryIocContainerExtension());
			var ioc = ContainerLocator.Container.GetContainer();
			ioc.Populate(services);
			return ioc.GetServiceProvider();
		}
	}
}
