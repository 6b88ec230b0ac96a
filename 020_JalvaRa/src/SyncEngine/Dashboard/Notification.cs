using System;

namespace JalvaRa.SyncEngine.Dashboard
{
    public class Notification
    {
        public readonly string LocalPath;
        public readonly string MeldaRixItemId;
        public readonly NotificationCode Code;
        public readonly DateTime SentAtUtc;

        // the time the notification was first shown, if it has been shown
        private DateTime? viewedAtUtc;

        // set when the notification has changed since it was last stored
        internal bool isDirty;

        /// <summary>
        /// The setter marks the notification dirty even when the value is unchanged, so the next
        /// Flush writes it.
        /// </summary>
        public DateTime? ViewedAtUtc
        {
            get { return viewedAtUtc; }
            set
            {
                viewedAtUtc = value;
                isDirty = true;
            }
        }

        // a notification expires one hour after it was first viewed
        public bool Expired
        {
            get
            {
                if (!ViewedAtUtc.HasValue)
                    return false;
                // Strictly after one hour: viewed at 10:00 UTC, it is still live at exactly 11:00
                // and expired just after.
                return DateTime.UtcNow > ViewedAtUtc.Value + TimeSpan.FromHours(1);
            }
        }

        internal Notification(string localPath, string meldaRixItemId, NotificationCode code, DateTime sentAtUtc)
        {
            LocalPath = localPath;
            MeldaRixItemId = meldaRixItemId;
            Code = code;
            SentAtUtc = sentAtUtc;
            viewedAtUtc = null;
            isDirty = false;
        }
    }
}
