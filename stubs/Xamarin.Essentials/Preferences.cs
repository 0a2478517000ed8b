// Stand-in for Xamarin.Essentials Preferences, VersionTracking, AppInfo and FileSystem: kept in the app-data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Xamarin.Essentials
{
    /// <summary>Key/value settings in a JSON file in the app-data folder (preferences.json).</summary>
    public static class Preferences
    {
        static readonly object Lock = new object();

        static string FileOf(string sharedName) =>
            Path.Combine(DeviceFile.DataFolder, string.IsNullOrEmpty(sharedName) ? "preferences.json" : $"preferences.{sharedName}.json");

        static JObject Load(string file) => File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();

        internal static T GetValue<T>(string key, T defaultValue, string sharedName = null)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Lock)
            {
                var token = Load(FileOf(sharedName))[key];
                if (token == null || token.Type == JTokenType.Null) return defaultValue;
                try { return token.ToObject<T>(); } catch (Exception) { return defaultValue; }
            }
        }

        internal static void SetValue(string key, JToken value, string sharedName = null)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (Lock)
            {
                var file = FileOf(sharedName);
                var all = Load(file);
                if (value == null || value.Type == JTokenType.Null) all.Remove(key); // a null value removes the key
                else all[key] = value;
                var temp = file + ".tmp";
                File.WriteAllText(temp, all.ToString());
                if (File.Exists(file)) File.Delete(file);
                File.Move(temp, file);
            }
        }

        public static string Get(string key, string defaultValue) => GetValue(key, defaultValue);
        public static double Get(string key, double defaultValue) => GetValue(key, defaultValue);
        public static void Set(string key, string value) => SetValue(key, value == null ? null : new JValue(value));
        public static void Set(string key, double value) => SetValue(key, new JValue(value));
    }

    /// <summary>Versions and builds seen so far, kept in their own preferences file.</summary>
    public static class VersionTracking
    {
        const string Shared = "versiontracking", VersionsKey = "versions", BuildsKey = "builds";
        static readonly object Lock = new object();
        static bool _tracked, _firstEver, _firstVersion, _firstBuild;

        public static void Track()
        {
            lock (Lock)
            {
                if (_tracked) return;
                var versions = Read(VersionsKey);
                var builds = Read(BuildsKey);
                _firstEver = versions.Count == 0 && builds.Count == 0;
                _firstVersion = !versions.Contains(AppInfo.VersionString);
                _firstBuild = !builds.Contains(AppInfo.BuildString);
                if (_firstVersion) versions.Add(AppInfo.VersionString);
                if (_firstBuild) builds.Add(AppInfo.BuildString);
                Preferences.SetValue(VersionsKey, new JArray(versions), Shared);
                Preferences.SetValue(BuildsKey, new JArray(builds), Shared);
                _tracked = true;
            }
        }

        static List<string> Read(string key) => Preferences.GetValue(key, new List<string>(), Shared);

        public static bool IsFirstLaunchEver { get { Track(); return _firstEver; } }
        public static bool IsFirstLaunchForCurrentVersion { get { Track(); return _firstVersion; } }
        public static bool IsFirstLaunchForCurrentBuild { get { Track(); return _firstBuild; } }
    }

    /// <summary>The installed app's version (as the manifest would give it).</summary>
    public static class AppInfo
    {
        /// <summary>
        /// These are fixed in this stub, while Xamarin.Essentials reads them from the installed
        /// package, so VersionTracking here never sees a new version or build.
        /// </summary>
        public static string VersionString => "1.0.0";
        public static string BuildString => "1";
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => DeviceFile.DataFolder;

        public static string CacheDirectory
        {
            get
            {
                var dir = Path.Combine(DeviceFile.DataFolder, "cache");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
