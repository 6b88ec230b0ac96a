/*
 * Keeps dashboard notifications in the Notifications table of the SQLite database opened by the
 * SFPrimeGlobal base. The constructor creates the table and its unique index, or adds the
 * ViewedDateTicks column when upgrading from a database below version 5. Each write method runs
 * one parameterized statement per notification through ExecuteNonQueries. Removes and updates
 * match on either the item path or the item ID, while adds skip any path and code pair that is
 * already stored. GetNotifications reads every row newest first and restores the viewed time when
 * one is stored.
 */
using JalvaRa.Diagnostics;
using JalvaRa.SQLite;
using JalvaRa.SyncEngine.Dashboard;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace JalvaRa.SyncEngine
{
    public class SFDB_Table_Notifications : SFPrimeGlobal
    {
        public const string NotificationsTableName = "Notifications";

        public SFDB_Table_Notifications(string additionalConnectionStringOptions = "journal mode=WAL;")
            : base(additionalConnectionStringOptions)
        {
            var functionTrace = Diagnostics.FunctionTrace.Enter(MethodBase.GetCurrentMethod());

            // The finally block ends the trace even if table creation or the upgrade throws.
            try
            {
                // A missing table is created with ViewedDateTicks already present, so the upgrade
                // branch below only runs for tables that already exist.
                if (SqlDb != null && !SqlDb.TableExists(NotificationsTableName))
                {
                    CreateEmptyTable();
                }
                else if (isUpgradingDb && SFDB_VersionInDisk < 5)
                {
                    if (!SqlDb.ColumnExists(NotificationsTableName, "ViewedDateTicks"))
                    {
                        SqlDb.ExecuteNonQuery("alter table [" + NotificationsTableName + "] add [" + "ViewedDateTicks" + "] INTEGER");
                    }
                    else
                    {
                        functionTrace.Error("Unexpected column 'ViewedDateTicks'");
                    }

                    // Every existing row gets 0 rather than null, so GetNotifications sets a
                    // viewed time at tick 0 for migrated rows.
                    SqlDb.ExecuteNonQuery("UPDATE " + NotificationsTableName + " set ViewedDateTicks = 0");
                }
            }
            finally
            {
                functionTrace.Exit();
            }
        }

        private void CreateEmptyTable()
        {
            if (SqlDb != null)
            {
                // Create Notifications Table
                var createTableString = "CREATE TABLE IF NOT EXISTS [" + NotificationsTableName + "] (" +
                                                "[RowID] INTEGER PRIMARY KEY AUTOINCREMENT, " +
                                                "[ItemPath] TEXT, " +
                                                "[ItemID] TEXT, " +
                                                "[NotificationCode] INTEGER, " +
                                                "[ActionDateTicks] INTEGER, " +
                                                "[ViewedDateTicks] INTEGER" +
                                                ")";
                SqlDb.ExecuteNonQuery(createTableString);

                // Together with INSERT OR IGNORE, this index allows one row per path and code;
                // adding the same pair again keeps the existing row with its original time and
                // viewed state.
                var createNotificationIndexString = "CREATE UNIQUE INDEX IF NOT EXISTS ItemPath_Notif_UniqueIndex ON " + NotificationsTableName + "(ItemPath, NotificationCode)" ;
                SqlDb.ExecuteNonQuery(createNotificationIndexString);
            }
        }

        #region Notifications

        /// <summary>
        /// Reads all rows with no limit, newest first; the column order matches the indices read in
        /// GetNotifications.
        /// </summary>
        static string getNotificationsQuery = "SELECT " + "ItemPath"  + ", " + "ItemID" + ", " 
                                                      + "NotificationCode" + ", " + "ActionDateTicks" + ", "  + "ViewedDateTicks" +" " +
                                              "FROM " + NotificationsTableName + " " +
                                              "ORDER BY " + "ActionDateTicks" + " Desc";
        /// <summary>
        /// ViewedDateTicks is not set, so a newly added notification has a null viewed time.
        /// </summary>
        static string addNotificationsQuery = 
            "INSERT OR IGNORE INTO " + NotificationsTableName + " (" + "ItemPath" + ", " + "ItemID" + ", " + "NotificationCode" + ", " + "ActionDateTicks" + ") VALUES ( @ITEM_PATH, @ITEM_ID, @CODE, @ACTION_TICKS)";
        /// <summary>
        /// The OR match deletes every row for the path, whatever its code, plus every row carrying
        /// the same item ID.
        /// </summary>
        static string removeNotificationsQuery = 
            "DELETE FROM " + NotificationsTableName + " WHERE " + "ItemPath" + " = @ITEM_PATH OR " + "ItemID" + " = @ITEM_ID";
        /// <summary>
        /// Like the delete, this marks every row matching the path or the item ID, not just one
        /// notification code.
        /// </summary>
        static string updateNotificationsQuery = 
            "UPDATE " + NotificationsTableName + " SET " + "ViewedDateTicks" + " = @VIEWED_TICKS WHERE " + "ItemPath" + " = @ITEM_PATH OR " + "ItemID" + " = @ITEM_ID";

        internal IEnumerable<Notification> GetNotifications()
        {
            var result = new List<Notification>();
            var queryResult = ExecuteQuery(getNotificationsQuery);
            if (queryResult.Tables.Count > 0)
            {
                foreach (DataRow row in queryResult.Tables[0].Rows)
                {
                    var container = new Notification(row[0].ToString(), row[1].ToString(), (NotificationCode)Enum.ToObject(typeof(NotificationCode), Convert.ToInt32(row[2])), new DateTime(Convert.ToInt64(row[3]), DateTimeKind.Utc));

                    // DBNull converts to an empty string, so a null ViewedDateTicks leaves
                    // ViewedAtUtc as the constructor set it, while a stored 0 still becomes a UTC
                    // time at tick 0.
                    if (!String.IsNullOrEmpty(row[4].ToString()))
                    {
                        container.ViewedAtUtc = new DateTime(Convert.ToInt64(row[4]), DateTimeKind.Utc);
                    }

                    result.Add(container);
                }
            }
            return result;
        }

        internal void AddNotifications(IEnumerable<Notification> addedNotifications)
        {
            // A notification whose path and code are already stored is skipped silently by INSERT
            // OR IGNORE.
            ExecuteNonQueries(addNotificationsQuery, addedNotifications, (obj) =>
                { 
                    var notification = obj as Notification;
                    return new DbParameter[]{
                                     new DbParameter("@ITEM_ID", DbType.String, notification.MeldaRixItemId),
                                     new DbParameter("@CODE", DbType.Int32, (int)notification.Code),
                                     new DbParameter("@ACTION_TICKS", DbType.Int64, notification.SentAtUtc.Ticks),
                                     new DbParameter("@ITEM_PATH", DbType.String, notification.LocalPath),
                                     };});
        }

        internal void RemoveNotifications(IEnumerable<Notification> removedNotifications)
        {
            // Both the ID and the path are bound, so a notification matches rows by either one.
            ExecuteNonQueries(removeNotificationsQuery, removedNotifications, (obj) =>
            {
                var notification = obj as Notification;
                return new DbParameter[] { 
                                    new DbParameter("@ITEM_ID", DbType.String, notification.MeldaRixItemId),
                                    new DbParameter("@ITEM_PATH", DbType.String, notification.LocalPath)
                                };});
        }

        internal void UpdateNotifications(IEnumerable<Notification> notifications)
        {
            ExecuteNonQueries(updateNotificationsQuery, notifications, (obj) =>
            {
                var notification = obj as Notification;
                // A notification with no ViewedAtUtc writes null, which clears the viewed time on
                // every matching row.
                return new DbParameter[] { 
                                    new DbParameter("@ITEM_ID", DbType.String, notification.MeldaRixItemId),
                                    //Mono only reads nullable if we give it value as string
                                    new DbParameter("@VIEWED_TICKS", DbType.String, (notification.ViewedAtUtc.HasValue ? (object)notification.ViewedAtUtc.Value.Ticks.ToString() : DBNull.Value )),
                                    new DbParameter("@ITEM_PATH", DbType.String, notification.LocalPath)
                                };
            });
        }

        #endregion
    }
}
