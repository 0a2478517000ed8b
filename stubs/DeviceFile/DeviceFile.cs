// Stand-in support, not part of the app: the phone's senses for the stand-ins of Android,
// Xamarin.Essentials, Plugin.BluetoothLE, Shiny and the geolocator. It reads the device file,
// stubs/device.json, or the file named by the environment variable EVLEVIK_DEVICE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class DeviceFile
    {
        static JObject _root;
        static readonly object _lock = new object();

        public static string Path
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("EVLEVIK_DEVICE");
                if (!string.IsNullOrEmpty(path))
                    return path;
                // stubs/device.json, found from the working folder or the program's folder upwards
                foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    {
                        var candidate = System.IO.Path.Combine(dir.FullName, "stubs", "device.json");
                        if (File.Exists(candidate))
                            return candidate;
                    }
                return System.IO.Path.Combine("stubs", "device.json");
            }
        }

        /// <summary>The whole file, read once; Reload reads it again.</summary>
        public static JObject Root
        {
            get
            {
                lock (_lock)
                    return _root ?? (_root = File.Exists(Path) ? JObject.Parse(File.ReadAllText(Path)) : new JObject());
            }
        }

        public static void Reload()
        {
            lock (_lock)
                _root = null;
        }

        /// <summary>A value by path ("location.latitude"), or the default when absent.</summary>
        public static T Get<T>(string path, T defaultValue = default)
        {
            var token = Root.SelectToken(path);
            return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToObject<T>();
        }

        /// <summary>The places of the list "places" that have a position (latitude and longitude).</summary>
        public static IEnumerable<JObject> Places => (Root["places"] as JArray ?? new JArray()).OfType<JObject>()
            .Where(p => p["latitude"] != null && p["longitude"] != null);

        /// <summary>The folder where the phone keeps the app's data (EVLEVIK_DATA, else beside the device file).</summary>
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("EVLEVIK_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)) ?? ".", "appdata");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>A line on the host log (toast:, open:, speak:, playing:, notification:, BLE write ...).</summary>
        public static void Log(string line)
        {
            lock (_lock)
                Console.Out.WriteLine(line);
        }
    }
}
