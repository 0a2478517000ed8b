/*
 * Launches another installed app by package name and reports through an already-completed task
 * whether the launch was started. Every failed check returns false, and exceptions are written to
 * the console rather than thrown.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using EvleVik.Helpers;
using Context = Android.App.Application;

namespace EvleVik.Droid.PlatformSpecific
{
    public class OpenExternalApp : IOpenExternalApp
    {
        public Task<bool> LaunchApp(string packageName)
        {
            var launched = false;

            try
            {
                var pm = Context.Context.PackageManager;

				// The installation check comes first; a package without a launcher activity still
				// yields a null intent below.
				if (pm is null || !IsAppInstalled(packageName))
					return Task.FromResult(launched);

				var intent = pm.GetLaunchIntentForPackage(packageName);

				if (intent is null)
					return Task.FromResult(launched);

                // NewTask is required because the activity is started from the application
                // context.
                intent.SetFlags(ActivityFlags.NewTask);
                Context.Context.StartActivity(intent);
                launched = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return Task.FromResult(launched);
        }

        private static bool IsAppInstalled(string packageName)
        {
            var installed = false;

            try
            {
                var pm = Context.Context.PackageManager;

                if (pm is not null)
                {
                    // GetPackageInfo throws when the package is not found, so reaching the next
                    // line means it is installed.
                    pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                    installed = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return installed;
        }
    }
}
