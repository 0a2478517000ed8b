// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes: no telemetry server here, so events,
// handled errors and crashes are printed on the host log ("appcenter: event ...", "appcenter: error ...").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Stubs;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        /// <summary>Starts the given services (typeof(Analytics), typeof(Crashes)); Crashes then reports unhandled exceptions.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            if (Configured) return;
            Configured = true;
            if (services.Contains(typeof(Crashes.Crashes)))
                AppDomain.CurrentDomain.UnhandledException += (_, e) => Crashes.Crashes.ReportCrash(e.ExceptionObject as Exception);
            DeviceFile.Log("appcenter: started " + string.Join(", ", services.Select(s => s.Name)));
        }

        internal static string OneLine(string text) => (text ?? "").Replace("\r", " ").Replace("\n", " ");

        internal static string Format(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0) return "";
            var sb = new StringBuilder();
            foreach (var p in properties) sb.Append(' ').Append(p.Key).Append('=').Append(OneLine(p.Value));
            return sb.ToString();
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            Stubs.DeviceFile.Log($"appcenter: event {name}{AppCenter.Format(properties)}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorReport
    {
        public string Id { get; } = Guid.NewGuid().ToString();
        public DateTimeOffset AppErrorTime { get; } = DateTimeOffset.Now;
        public Exception Exception { get; internal set; }
        public string StackTrace => Exception?.ToString();
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string ContentType { get; private set; }
        public byte[] Data { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { FileName = fileName, ContentType = "text/plain", Data = Encoding.UTF8.GetBytes(text ?? "") };

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) =>
            new ErrorAttachmentLog { FileName = fileName, ContentType = contentType, Data = data ?? new byte[0] };
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public class Crashes
    {
        /// <summary>Asked for the attachments of a crash report when one is sent.</summary>
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var what = exception == null ? "(null)" : $"{AppCenter.OneLine(exception.Message)} ({exception.GetType().Name})";
            Stubs.DeviceFile.Log($"appcenter: error {what}{AppCenter.Format(properties)}");
            LogAttachments(attachments);
        }

        internal static void ReportCrash(Exception exception)
        {
            Stubs.DeviceFile.Log($"appcenter: crash {AppCenter.OneLine(exception?.Message)} ({exception?.GetType().Name})");
            // Attachments are asked for at once, inside the unhandled-exception handler. The real
            // SDK asks for them when it sends the report, on a later start of the app.
            try { LogAttachments(GetErrorAttachments?.Invoke(new ErrorReport { Exception = exception })); }
            catch (Exception e) { Stubs.DeviceFile.Log($"appcenter: attachments failed {AppCenter.OneLine(e.Message)}"); }
        }

        static void LogAttachments(IEnumerable<ErrorAttachmentLog> attachments)
        {
            foreach (var a in attachments ?? Enumerable.Empty<ErrorAttachmentLog>())
                if (a != null) Stubs.DeviceFile.Log($"appcenter: attachment {a.FileName} ({a.Data.Length} bytes)");
        }
    }
}
