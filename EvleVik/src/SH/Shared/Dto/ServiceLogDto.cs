using System;

namespace SH.Shared.Dto
{
    public class ServiceLogDto
    {
        /// <summary>
        /// Returns an empty string for null input instead of throwing.
        /// </summary>
        public static string FormattedElapsedTime(DateTime? dateTime)
        {
            if (!dateTime.HasValue) return string.Empty;
            // Elapsed time from the given moment to local now, in TimeSpan format; a future date
            // gives a negative span such as "-00:05:00".
            return (DateTime.Now - dateTime)?.ToString();
        }

        public virtual int? ServiceReqId { get; set; }
        public virtual Guid ServiceReqGuid { get; set; }
        /// <summary>
        /// EventId, EventData and EventTimeSpan start as empty strings, not null.
        /// </summary>
        public virtual string EventId { get; set; } = string.Empty;
        public virtual string EventData { get; set; } = string.Empty;
        public virtual string EventTimeSpan { get; set; } = string.Empty;
        public virtual int? Result { get; set; }
    }
}
