// The phone's part (no stand-in of a package): sets the HTTP proxy, starts the MainLauncher activity, runs the text screen on stdin/stdout.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace EvleVik.Launcher
{
    public static class Phone
    {
        /// <summary>EVLEVIK_PROXY (e.g. http://127.0.0.1:5080) becomes the phone's HTTP proxy.</summary>
        public static void SetProxy()
        {
            var proxy = Environment.GetEnvironmentVariable("EVLEVIK_PROXY");
            if (!string.IsNullOrEmpty(proxy))
                HttpClient.DefaultProxy = new WebProxy(proxy) { BypassProxyOnLocal = true };
        }

        /// <summary>The activity marked [Activity(MainLauncher = true)] in the app's assemblies (those built against Mono.Android).</summary>
        public static Type FindMainActivity()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").Concat(new[] { Assembly.GetEntryAssembly()?.Location }))
            {
                if (file == null || !File.Exists(file) || !ReferencesAndroid(file)) continue;
                var type = Assembly.Load(AssemblyName.GetAssemblyName(file)).GetTypes()
                    .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (type != null) return type;
            }
            throw new InvalidOperationException("No activity with MainLauncher = true was found.");
        }

        static bool ReferencesAndroid(string file)
        {
            using (var pe = new PEReader(File.OpenRead(file)))
            {
                if (!pe.HasMetadata) return false;
                var md = pe.GetMetadataReader();
                return md.IsAssembly && md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == "Mono.Android");
            }
        }

        /// <summary>What tapping the app's icon does: the activity is created on the UI thread and started.</summary>
        public static Activity Start()
        {
            SetProxy();
            // Numbers and dates are formatted as the phone's locale says, as on Android.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo(Stubs.DeviceFile.Get("locale", "en-US"));
            var type = FindMainActivity();
            return UiLoop.Invoke(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.PerformCreate(null);
                return activity;
            });
        }

        public static void Run(TextReader input, TextWriter output, bool echo)
        {
            var screen = TextScreen.Current;
            output.Write(screen.Execute("screen"));
            output.Flush();
            string line;
            while (!screen.Closed && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                if (echo) output.WriteLine("> " + line);
                output.Write(screen.Execute(line));
                output.Flush();
            }
            if (!screen.Closed) screen.Execute("quit");
        }

        public static int Main()
        {
            Start();
            Run(Console.In, Console.Out, Console.IsInputRedirected);
            return 0;
        }
    }
}
