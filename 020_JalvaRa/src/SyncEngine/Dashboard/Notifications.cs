using JalvaRa.SyncEngine.DataModel.Tables;
using JalvaRa.SyncEngine.DeltaCollections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalvaRa.SyncEngine.Dashboard
{
    /// <summary>
    /// Thread-safe store of notifications, oldest first; Flush writes additions, removals and
    /// changed view times since the previous Flush.
    /// </summary>
    public class Notifications
    {
        // used to synchronize access to all shared state
        private object notificationsUpdate;

        // all system notifications are stored in a linked list
        // new notifications are added to the tail of the list, and are removed
        // when they expire after a certain amount of time.
        private DeltaLinkedList<Notification> notifications;

        internal Notifications()
        {
            // init all shared state
            this.notificationsUpdate = new object();
            this.notifications = new DeltaLinkedList<Notification>();
        }

        internal void Load()
        {
            // synchronize access to notifications
            lock (this.notificationsUpdate)
            {
                // clear any existing notifications
                this.notifications.Clear();

                // populate the notification linked list from the notification table
                using (var notificationsTable = new SFDB_Table_Notifications("journal mode=WAL;"))
                {
                    foreach (var notification in notificationsTable.GetNotifications())
                    {
                        this.notifications.Add(notification);
                    }
                }
            }
        }

        internal void Flush() 
        {
            // synchronize access to notifications
            lock (this.notificationsUpdate)
            {
                // get added, removed, and updated notifications since last checkpoint
                IEnumerable<Notification> addedNotifications, removedNotifications;
                this.notifications.Checkpoint(out addedNotifications, out removedNotifications);
                // Lazy query: it is evaluated again by each Count, the update write and the final
                // loop, all under the lock, so each pass sees the same set. Added and removed
                // notifications are left out because their rows are inserted or deleted anyway.
                var updatedNotifications = this.notifications.Where(n => n.isDirty).Except(addedNotifications).Except(removedNotifications);

                // don't do anything if no notifications have changed
                if (addedNotifications.Count() == 0 && removedNotifications.Count() == 0 && updatedNotifications.Count() == 0)
                    return;

                // add, remove, and update deltas to the notifications table
                using (var notificationsTable = new SFDB_Table_Notifications("journal mode=WAL;"))
                {
                    notificationsTable.AddNotifications(addedNotifications);
                    notificationsTable.RemoveNotifications(removedNotifications);
                    notificationsTable.UpdateNotifications(updatedNotifications);
                }

                // clean up states
                foreach (var notification in updatedNotifications)
                    notification.isDirty = false;
            }
        }

        /// <summary>
        /// Reading has side effects: expired notifications are removed, and each newly returned one
        /// gets its view time, starting its one-hour expiry. The loop stops at count, so expired
        /// ones further along stay until a later call reaches them.
        /// </summary>
        public IList<Notification> GetNotifications(int count)
        {
            var notifications = new List<Notification>();

            // synchronize access to notifications
            lock (this.notificationsUpdate)
            {
                // iterate over all notifications
                for (var node = this.notifications.First; node != null && notifications.Count < count; )
                {
                    // Read before Remove, since the node is then unlinked from the list.
                    var next = node.Next;
                    var notification = node.Value;

                    // remove notification if it has expired
                    if (notification.Expired)
                        this.notifications.Remove(node);
                    else
                    {
                        // notification has been shown, record when it was viewed
                        if (!notification.ViewedAtUtc.HasValue)
                            notification.ViewedAtUtc = DateTime.UtcNow;
                        notifications.Add(notification);
                        node.Value = notification;
                    }

                    node = next;
                }
            }

            return new System.Collections.ObjectModel.ReadOnlyCollection<Notification>(notifications);
        }

        // remove notifications for a deleted file
        public IList<Notification> RemoveNotificationsForDeletedItem(string deletedItemPath, StringComparison pathComparison)
        {
            // Only exact path matches are removed; notifications for items under a deleted
            // folder's path are kept.
            var removedNotifications = new List<Notification>();

            // synchronize access to notifications
            lock (this.notificationsUpdate)
            {
                // iterate over all notifications
                for (var node = this.notifications.First; node != null; )
                {
                    var next = node.Next;
                    var notification = node.Value;

                    // remove notification if it is for the deleted item (file or folder) for any code
                    if (deletedItemPath.Equals(notification.LocalPath, pathComparison))
                    {
                        this.notifications.Remove(node);
                        removedNotifications.Add(notification);
                    }

                    node = next;
                }
            }

            return new System.Collections.ObjectModel.ReadOnlyCollection<Notification>(removedNotifications);
        }

        public Notification AddNotification(string localPath, string meldaRixItemId, NotificationCode code)
        {
            // The send time is taken before the lock, so under contention list order can differ
            // slightly from SentAtUtc order.
            var notification = new Notification(localPath, meldaRixItemId, code, DateTime.UtcNow);

            // synchronize access to notifications
            lock (this.notificationsUpdate)
            {
                // New notifications go to the tail, so GetNotifications returns oldest first,
                // unlike RecentFiles.
                this.notifications.AddLast(notification);
            }

            return notification;
        }
    }
}
