using EvleVik.Helpers;
using System;

namespace SH.Shared
{
    public class AppMessage
    {
        /// <summary>
        /// Frequency sentinels: -1 means the message is shown once, 0 means it is shown on every
        /// startup.
        /// </summary>
        public const int ShowOnce = -1, ShowOnEachStartup = 0;
        /// <summary>
        /// Frequency is counted in minutes, so daily is 1440.
        /// </summary>
        public static readonly int ShowDaily = Convert.ToInt32(TimeSpan.FromDays(1).TotalMinutes);

        public virtual string Id { get; set; } = string.Empty;
        public virtual string Title { get; set; } = string.Empty;
        public virtual string Message { get; set; } = string.Empty;
        public virtual string AcceptButton { get; set; } = string.Empty;
        public virtual string CancelButton { get; set; } = string.Empty;
        public virtual string AcceptAction { get; set; } = string.Empty;
        public virtual int Frequency { get; set; }
        public virtual DateTime? ReadTime { get; set; }

        /// <summary>
        /// Only one message is kept in preferences, so this returns the one most recently marked as
        /// read.
        /// </summary>
        public static AppMessage LastRead => PreferencesHelper<AppMessage>.GetFromPreferences();

        public virtual void MarkAsRead()
        {
            // Local time is stored, so interval checks against it follow the device clock.
            ReadTime = DateTime.Now;
            PreferencesHelper<AppMessage>.SetToPreferences(this);
        }
    }
}
