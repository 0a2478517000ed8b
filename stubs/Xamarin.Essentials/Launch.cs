// Stand-in for Xamarin.Essentials Browser, Launcher, PhoneDialer, Email, Share, Map and FilePicker: each opening is a host-log line "open: <what>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        /// <summary>
        /// launchMode is ignored in this stub, while Xamarin.Essentials uses it to choose between
        /// an in-app browser and the external one.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            DeviceFile.Log("open: " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    /// <summary>Opens URIs whose scheme the phone's own apps handle (web, phone, mail, maps, store, sms).</summary>
    public static class Launcher
    {
        static readonly string[] Schemes = { "http", "https", "tel", "mailto", "geo", "market", "sms", "smsto" };

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (!CanOpen(uri)) throw new InvalidOperationException($"No app can open {uri}");
            DeviceFile.Log("open: " + uri.OriginalString);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) throw new ArgumentNullException(nameof(uri));
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed) || !CanOpen(parsed)) return Task.FromResult(false);
            DeviceFile.Log("open: " + parsed.OriginalString);
            return Task.FromResult(true);
        }

        static bool CanOpen(Uri uri) => Schemes.Contains(uri.Scheme.ToLowerInvariant());
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            // A phone without telephony (the device file's "phoneDialer": false) has no dialer.
            if (!DeviceFile.Get("phoneDialer", true)) throw new FeatureNotSupportedException();
            DeviceFile.Log("open: tel:" + number);
        }
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        internal string FileName => Path.GetFileName(FullPath);
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    /// <summary>Opens the mail composer: "open: mailto:&lt;to&gt; subject: &lt;subject&gt; [attachments: &lt;files&gt;]".</summary>
    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            message = message ?? new EmailMessage();
            var line = $"open: mailto:{string.Join(",", message.To ?? new List<string>())} subject: {message.Subject}";
            if (message.Attachments?.Count > 0)
                line += " attachments: " + string.Join(", ", message.Attachments.Select(a => a.FileName));
            DeviceFile.Log(line);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            if (string.IsNullOrEmpty(request?.Text)) throw new ArgumentException("Nothing to share", nameof(request));
            DeviceFile.Log("open: share: " + request.Text);
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode { None, Default, Bicycling, Driving, Transit, Walking }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    /// <summary>Opens the map app: "open: map: &lt;name&gt; (&lt;lat&gt;,&lt;lon&gt;) [&lt;mode&gt;]".</summary>
    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            var name = string.IsNullOrEmpty(options?.Name) ? "" : options.Name + " ";
            var mode = options == null || options.NavigationMode == NavigationMode.None ? "" : " " + options.NavigationMode.ToString().ToLowerInvariant();
            DeviceFile.Log(string.Format(CultureInfo.InvariantCulture, "open: map: {0}({1},{2}){3}", name, location.Latitude, location.Longitude, mode));
            return Task.CompletedTask;
        }
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) => FileTypes = fileTypes;
        internal IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        internal FileResult(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    /// <summary>
    /// The user's pick is the device-file key "filePicker" (a path, relative to the device file's folder);
    /// absent or missing means the user cancelled (null).
    /// </summary>
    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            DeviceFile.Log("open: file picker: " + options?.PickerTitle);
            // options.FileTypes is ignored, so any existing file comes back whatever its type,
            // while the real picker only lets the user choose files of those types.
            var pick = DeviceFile.Get<string>("filePicker");
            if (string.IsNullOrEmpty(pick)) return Task.FromResult<FileResult>(null);
            var path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(DeviceFile.Path)) ?? ".", pick));
            return Task.FromResult(File.Exists(path) ? new FileResult(path) : null);
        }
    }
}
