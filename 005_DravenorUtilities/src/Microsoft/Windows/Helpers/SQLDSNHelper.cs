using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace Dravenor.Utilities.Microsoft.Windows.Helpers
{
    /// <summary>
    /// Creates, edits or removes ODBC data sources through SQLConfigDataSource in odbccp32.dll.
    /// Each method returns the API's success flag.
    /// </summary>
    public static class SQLDSNHelper
    {
        #region User Methods

        /// <summary>
        /// Add a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be created</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool AddUserDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            // The final attribute ends with a null character, which terminates the attribute list
            // passed to the API.
            attributes = attributes + "APP=Framework FSLogix\0";
            // A parent window handle of 0 asks the API not to show any setup dialog.
            return SQLConfigDataSource(0, DsnRequest.AddDsn, DriverName, attributes);
        }
        /// <summary> 
        /// Add a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be created</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool AddUserDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName, string Uid, string Pwd)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            attributes = attributes + "UID=" + Uid + "\0";
            attributes = attributes + "PWD=" + Pwd + "\0";
            attributes += "APP=Framework FSLogix\0";
            return SQLConfigDataSource(0, DsnRequest.AddDsn, DriverName, attributes);
        }

        /// <summary>
        /// Edit a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be edited</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool EditUserDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            attributes += "APP=Framework FSLogix\0";
            return SQLConfigDataSource(0, DsnRequest.ConfigDsn, DriverName, attributes);

        }

        /// <summary> 
        /// Edit a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be edited</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool EditUserDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName, string Uid, string Pwd)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            attributes = attributes + "UID=" + Uid + "\0";
            attributes = attributes + "PWD=" + Pwd + "\0";
            attributes += "APP=Framework FSLogix\0";
            return SQLConfigDataSource(0, DsnRequest.ConfigDsn, DriverName, attributes);
        }

        /// <summary>
        /// Remove a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be Removed</param>
        public static bool RemoveUserDSN(string DSName, string DriverName)
        {
            // Removal needs only the DSN name for the given driver.
            string attributes = "DSN=" + DSName + "\0";
            return SQLConfigDataSource(0, DsnRequest.RemoveDsn, DriverName, attributes);
        }

        #endregion

        #region System DSN Methods

        /// <summary>
        /// Add a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be created</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool AddSystemDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            attributes += "APP=Framework FSLogix\0";
            return SQLConfigDataSource(0, DsnRequest.AddSystemDsn, DriverName, attributes);
        }

        /// <summary> 
        /// Add a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be created</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool AddSystemDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName, string Uid, string Pwd)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            attributes = attributes + "UID=" + Uid + "\0";
            attributes = attributes + "PWD=" + Pwd + "\0";
            attributes += "APP=Framework FSLogix\0";
            return SQLConfigDataSource(0, DsnRequest.AddSystemDsn, DriverName, attributes);
        }
        
        /// <summary>
        /// Edit a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be edited</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool EditSystemDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            attributes += "APP=Framework FSLogix\0";
            return SQLConfigDataSource(0, DsnRequest.ConfigSystemDsn, DriverName, attributes);
        }

        /// <summary> 
        /// Edit a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be edited</param>
        /// <param name="DSNDESC">DSN Entry Description</param>
        /// <param name="ServerName">Name of the Server to connect to</param>
        /// <param name="DatabaseName">Database Name on the SQL Server to connect to</param>
        public static bool EditSystemDSN(string DSName, string DSNDESC, string DriverName, string ServerName, string DatabaseName, string Uid, string Pwd)
        {
            string attributes = "SERVER=" + ServerName + "\0";
            attributes = attributes + "DESCRIPTION=" + DSNDESC + "\0";
            attributes = attributes + "DSN=" + DSName + "\0";
            attributes = attributes + "DATABASE=" + DatabaseName + "\0";
            attributes = attributes + "UID=" + Uid + "\0";
            attributes = attributes + "PWD=" + Pwd + "\0";
            attributes += "APP=Framework FSLogix\0";
            return SQLConfigDataSource(0, DsnRequest.ConfigSystemDsn, DriverName, attributes);
        }

        /// <summary>
        /// Remove a DSN Entry
        /// </summary>
        /// <param name="DSName">Name of the DSN entry to be Removed</param>
        public static bool RemoveSystemDSN(string DSName, string DriverName)
        {
            string attributes = "DSN=" + DSName + "\0";
            // SaveFile is given with an empty value, and the null character terminates the list.
            attributes += "SaveFile=\0";
            return SQLConfigDataSource(0, DsnRequest.RemoveSystemDsn, DriverName, attributes);
        }

        #endregion

        #region Constants

        /// <summary>
        /// Driver name of the built-in SQL Server ODBC driver, for use as DriverName.
        /// </summary>
        public const string MS_SQL_DRIVER = "SQL Server";

        #endregion

        #region Private Enums

        /// <summary>
        /// Values match the ODBC request codes: ODBC_ADD_DSN through ODBC_REMOVE_SYS_DSN (1 to 6).
        /// User requests act on the current user's data sources and system requests on the
        /// machine-wide ones.
        /// </summary>
        enum DsnRequest
        {
            AddDsn = 1,
            ConfigDsn = 2,
            RemoveDsn = 3,
            AddSystemDsn = 4,
            ConfigSystemDsn = 5,
            RemoveSystemDsn = 6
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// The Unicode charset binds to SQLConfigDataSourceW. SetLastError is set, though the
        /// result is only reported as a bool.
        /// </summary>
        [DllImport("ODBCCP32.DLL", EntryPoint = "SQLConfigDataSource", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool SQLConfigDataSource(uint hwndParent, DsnRequest Request, string Driver, string Attributes);

        #endregion
    }
}
