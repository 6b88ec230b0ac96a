/*
 * Reads the agent's locally cached configuration from a SQL Server Compact database through the
 * inherited DbConn connection and turns each table or view row into a typed model object. Nearly
 * every public method follows one pattern: build a parameterised SELECT, usually filtered by site
 * id and sometimes also by user group name, run it with a zero command timeout, walk the reader,
 * and map each column by name, using direct casts for numbers and ToString for text. AppLocker
 * rules and group policy objects are built in several steps, where each parent row triggers
 * further queries for its conditions, hashes or registry operations while the parent reader is
 * still being read. No method writes to the database, and no method opens or closes the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using Dravenor.Vuem.Common.Libraries;
using System.Data;
using System.Configuration;
using Obrotro.Wem.JsonUtilities;
using System.Collections;

using Dravenor.Vuem.Common.Libraries.AppLocker;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Settings;
using Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Rules;
using Dravenor.Vuem.Common.Libraries.GroupPolicy;
using Conditions = Dravenor.Vuem.Common.Libraries.AppLocker.AppLockerModel.Conditions;

namespace Dravenor.Common.Data.SqlServerCe
{
    /// <summary>
    /// Because the second argument is true, any reference to this type from code that is not itself
    /// marked obsolete is a compile-time error rather than a warning. Callers therefore cannot
    /// construct this reader without also being marked obsolete.
    /// </summary>
    [Obsolete("SQL CE functions are obsolete", true)]
    public class AgentCachedDataClient : BaseSqlCeDataClient
    {

        #region Constructors

        /// <summary>
        /// Sets no state of its own, so every reader below depends on the inherited DbConn being
        /// usable when it is called.
        /// </summary>
        public AgentCachedDataClient()
        {
        }

        #endregion

        #region methods to read cached configuration data

        #region applications dispatch

        /// <summary>
        /// Returns the cached action-group assignments for one user group name within one site,
        /// sorted by ascending IdAssignedActionGroup. If nothing matches the name and site pair,
        /// the result is an empty list, never null.
        /// GetCachedVuemUserAssignedActionGroupsPropertiesList sorts on the same column, so both
        /// lists come back in matching key order and a caller can walk them side by side.
        /// </summary>
        public List<VUEMAssignedActionGroup> GetCachedVuemUserAssignedActionGroupsList(string groupName, Int64 siteId)
        {
            // The list is created before the query runs, so a reader with no rows still produces
            // an empty list rather than null.
            List<VUEMAssignedActionGroup> vuemAssignedActionGroups = new List<VUEMAssignedActionGroup>();

            // Both filter values are bound as parameters, so the group name is passed to the
            // engine as data and never becomes part of the SQL text. A row must match both columns
            // to be returned.
            using (var Cmd = new SqlCeCommand("SELECT * FROM AssignedActionGroup WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite ORDER BY IdAssignedActionGroup;", DbConn))
            {
                #region SP Command

                // Zero means no time limit under the ADO.NET convention. A slow read of the cached
                // database therefore blocks the caller instead of raising a timeout exception.
                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                // The reader is disposed before the command, because the using blocks are nested
                // and close in reverse order. It is also closed if a cast inside the loop throws.
                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Each (Int64) cast unboxes the column value exactly. A DBNull or a value
                        // stored with a different numeric width throws InvalidCastException and
                        // abandons the whole list. Reserved01 uses ToString instead, which turns a
                        // DBNull into an empty string rather than throwing.
                        VUEMAssignedActionGroup vuemAssignedActionGroup = new VUEMAssignedActionGroup
                        {
                            IdAssignedActionGroup = (Int64)dr["IdAssignedActionGroup"],
                            IdActionGroup = (Int64)dr["IdActionGroup"],
                            IdSite = (Int64)dr["IdSite"],
                            IdItem = (Int64)dr["IdItem"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemAssignedActionGroups.Add(vuemAssignedActionGroup);

                    }
                }
                #endregion
            }

            // The rows keep the order imposed by the ORDER BY clause. That order is specific to
            // this query and the properties query; most other readers in this class have no ORDER
            // BY.
            return vuemAssignedActionGroups;

        }

        /// <summary>
        /// Reads the per-action properties that belong to a group's action-group assignments, with
        /// the same group name and site filter as the assignment query. Each row points back to its
        /// assignment through IdAssignedActionGroup. Because the result is sorted on that column,
        /// properties of one assignment arrive next to each other, for example all rows with 7
        /// before any row with 8.
        /// </summary>
        public List<VUEMAssignedActionGroupProperty> GetCachedVuemUserAssignedActionGroupsPropertiesList(string groupName, Int64 siteId)
        {
            List<VUEMAssignedActionGroupProperty> vuemAssignedActionGroupProperties = new List<VUEMAssignedActionGroupProperty>();

            // The table is filtered by UserGroupName and IdSite directly, so the properties are
            // matched to the group by the same two columns rather than by joining to
            // AssignedActionGroup.
            using (var Cmd = new SqlCeCommand("SELECT * FROM AssignedActionGroupProperty WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite ORDER BY IdAssignedActionGroup;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // ActionType is read as a 32-bit integer while IdAction is 64-bit. Each
                        // cast must match the stored column type, because unboxing does not widen
                        // or narrow. Properties is kept as the raw stored text and is not parsed
                        // here.
                        VUEMAssignedActionGroupProperty vuemAssignedActionGroupProperty = new VUEMAssignedActionGroupProperty
                        {
                            Id = (Int64)dr["Id"],
                            IdAssignedActionGroup = (Int64)dr["IdAssignedActionGroup"],
                            ActionType = (Int32)dr["ActionType"],
                            IdAction = (Int64)dr["IdAction"],
                            Properties = dr["Properties"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemAssignedActionGroupProperties.Add(vuemAssignedActionGroupProperty);

                    }
                }
                #endregion
            }

            // The returned list may be empty but is never null. Rows whose IdAssignedActionGroup
            // has no match in the assignment list are still included.
            return vuemAssignedActionGroupProperties;

        }

        #endregion


        #region applications launching

        /// <summary>
        /// Returns every cached application definition of one site, with no user or group filter.
        /// The query has no ORDER BY, so the engine decides the row order and callers must not rely
        /// on it.
        /// </summary>
        public List<VUEMApplication> GetCachedVuemAppsList(Int64 siteId)
        {
            List<VUEMApplication> vuemApps = new List<VUEMApplication>();

            // Uses SELECT *, so columns are read by name in the mapping below. Adding columns to
            // the table does not break this reader, but removing or renaming any mapped column
            // makes the indexer throw.
            using (var Cmd = new SqlCeCommand("SELECT * FROM Application WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Numeric columns use two widths: IconIndex, RevisionId and the ids are
                        // Int64, while State, AppType and ActionType are Int32. IconStream is
                        // copied as text exactly as stored. Every text column goes through
                        // ToString, so a NULL value becomes an empty string.
                        VUEMApplication vuemApp = new VUEMApplication
                        {
                            IdApplication = (Int64)dr["IdApplication"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            AppType = (Int32)dr["AppType"],
                            ActionType = (Int32)dr["ActionType"],
                            DisplayName = dr["DisplayName"].ToString(),
                            StartMenuTarget = dr["StartMenuTarget"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            Parameters = dr["Parameters"].ToString(),
                            WorkingDirectory = dr["WorkingDirectory"].ToString(),
                            WindowStyle = dr["WindowStyle"].ToString(),
                            IconLocation = dr["IconLocation"].ToString(),
                            IconIndex = (Int64)dr["IconIndex"],
                            Hotkey = dr["Hotkey"].ToString(),
                            IconStream = dr["IconStream"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemApps.Add(vuemApp);

                    }
                }
                #endregion
            }

            // An unknown siteId gives an empty list, not an exception.
            return vuemApps;

        }

        #endregion


        #region environmental variables

        /// <summary>
        /// Returns every cached environment variable definition of one site. Each row carries the
        /// variable's name, value and type as text, with State and ActionType as integers.
        /// </summary>
        public List<VUEMEnvVariable> GetCachedVuemEnvVariablesList(Int64 siteId)
        {
            List<VUEMEnvVariable> vuemEnvVariables = new List<VUEMEnvVariable>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM EnvVariable WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // VariableType is kept as text rather than converted to an enum. A NULL
                        // VariableValue arrives as an empty string, so this result cannot tell an
                        // empty value from a missing one.
                        VUEMEnvVariable vuemEnvVariable = new VUEMEnvVariable
                        {
                            IdEnvVariable = (Int64)dr["IdEnvVariable"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            VariableName = dr["VariableName"].ToString(),
                            VariableValue = dr["VariableValue"].ToString(),
                            VariableType = dr["VariableType"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemEnvVariables.Add(vuemEnvVariable);

                    }
                }
                #endregion
            }

            // The list keeps whatever order the engine returned, because the query has no ORDER
            // BY.
            return vuemEnvVariables;

        }

        #endregion


        #region external tasks

        /// <summary>
        /// Returns every cached external task of one site. Each row carries an ExecOrder column,
        /// but the query does not sort on it. Callers that need tasks in execution order have to
        /// sort the list by ExecOrder themselves.
        /// </summary>
        public List<VUEMExtTask> GetCachedVuemExtTasksList(Int64 siteId)
        {
            List<VUEMExtTask> vuemExtTasks = new List<VUEMExtTask>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM ExtTask WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // RunHidden, WaitforFinish, TimeOut, ExecOrder and RunOnce are all unboxed
                        // as Int32. A column holding a bit or bigint value would throw
                        // InvalidCastException instead of being converted. TargetArgs is kept as a
                        // single text value, not split into separate arguments.
                        VUEMExtTask vuemExtTask = new VUEMExtTask
                        {
                            IdExtTask = (Int64)dr["IdExtTask"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetArgs = dr["TargetArgs"].ToString(),
                            RunHidden = (Int32)dr["RunHidden"],
                            WaitforFinish = (Int32)dr["WaitforFinish"],
                            TimeOut = (Int32)dr["TimeOut"],
                            ExecOrder = (Int32)dr["ExecOrder"],
                            RunOnce = (Int32)dr["RunOnce"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemExtTasks.Add(vuemExtTask);

                    }
                }
                #endregion
            }

            // The tasks are returned unsorted. If the same ExecOrder value appears twice, this
            // method does not break the tie.
            return vuemExtTasks;
        }

        #endregion


        #region files association

        /// <summary>
        /// Returns every cached file association of one site. Each row pairs a file extension and
        /// ProgId with an action and a target command.
        /// </summary>
        public List<VUEMFileAssoc> GetCachedVuemFileAssocsList(Int64 siteId)
        {
            List<VUEMFileAssoc> vuemFileAssocs = new List<VUEMFileAssoc>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM FileAssoc WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // isDefault, TargetOverWrite and RunOnce are integer flags read as Int32,
                        // not booleans. Callers compare them numerically, and the column names
                        // must match the table exactly as written here.
                        VUEMFileAssoc vuemFileAssoc = new VUEMFileAssoc
                        {
                            IdFileAssoc = (Int64)dr["IdFileAssoc"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            FileExt = dr["FileExt"].ToString(),
                            ProgId = dr["ProgId"].ToString(),
                            Action = dr["Action"].ToString(),
                            isDefault = (Int32)dr["isDefault"],
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetCommand = dr["TargetCommand"].ToString(),
                            TargetOverWrite = (Int32)dr["TargetOverWrite"],
                            RunOnce = (Int32)dr["RunOnce"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemFileAssocs.Add(vuemFileAssoc);

                    }
                }
                #endregion
            }

            // The list holds one entry per table row, so several associations for the same FileExt
            // are all returned.
            return vuemFileAssocs;

        }

        #endregion


        #region file system operations

        /// <summary>
        /// Returns every cached file system operation of one site, each with a source path, a
        /// target path and integer flags for overwrite and run-once.
        /// </summary>
        public List<VUEMFileSystemOp> GetCachedVuemFileSystemOpsList(Int64 siteId)
        {
            List<VUEMFileSystemOp> vuemFileSystemOps = new List<VUEMFileSystemOp>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM FileSystemOp WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // SourcePath and TargetPath are copied as stored, with no trimming or path
                        // normalisation. This differs from the network and virtual drive readers,
                        // which trim TargetPath.
                        VUEMFileSystemOp vuemFileSystemOp = new VUEMFileSystemOp
                        {
                            IdFileSystemOp = (Int64)dr["IdFileSystemOp"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            SourcePath = dr["SourcePath"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetOverwrite = (Int32)dr["TargetOverwrite"],
                            RunOnce = (Int32)dr["RunOnce"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemFileSystemOps.Add(vuemFileSystemOp);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemFileSystemOps;
        }

        #endregion


        #region ini files

        /// <summary>
        /// Returns every cached INI file operation of one site. Each row names a target file, a
        /// section, a value name and the value to apply.
        /// </summary>
        public List<VUEMIniFileOp> GetCachedVuemIniFilesOpsList(Int64 siteId)
        {
            List<VUEMIniFileOp> vuemIniFileOps = new List<VUEMIniFileOp>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM IniFileOp WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // TargetSectionName, TargetValueName and TargetValue are all text. A NULL
                        // in any of them reaches the model as an empty string, the same as a
                        // stored empty value.
                        VUEMIniFileOp vuemIniFileOp = new VUEMIniFileOp
                        {
                            IdIniFileOp = (Int64)dr["IdIniFileOp"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetSectionName = dr["TargetSectionName"].ToString(),
                            TargetValueName = dr["TargetValueName"].ToString(),
                            TargetValue = dr["TargetValue"].ToString(),
                            RunOnce = (Int32)dr["RunOnce"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemIniFileOps.Add(vuemIniFileOp);

                    }
                }
                #endregion
            }

            // The list is unordered, as no ORDER BY is given.
            return vuemIniFileOps;
        }

        #endregion


        #region network drives

        /// <summary>
        /// Returns every cached network drive mapping of one site. It includes the optional
        /// external credential columns as stored.
        /// </summary>
        public List<VUEMNetDrive> GetCachedVuemNetDrivesList(Int64 siteId)
        {
            List<VUEMNetDrive> vuemNetDrives = new List<VUEMNetDrive>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM NetDrive WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Only TargetPath is post-processed here: TrimEnd removes every trailing
                        // backslash, so \\srv\share\ becomes \\srv\share and \\srv\share\\ also
                        // becomes \\srv\share. ExtLogin and ExtPassword are passed through
                        // unchanged as text, and UseExtCredentials is an Int32 flag.
                        VUEMNetDrive vuemNetDrive = new VUEMNetDrive
                        {
                            IdNetDrive = (Int64)dr["IdNetDrive"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            DisplayName = dr["DisplayName"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString().TrimEnd('\\'),
                            UseExtCredentials = (Int32)dr["UseExtCredentials"],
                            ExtLogin = dr["ExtLogin"].ToString(),
                            ExtPassword = dr["ExtPassword"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemNetDrives.Add(vuemNetDrive);

                    }
                }
                #endregion
            }

            // The user-assigned network drive reader further down does not trim TargetPath, so the
            // two lists can differ for the same stored path.
            return vuemNetDrives;
        }

        #endregion


        #region ports

        /// <summary>
        /// Returns every cached port mapping of one site, each linking a PortName to a TargetPath.
        /// The local list keeps the name vuemPrinters but holds VUEMPort objects.
        /// </summary>
        public List<VUEMPort> GetCachedVuemPortsList(Int64 siteId)
        {
            List<VUEMPort> vuemPrinters = new List<VUEMPort>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM Port WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Ports carry no credential or default flag columns; only the name, target
                        // and common state fields are read.
                        VUEMPort vuemPort = new VUEMPort
                        {
                            IdPort = (Int64)dr["IdPort"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            PortName = dr["PortName"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemPrinters.Add(vuemPort);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemPrinters;
        }

        #endregion


        #region printers

        /// <summary>
        /// Returns every cached printer mapping of one site, including its display name and
        /// optional external credentials.
        /// </summary>
        public List<VUEMPrinter> GetCachedVuemPrintersList(Int64 siteId)
        {
            List<VUEMPrinter> vuemPrinters = new List<VUEMPrinter>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM Printer WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Unlike the network drive reader, TargetPath is not trimmed here.
                        // UseExtCredentials is an Int32 flag, and ExtLogin and ExtPassword are
                        // copied as stored text.
                        VUEMPrinter vuemPrinter = new VUEMPrinter
                        {
                            IdPrinter = (Int64)dr["IdPrinter"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            DisplayName = dr["DisplayName"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            UseExtCredentials = (Int32)dr["UseExtCredentials"],
                            ExtLogin = dr["ExtLogin"].ToString(),
                            ExtPassword = dr["ExtPassword"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemPrinters.Add(vuemPrinter);

                    }
                }
                #endregion
            }

            // The site-level printer model has no isDefault field; only the user-assigned printer
            // reader reads that column.
            return vuemPrinters;
        }

        #endregion


        #region registry values

        /// <summary>
        /// Returns every cached registry value operation of one site. Each row is described by a
        /// root, a key path, a value name, a type and a value.
        /// </summary>
        public List<VUEMRegValue> GetCachedVuemRegValuesList(Int64 siteId)
        {
            List<VUEMRegValue> vuemRegValues = new List<VUEMRegValue>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM RegValue WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // TargetType and TargetValue are both kept as text whatever registry type
                        // they describe, so converting the data to the matching registry type is
                        // left to the consumer of the list.
                        VUEMRegValue vuemRegValue = new VUEMRegValue
                        {
                            IdRegValue = (Int64)dr["IdRegValue"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetRoot = dr["TargetRoot"].ToString(),
                            TargetName = dr["TargetName"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetType = dr["TargetType"].ToString(),
                            TargetValue = dr["TargetValue"].ToString(),
                            RunOnce = (Int32)dr["RunOnce"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemRegValues.Add(vuemRegValue);

                    }
                }
                #endregion
            }

            // Rows come back unordered, with no de-duplication of repeated keys.
            return vuemRegValues;
        }

        #endregion


        #region user DSNs

        /// <summary>
        /// Returns every cached ODBC user DSN definition of one site, with driver, server and
        /// database names and optional external credentials.
        /// </summary>
        public List<VUEMUserDSN> GetCachedVuemUserDsNsList(Int64 siteId)
        {
            List<VUEMUserDSN> vuemUserDsNs = new List<VUEMUserDSN>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserDSN WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The four Target* columns are all text. The connection details are not
                        // validated here, so a NULL server or database name becomes an empty
                        // string in the model.
                        VUEMUserDSN vuemUserDsn = new VUEMUserDSN
                        {
                            IdUserDSN = (Int64)dr["IdUserDSN"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetName = dr["TargetName"].ToString(),
                            TargetDriverName = dr["TargetDriverName"].ToString(),
                            TargetServerName = dr["TargetServerName"].ToString(),
                            TargetDatabaseName = dr["TargetDatabaseName"].ToString(),
                            UseExtCredentials = (Int32)dr["UseExtCredentials"],
                            ExtLogin = dr["ExtLogin"].ToString(),
                            ExtPassword = dr["ExtPassword"].ToString(),
                            RunOnce = (Int32)dr["RunOnce"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemUserDsNs.Add(vuemUserDsn);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemUserDsNs;
        }

        #endregion


        #region virtual drives

        /// <summary>
        /// Returns every cached virtual drive definition of one site.
        /// </summary>
        public List<VUEMVirtualDrive> GetCachedVuemVirtualDrivesList(Int64 siteId)
        {
            List<VUEMVirtualDrive> vuemVirtualDrives = new List<VUEMVirtualDrive>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM VirtualDrive WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // TargetPath has all trailing backslashes removed, so D:\data\ becomes
                        // D:\data. The site-level model carries no DriveLetter; only the
                        // user-assigned reader reads that column.
                        VUEMVirtualDrive vuemVirtualDrive = new VUEMVirtualDrive
                        {
                            IdVirtualDrive = (Int64)dr["IdVirtualDrive"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString().TrimEnd('\\'),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemVirtualDrives.Add(vuemVirtualDrive);

                    }
                }
                #endregion
            }

            // The user-assigned virtual drive reader does not trim TargetPath, so this list is the
            // only one with normalised paths.
            return vuemVirtualDrives;
        }

        #endregion


        #region agent settings

        /// <summary>
        /// Returns the cached agent configuration entries of one site as name and value pairs, each
        /// with a state flag.
        /// </summary>
        public List<VUEMAgentConfigurationSetting> GetCachedVuemAgentConfigurationSettings(Int64 siteId)
        {
            List<VUEMAgentConfigurationSetting> vuemAgentSettings = new List<VUEMAgentConfigurationSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM AgentConfigurationSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Value is always read as text, whatever type the setting represents.
                        // Interpreting it, for example as a number or a boolean, is left to the
                        // caller.
                        VUEMAgentConfigurationSetting vuemAgentSetting = new VUEMAgentConfigurationSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemAgentSettings.Add(vuemAgentSetting);
                    }
                }
                #endregion
            }
            // Duplicate setting names are not merged; each row becomes its own list entry.
            return vuemAgentSettings;
        }

        #endregion


        #region configuration settings

        /// <summary>
        /// Returns the cached general configuration entries of one site. Its row shape is the same
        /// as the agent configuration settings, but it reads a different table.
        /// </summary>
        public List<VUEMConfigurationSetting> GetCachedVuemConfigurationSettings(Int64 siteId)
        {
            List<VUEMConfigurationSetting> vuemConfigSettings = new List<VUEMConfigurationSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM ConfigurationSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Value is kept as text, and a NULL value becomes an empty string, so a
                        // missing setting value and an empty one look the same to the caller.
                        VUEMConfigurationSetting vuemConfigSetting = new VUEMConfigurationSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemConfigSettings.Add(vuemConfigSetting);
                    }
                }
                #endregion
            }
            // The list may be empty but is never null.
            return vuemConfigSettings;
        }

        #endregion


        #region environment settings

        /// <summary>
        /// Returns the cached environmental settings of one site. Unlike the agent and general
        /// configuration readers, it also reads an integer Type column.
        /// </summary>
        public List<VUEMEnvironmentalSetting> GetCachedVuemEnvironmentalSettings(Int64 siteId)
        {
            List<VUEMEnvironmentalSetting> vuemEnvSettings = new List<VUEMEnvironmentalSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM EnvironmentalSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Type is unboxed as Int32 and Value stays text. The two together tell the
                        // consumer how to interpret the value, but this method does no such
                        // interpretation.
                        VUEMEnvironmentalSetting vuemEnvSetting = new VUEMEnvironmentalSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Type = (Int32)dr["Type"],
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemEnvSettings.Add(vuemEnvSetting);
                    }
                }
                #endregion
            }
            // Rows are returned in engine order.
            return vuemEnvSettings;
        }

        #endregion


        #region system monitoring

        /// <summary>
        /// Returns the cached system monitoring entries of one site as name and value pairs with a
        /// state.
        /// </summary>
        public List<VUEMSystemMonitoringSetting> GetCachedVuemSystemMonitoringSettings(Int64 siteId)
        {
            List<VUEMSystemMonitoringSetting> vuemSMSettings = new List<VUEMSystemMonitoringSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM SystemMonitoringSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // This reader has the same row shape as the configuration settings. Only
                        // the source table differs, so a column mismatch would surface here as an
                        // indexer or cast exception.
                        VUEMSystemMonitoringSetting vuemSMSetting = new VUEMSystemMonitoringSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemSMSettings.Add(vuemSMSetting);
                    }
                }
                #endregion
            }
            // The list may be empty but is never null.
            return vuemSMSettings;
        }

        #endregion


        #region filter conditions

        /// <summary>
        /// Returns every cached filter condition of one site. Each condition has a type, a test
        /// value and an expected result.
        /// </summary>
        public List<VUEMFilterCondition> GetCachedVuemFiltersConditionsList(Int64 siteId)
        {
            List<VUEMFilterCondition> vuemFilterConditions = new List<VUEMFilterCondition>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM FilterCondition WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // TestValue and TestResult are plain text and Type is an Int32. Evaluating
                        // the condition is not done here; the rows are only copied into models.
                        VUEMFilterCondition vuemFilterCondition = new VUEMFilterCondition
                        {
                            IdFilterCondition = (Int64)dr["IdFilterCondition"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            Type = (Int32)dr["Type"],
                            TestValue = dr["TestValue"].ToString(),
                            TestResult = dr["TestResult"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemFilterConditions.Add(vuemFilterCondition);
                    }
                }
                #endregion
            }
            // The list is unordered, and conditions are not linked to rules by this method.
            return vuemFilterConditions;
        }

        #endregion


        #region filter rules

        /// <summary>
        /// Returns every cached filter rule of one site. The user-assigned readers further down
        /// return IdFilterRule values that point at rows of this table.
        /// </summary>
        public List<VUEMFilterRule> GetCachedVuemFiltersRulesList(Int64 siteId)
        {
            List<VUEMFilterRule> vuemFilterRules = new List<VUEMFilterRule>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM FilterRule WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Conditions is copied as the raw stored text. Splitting it into condition
                        // references, for example ids of rows from
                        // GetCachedVuemFiltersConditionsList, is up to the caller.
                        VUEMFilterRule vuemFilterRule = new VUEMFilterRule
                        {
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            Conditions = dr["Conditions"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemFilterRules.Add(vuemFilterRule);
                    }
                }
                #endregion
            }
            // The list may be empty but is never null.
            return vuemFilterRules;
        }

        #endregion


        #region agent UI - items

        /// <summary>
        /// Returns every cached item of one site, each with a Type and a Priority. Priority is read
        /// as a 64-bit value.
        /// </summary>
        public List<VUEMItem> GetCachedVuemItemsList(Int64 siteId)
        {
            List<VUEMItem> vuemItems = new List<VUEMItem>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM Item WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });



                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Priority is unboxed as Int64 here, while GroupPolicyAssignment.Priority
                        // further down is read as Int32. Each cast must match its own column's
                        // stored type.
                        VUEMItem vuemItem = new VUEMItem
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            Type = (Int32)dr["Type"],
                            Priority = (Int64)dr["Priority"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemItems.Add(vuemItem);
                    }
                }
                #endregion
            }
            // The query does not sort by Priority, so callers that rank items must sort the list
            // themselves.
            return vuemItems;
        }

        #endregion

        #region AD Objects

        /// <summary>
        /// Returns cached directory objects of one numeric Type. The query has no site filter, so
        /// matching rows from every site are returned together.
        /// </summary>
        public List<VUEMADObject> GetCachedVuemADObjectsList(int type)
        {
            List<VUEMADObject> vuemADObjects = new List<VUEMADObject>();

            // The table name is bracketed because it contains a period. Without the brackets,
            // AD.Object would be parsed as a qualified name instead of a single table name.
            using (var Cmd = new SqlCeCommand("SELECT * FROM [AD.Object] WHERE Type = @Type;", DbConn))
            {
                #region SP Command

                // Zero disables the command time limit, as in every other reader here.
                Cmd.CommandTimeout = 0;

                //type
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@Type", Value = GetDataValue(type), SqlDbType = SqlDbType.Int, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // ADObjectId is cast with (string), so a NULL in that column throws
                        // InvalidCastException. The other text columns use ToString and turn NULL
                        // into an empty string.
                        VUEMADObject vuemADObject = new VUEMADObject
                        {
                            IdADObject = (Int64)dr["IdADObject"],
                            IdSite = (Int64)dr["IdSite"],
                            ADObjectId = (string)dr["ADObjectId"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            Type = (Int32)dr["Type"],
                            Priority = (Int64)dr["Priority"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemADObjects.Add(vuemADObject);
                    }
                }
                #endregion
            }
            // The list may be empty but is never null.
            return vuemADObjects;
        }

        /// <summary>
        /// Looks up one cached directory object by its ADObjectId text. No site or type filter is
        /// applied, and if several rows share the id, only the first row the reader returns is
        /// used.
        /// </summary>
        public VUEMADObject GetCachedVuemADObject(string id)
        {
            // The id is bound as an NVarChar parameter. The comparison is done by the engine under
            // the column's collation.
            using (var Cmd = new SqlCeCommand("SELECT * FROM [AD.Object] WHERE ADObjectId = @ADObjectId;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //id
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@ADObjectId", Value = GetDataValue(id), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    // A single Read is enough, because only one object is wanted; any further
                    // matching rows are left unread when the reader is disposed.
                    if (dr.Read())
                    {
                        return new VUEMADObject
                        {
                            IdADObject = (Int64)dr["IdADObject"],
                            IdSite = (Int64)dr["IdSite"],
                            ADObjectId = (string)dr["ADObjectId"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            Type = (Int32)dr["Type"],
                            Priority = (Int64)dr["Priority"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };
                    }
                    else
                    {
                        // When no row matches, the method returns the default value of
                        // VUEMADObject instead of throwing, so callers must test the result before
                        // using it.
                        return default(VUEMADObject);
                    }
                }
                #endregion
            }
        }

        #endregion AD Objects

        #region Kiosk Settings


        /// <summary>
        /// Returns the cached kiosk settings of one site, each with an integer Type and a text
        /// Value.
        /// </summary>
        public List<VUEMKioskSettings> GetCachedVuemKioskSettings(Int64 siteId)
        {
            List<VUEMKioskSettings> vuemKioskSettingsList = new List<VUEMKioskSettings>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM KioskSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                SqlCeParameter pSiteId = new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input };
                // Holding the parameter in a local first behaves the same as adding it inline as
                // the other readers do.
                Cmd.Parameters.Add(pSiteId);

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Type is unboxed as Int32 and Value stays text. Together they describe a
                        // setting without being parsed here.
                        VUEMKioskSettings vuemKioskSettings = new VUEMKioskSettings
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Type = (Int32)dr["Type"],
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemKioskSettingsList.Add(vuemKioskSettings);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemKioskSettingsList;
        }

        #endregion Kiosk Settings

        #region Sites

        /// <summary>
        /// Returns every cached site row, with no parameters and no filter. This is the one reader
        /// here that is not scoped to a site id or an object type.
        /// </summary>
        public List<VUEMSite> GetCachedVuemSitesList()
        {
            var vuemSites = new List<VUEMSite>();

            // Site is bracketed so the table name is always read as an identifier.
            using (var Cmd = new SqlCeCommand("SELECT * FROM [Site];", DbConn))
            {

                Cmd.CommandTimeout = 0;

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The Properties column text is turned into a string dictionary by
                        // JsonHelper.ToStringDictionary. A NULL column reaches that helper as an
                        // empty string, because ToString is called first.
                        var vuemSite = new VUEMSite
                        {
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            Properties = JsonHelper.ToStringDictionary(dr["Properties"].ToString()),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemSites.Add(vuemSite);
                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemSites;
        }

        #endregion Sites

        #region SystemUtilities

        /// <summary>
        /// Returns the cached system utilities settings of one site, each with an integer Type and
        /// a text Value.
        /// </summary>
        public List<VUEMSystemUtilitiesSetting> GetCachedVuemSystemUtilitiesSettings(Int64 siteId)
        {
            List<VUEMSystemUtilitiesSetting> vuemSUSettings = new List<VUEMSystemUtilitiesSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM SystemUtilitiesSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The mapping matches the kiosk and environmental settings shape. Only the
                        // source table and the model type differ.
                        VUEMSystemUtilitiesSetting vuemSystemUtilitiesSettings = new VUEMSystemUtilitiesSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Type = (Int32)dr["Type"],
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemSUSettings.Add(vuemSystemUtilitiesSettings);
                    }
                }
                #endregion
            }

            // Rows are returned unordered.
            return vuemSUSettings;
        }

        #endregion SystemUtilities


        #region UpmConfigurationSetting
        /// <summary>
        /// Returns the cached profile management configuration entries of one site as name and
        /// value pairs with a state, without a Type column.
        /// </summary>
        public List<VUEMUPMConfigurationSetting> GetCachedVuemupmConfigurationSettings(Int64 siteId)
        {
            List<VUEMUPMConfigurationSetting> vuemConfigSettings = new List<VUEMUPMConfigurationSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UpmConfigurationSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Value is kept as text and State as Int32; no setting name is interpreted
                        // here.
                        VUEMUPMConfigurationSetting vuemConfigSetting = new VUEMUPMConfigurationSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemConfigSettings.Add(vuemConfigSetting);
                    }
                }
                #endregion
            }
            // The list may be empty but is never null.
            return vuemConfigSettings;
        }
        #endregion UpmConfigurationSetting

        #region PersonaConfigurationSetting
        /// <summary>
        /// Returns the cached Persona configuration entries of one site. Its row shape is the same
        /// as the profile management settings, but it comes from its own table.
        /// </summary>
        public List<VUEMPersonaConfigurationSetting> GetCachedVuemPersonaConfigurationSettings(Int64 siteId)
        {
            List<VUEMPersonaConfigurationSetting> vuemConfigSettings = new List<VUEMPersonaConfigurationSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM PersonaConfigurationSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Only the columns shared by all plain setting tables are read, so any
                        // extra columns in this table are ignored because of SELECT *.
                        VUEMPersonaConfigurationSetting vuemConfigSetting = new VUEMPersonaConfigurationSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemConfigSettings.Add(vuemConfigSetting);
                    }
                }
                #endregion
            }
            // Rows are returned in engine order.
            return vuemConfigSettings;
        }
        #endregion PersonaConfigurationSetting


        #region UsvConfigurationSetting
        /// <summary>
        /// Returns the cached USV configuration entries of one site. Unlike the UPM and Persona
        /// readers, it also reads an integer Type column.
        /// </summary>
        public List<VUEMUSVConfigurationSetting> GetCachedVuemusvConfigurationSettings(Int64 siteId)
        {
            List<VUEMUSVConfigurationSetting> vuemusvConfigSettings = new List<VUEMUSVConfigurationSetting>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UsvConfigurationSetting WHERE IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Type is unboxed as Int32 and Value stays text, matching the kiosk and
                        // system utilities shape.
                        VUEMUSVConfigurationSetting vuemusvConfigSetting = new VUEMUSVConfigurationSetting
                        {
                            IdItem = (Int64)dr["IdItem"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Type = (Int32)dr["Type"],
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemusvConfigSettings.Add(vuemusvConfigSetting);
                    }
                }
                #endregion
            }
            // The list may be empty but is never null.
            return vuemusvConfigSettings;
        }
        #endregion UsvConfigurationSetting

        /// <summary>
        /// Looks up the cached agent record for one device name. It returns an empty
        /// AgentInformation instead of null when no row matches, so callers cannot use a null check
        /// to detect a missing record.
        /// </summary>
        public AgentInformation GetCachedVuemAgentInformation(string deviceName)
        {
            using (var Cmd = new SqlCeCommand("SELECT * FROM [Agent] WHERE DeviceName = @DeviceName;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //deviceName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@DeviceName", Value = GetDataValue(deviceName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    // This placeholder is what the caller receives when the reader has no rows,
                    // with every property at its default value.
                    var agentInformation = new AgentInformation();
                    // The loop replaces the object on every row, so if several rows share the
                    // device name, the last row read is the one returned.
                    while (dr.Read())
                    {
                        // LastInstanceGuid and LastConnection use as with nullable types, so a
                        // NULL column becomes null rather than throwing. The numeric ids still use
                        // direct casts and throw on NULL.
                        agentInformation = new AgentInformation
                        {
                            IdAgent = (Int64)dr["IdAgent"],
                            IdSite = (Int64)dr["IdSite"],
                            DeviceName = dr["DeviceName"].ToString(),
                            DeviceModel = dr["DeviceModel"].ToString(),
                            HardwareId = dr["HardwareId"].ToString(),
                            OperatingSystem = dr["OperatingSystem"].ToString(),
                            LastIpAddress = dr["LastIpAddress"].ToString(),
                            LastInstanceGuid = dr["LastInstanceGUID"] as Guid?,
                            LastConnection = dr["LastConnection"] as DateTime?,
                            AgentVersion = dr["AgentVersion"].ToString(),
                            ExtraInfos01 = dr["ExtraInfos01"].ToString(),
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };
                    }
                    // Returning inside both using blocks still disposes the reader and then the
                    // command.
                    return agentInformation;
                }
                #endregion
            }
        }

        #region  user assigned applications

        /// <summary>
        /// Returns the cached applications assigned to one user group name in one site. Beyond the
        /// site-level application fields, it also reads the shortcut placement flags and an
        /// IdFilterRule that points at a cached filter rule.
        /// </summary>
        public List<VUEMUserAssignedApplication> GetCachedVuemUserAssignedAppsList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedApplication> vuemApps = new List<VUEMUserAssignedApplication>();

            // Both the group name and the site id are bound as parameters, and a row must match
            // both to be returned.
            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedApplication WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The six is* placement flags are Int32 values, not booleans. IdFilterRule
                        // is an Int64 id into the filter rule table, and resolving it is left to
                        // the caller.
                        VUEMUserAssignedApplication vuemApp = new VUEMUserAssignedApplication
                        {
                            IdApplication = (Int64)dr["IdApplication"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            AppType = (Int32)dr["AppType"],
                            ActionType = (Int32)dr["ActionType"],
                            DisplayName = dr["DisplayName"].ToString(),
                            StartMenuTarget = dr["StartMenuTarget"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            Parameters = dr["Parameters"].ToString(),
                            WorkingDirectory = dr["WorkingDirectory"].ToString(),
                            WindowStyle = dr["WindowStyle"].ToString(),
                            IconLocation = dr["IconLocation"].ToString(),
                            IconIndex = (Int64)dr["IconIndex"],
                            Hotkey = dr["Hotkey"].ToString(),
                            IconStream = dr["IconStream"].ToString(),
                            isAutoStart = (Int32)dr["isAutoStart"],
                            isDesktop = (Int32)dr["isDesktop"],
                            isQuickLaunch = (Int32)dr["isQuickLaunch"],
                            isStartMenu = (Int32)dr["isStartMenu"],
                            isPinToTaskBar = (Int32)dr["isPinToTaskBar"],
                            isPinToStartMenu = (Int32)dr["isPinToStartMenu"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemApps.Add(vuemApp);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null, and it is unordered.
            return vuemApps;

        }
        #endregion

        #region  user assigned environmental variables

        /// <summary>
        /// Returns the cached environment variables assigned to one user group in one site, each
        /// with its own IdFilterRule.
        /// </summary>
        public List<VUEMUserAssignedEnvVariable> GetCachedVuemUserAssignedEnvVariablesList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedEnvVariable> vuemEnvVariables = new List<VUEMUserAssignedEnvVariable>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedEnvVariable WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The fields are the same as the site-level environment variable reader,
                        // plus IdFilterRule, which is unboxed as Int64 and throws on NULL.
                        VUEMUserAssignedEnvVariable vuemEnvVariable = new VUEMUserAssignedEnvVariable
                        {
                            IdEnvVariable = (Int64)dr["IdEnvVariable"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            VariableName = dr["VariableName"].ToString(),
                            VariableValue = dr["VariableValue"].ToString(),
                            VariableType = dr["VariableType"].ToString(),
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemEnvVariables.Add(vuemEnvVariable);

                    }
                }
                #endregion
            }

            // Rows are returned in engine order.
            return vuemEnvVariables;

        }
        #endregion

        #region  user assigned external tasks

        /// <summary>
        /// Returns the cached external tasks assigned to one user group in one site. As with the
        /// site-level task reader, ExecOrder is read but not used for sorting.
        /// </summary>
        public List<VUEMUserAssignedExtTask> GetCachedVuemUserAssignedExtTasksList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedExtTask> vuemExtTasks = new List<VUEMUserAssignedExtTask>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedExtTask WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The integer flags and TimeOut are Int32 and IdFilterRule is Int64; each
                        // cast must match the stored type.
                        VUEMUserAssignedExtTask vuemExtTask = new VUEMUserAssignedExtTask
                        {
                            IdExtTask = (Int64)dr["IdExtTask"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetArgs = dr["TargetArgs"].ToString(),
                            RunHidden = (Int32)dr["RunHidden"],
                            WaitforFinish = (Int32)dr["WaitforFinish"],
                            TimeOut = (Int32)dr["TimeOut"],
                            ExecOrder = (Int32)dr["ExecOrder"],
                            RunOnce = (Int32)dr["RunOnce"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemExtTasks.Add(vuemExtTask);

                    }
                }
                #endregion
            }

            // The list is unordered, so callers sort by ExecOrder if the order of execution
            // matters.
            return vuemExtTasks;
        }

        #endregion

        #region  user assigned file asoc's

        /// <summary>
        /// Returns the cached file associations assigned to one user group in one site, each with
        /// its own IdFilterRule.
        /// </summary>
        public List<VUEMUserAssignedFileAssoc> GetCachedVuemUserAssignedFileAssocsList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedFileAssoc> vuemFileAssocs = new List<VUEMUserAssignedFileAssoc>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedFileAssoc WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The mapping matches the site-level association reader plus IdFilterRule.
                        // The isDefault, TargetOverWrite and RunOnce flags stay Int32.
                        VUEMUserAssignedFileAssoc vuemFileAssoc = new VUEMUserAssignedFileAssoc
                        {
                            IdFileAssoc = (Int64)dr["IdFileAssoc"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            FileExt = dr["FileExt"].ToString(),
                            ProgId = dr["ProgId"].ToString(),
                            Action = dr["Action"].ToString(),
                            isDefault = (Int32)dr["isDefault"],
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetCommand = dr["TargetCommand"].ToString(),
                            TargetOverWrite = (Int32)dr["TargetOverWrite"],
                            RunOnce = (Int32)dr["RunOnce"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemFileAssocs.Add(vuemFileAssoc);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemFileAssocs;

        }

        #endregion

        #region  user assigned file system operations

        /// <summary>
        /// Returns the cached file system operations assigned to one user group in one site.
        /// </summary>
        public List<VUEMUserAssignedFileSystemOp> GetCachedVuemUserAssignedFileSystemOpsList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedFileSystemOp> vuemFileSystemOps = new List<VUEMUserAssignedFileSystemOp>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedFileSystemOp WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Source and target paths are copied untouched, and IdFilterRule is read
                        // as Int64.
                        VUEMUserAssignedFileSystemOp vuemFileSystemOp = new VUEMUserAssignedFileSystemOp
                        {
                            IdFileSystemOp = (Int64)dr["IdFileSystemOp"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            SourcePath = dr["SourcePath"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetOverwrite = (Int32)dr["TargetOverwrite"],
                            RunOnce = (Int32)dr["RunOnce"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemFileSystemOps.Add(vuemFileSystemOp);

                    }
                }
                #endregion
            }

            // Rows are returned in engine order.
            return vuemFileSystemOps;
        }
        #endregion

        #region  user assigned ini files operations

        /// <summary>
        /// Returns the cached INI file operations assigned to one user group in one site.
        /// </summary>
        public List<VUEMUserAssignedIniFileOp> GetCachedVuemUserAssignedIniFilesOpsList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedIniFileOp> vuemIniFileOps = new List<VUEMUserAssignedIniFileOp>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedIniFileOp WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Section, value name and value are all text, so NULL becomes an empty
                        // string; IdFilterRule is unboxed as Int64.
                        VUEMUserAssignedIniFileOp vuemIniFileOp = new VUEMUserAssignedIniFileOp
                        {
                            IdIniFileOp = (Int64)dr["IdIniFileOp"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetSectionName = dr["TargetSectionName"].ToString(),
                            TargetValueName = dr["TargetValueName"].ToString(),
                            TargetValue = dr["TargetValue"].ToString(),
                            RunOnce = (Int32)dr["RunOnce"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemIniFileOps.Add(vuemIniFileOp);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemIniFileOps;
        }
        #endregion

        #region  user assigned network drives

        /// <summary>
        /// Returns the cached network drives assigned to one user group in one site. Unlike the
        /// site-level reader, each row carries a DriveLetter.
        /// </summary>
        public List<VUEMUserAssignedNetDrive> GetCachedVuemUserAssignedNetDrivesList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedNetDrive> vuemNetDrives = new List<VUEMUserAssignedNetDrive>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedNetDrive WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // TargetPath is not trimmed here, so a stored trailing backslash is kept,
                        // unlike in GetCachedVuemNetDrivesList. DriveLetter is copied as text,
                        // with no check of its form.
                        VUEMUserAssignedNetDrive vuemNetDrive = new VUEMUserAssignedNetDrive
                        {
                            IdNetDrive = (Int64)dr["IdNetDrive"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            DisplayName = dr["DisplayName"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            UseExtCredentials = (Int32)dr["UseExtCredentials"],
                            ExtLogin = dr["ExtLogin"].ToString(),
                            ExtPassword = dr["ExtPassword"].ToString(),
                            DriveLetter = dr["DriveLetter"].ToString(),
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemNetDrives.Add(vuemNetDrive);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemNetDrives;
        }

        #endregion

        #region  user assigned ports

        /// <summary>
        /// Returns the cached ports assigned to one user group in one site, each with a PortName, a
        /// TargetPath and an IdFilterRule.
        /// </summary>
        public List<VUEMUserAssignedPort> GetCachedVuemUserAssignedPortsList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedPort> vuemPorts = new List<VUEMUserAssignedPort>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedPort WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The mapping matches the site-level port reader plus IdFilterRule, read
                        // as Int64.
                        VUEMUserAssignedPort vuemPort = new VUEMUserAssignedPort
                        {
                            IdPort = (Int64)dr["IdPort"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            PortName = dr["PortName"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemPorts.Add(vuemPort);

                    }
                }
                #endregion
            }

            // Rows are returned in engine order.
            return vuemPorts;

        }
        #endregion

        #region  user assigned printers

        /// <summary>
        /// Returns the cached printers assigned to one user group in one site. Unlike the
        /// site-level printer reader, it includes an isDefault flag.
        /// </summary>
        public List<VUEMUserAssignedPrinter> GetCachedVuemUserAssignedPrintersList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedPrinter> vuemPrinters = new List<VUEMUserAssignedPrinter>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedPrinter WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // isDefault is an Int32 flag. More than one row may carry it, and this
                        // method does not choose between them. TargetPath is copied without
                        // trimming.
                        VUEMUserAssignedPrinter vuemPrinter = new VUEMUserAssignedPrinter
                        {
                            IdPrinter = (Int64)dr["IdPrinter"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            DisplayName = dr["DisplayName"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            UseExtCredentials = (Int32)dr["UseExtCredentials"],
                            ExtLogin = dr["ExtLogin"].ToString(),
                            ExtPassword = dr["ExtPassword"].ToString(),
                            isDefault = (Int32)dr["isDefault"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemPrinters.Add(vuemPrinter);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemPrinters;

        }
        #endregion

        #region  user assigned reg values

        /// <summary>
        /// Returns the cached registry value operations assigned to one user group in one site.
        /// </summary>
        public List<VUEMUserAssignedRegValue> GetCachedVuemUserAssignedRegValuesList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedRegValue> vuemRegValues = new List<VUEMUserAssignedRegValue>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedRegValue WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // Type and value stay text, as in the site-level reader, and IdFilterRule
                        // is unboxed as Int64.
                        VUEMUserAssignedRegValue vuemRegValue = new VUEMUserAssignedRegValue
                        {
                            IdRegValue = (Int64)dr["IdRegValue"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetRoot = dr["TargetRoot"].ToString(),
                            TargetName = dr["TargetName"].ToString(),
                            TargetPath = dr["TargetPath"].ToString(),
                            TargetType = dr["TargetType"].ToString(),
                            TargetValue = dr["TargetValue"].ToString(),
                            RunOnce = (Int32)dr["RunOnce"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemRegValues.Add(vuemRegValue);

                    }
                }
                #endregion
            }

            // Rows are returned in engine order.
            return vuemRegValues;

        }
        #endregion

        #region  user assigned user DSNs

        /// <summary>
        /// Returns the cached user DSNs assigned to one user group in one site, with optional
        /// external credentials and an IdFilterRule.
        /// </summary>
        public List<VUEMUserAssignedUserDSN> GetCachedVuemUserAssignedUserDsNsList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedUserDSN> vuemUserDsNs = new List<VUEMUserAssignedUserDSN>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedUserDSN WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // The driver, server and database names are text, and the credential
                        // columns are copied as stored.
                        VUEMUserAssignedUserDSN vuemUserDsn = new VUEMUserAssignedUserDSN
                        {
                            IdUserDSN = (Int64)dr["IdUserDSN"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetName = dr["TargetName"].ToString(),
                            TargetDriverName = dr["TargetDriverName"].ToString(),
                            TargetServerName = dr["TargetServerName"].ToString(),
                            TargetDatabaseName = dr["TargetDatabaseName"].ToString(),
                            UseExtCredentials = (Int32)dr["UseExtCredentials"],
                            ExtLogin = dr["ExtLogin"].ToString(),
                            ExtPassword = dr["ExtPassword"].ToString(),
                            RunOnce = (Int32)dr["RunOnce"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemUserDsNs.Add(vuemUserDsn);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemUserDsNs;

        }
        #endregion

        #region  user assigned virtual drives

        /// <summary>
        /// Returns the cached virtual drives assigned to one user group in one site, each with a
        /// DriveLetter.
        /// </summary>
        public List<VUEMUserAssignedVirtualDrive> GetCachedVuemUserAssignedVirtualDrivesList(string groupName, Int64 siteId)
        {
            List<VUEMUserAssignedVirtualDrive> vuemVirtualDrives = new List<VUEMUserAssignedVirtualDrive>();

            using (var Cmd = new SqlCeCommand("SELECT * FROM UserAssignedVirtualDrive WHERE UserGroupName = @UserGroupName AND IdSite = @IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //groupName
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@UserGroupName", Value = GetDataValue(groupName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // TargetPath is not trimmed, unlike in GetCachedVuemVirtualDrivesList, so
                        // D:\data\ stays D:\data\ here.
                        VUEMUserAssignedVirtualDrive vuemVirtualDrive = new VUEMUserAssignedVirtualDrive
                        {
                            IdVirtualDrive = (Int64)dr["IdVirtualDrive"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            State = (Int32)dr["State"],
                            ActionType = (Int32)dr["ActionType"],
                            TargetPath = dr["TargetPath"].ToString(),
                            DriveLetter = dr["DriveLetter"].ToString(),
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        vuemVirtualDrives.Add(vuemVirtualDrive);

                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return vuemVirtualDrives;

        }

        #endregion

        #region AppLocker

       

        /// <summary>
        /// Returns the cached AppLocker settings of one site as setting and value text pairs. The
        /// result is exposed as IList but built as a List.
        /// </summary>
        public IList<WemAppLockerSetting> GetAppLockerSettings(Int64 siteId)
        {
            List<WemAppLockerSetting> settings = new List<WemAppLockerSetting>();
            // The table name is joined from constant literals, so the command text is fixed and
            // only siteId varies, through the parameter.
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM " + "AppLockerSetting" + " WHERE IdSite=@siteId", DbConn))
            {
                sqlCommand.CommandTimeout = 0;
                // siteId is bound directly as the parameter value rather than through GetDataValue
                // as in the other readers.
                sqlCommand.Parameters.Add(new SqlCeParameter("@siteId", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = siteId });

                using (SqlCeDataReader result = sqlCommand.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // Setting and Value are both text, and there is no State column, unlike
                        // most other setting readers.
                        var setting = new WemAppLockerSetting
                        {
                            IdSetting = (Int64)result["IdSetting"],
                            IdSite = (Int64)result["IdSite"],
                            Setting = result["Setting"].ToString(),
                            Value = result["Value"].ToString(),
                            RevisionId = (Int64)result["RevisionId"],
                            Reserved01 = result["Reserved01"].ToString()
                        };

                        settings.Add(setting);
                    }
                }
            }
            // The list may be empty but is never null.
            return settings;
        }

        /// <summary>
        /// Returns the effective AppLocker rules for one user name in one site. Each rule is fully
        /// built with its conditions and exceptions before it is added, so one call may run many
        /// queries.
        /// </summary>
        public IList<WemAppLockerRule> GetAppLockerRules(string userName, Int64 siteId)
        {
            // This check happens before any query, so a null userName fails fast with the
            // parameter name and never reaches the database.
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            List<WemAppLockerRule> rules = new List<WemAppLockerRule>();
            // Reads from a source named GetAppLockerRules, filtered by both site and user name; an
            // empty string is still a valid user name and simply matches fewer rows.
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM " + "GetAppLockerRules" + " WHERE IdSite=@siteId AND Username = @username", DbConn))
            {
                sqlCommand.CommandTimeout = 0;
                sqlCommand.Parameters.Add(new SqlCeParameter("@siteId", SqlDbType.BigInt) { Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });
                sqlCommand.Parameters.Add(new SqlCeParameter("@username", SqlDbType.NVarChar) { Value = GetDataValue(userName), SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input });

                using (SqlCeDataReader result = sqlCommand.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // Each row is passed to CreateRuleFromType, which runs further condition
                        // queries while this reader is still open. The RuleCollectionId column is
                        // read with GetGuid by ordinal, and the rule type, collection type and
                        // action columns are cast straight to their enums.
                        var rule = CreateRuleFromType(
                            (long)result["IdRuleEffective"],
                            (long)result["IdSite"],
                            result.GetGuid(result.GetOrdinal("RuleCollectionId")),
                            (RuleCollectionType)result["RuleCollectionType"],
                            (RuleType)result["RuleType"],
                            result["Name"].ToString(),
                            result["Description"].ToString(),
                            (RuleActionType)result["Action"],
                            (int)result["State"],
                            (long)result["RevisionId"],
                            result["Reserved01"].ToString()
                            );

                        // Every rule is tagged with the same userName that filtered the query, so
                        // every entry in the list carries that user.
                        rule.AssignUser(userName);

                        rules.Add(rule);

                    }
                }

            }

            // The list may be empty but is never null.
            return rules;
        }

        /// <summary>
        /// Builds one typed AppLocker rule and fills it from the condition tables keyed by
        /// idRuleEffective. Path and publisher rules receive their own condition kind plus path,
        /// publisher and hash exceptions. Hash rules receive only hash conditions and never load
        /// exceptions. For a path rule this means four condition queries, plus one hash query per
        /// hash exception row.
        /// </summary>
        private WemAppLockerRule CreateRuleFromType(Int64 idRuleEffective, Int64 idRule, Guid ruleCollectionId, RuleCollectionType collectionType, RuleType ruleType, string ruleName, string ruleDescription, RuleActionType actionType, Int32 state, Int64 revisionId, string reserved01)
        {
            // The branch is chosen only by ruleType; collectionType is passed through to the
            // constructors but does not change which conditions are loaded.
            switch (ruleType)
            {
                case RuleType.Path:

                    // A path rule has its main condition list loaded from the path condition table
                    // with isException false.
                    var wemAppLockerPathRule = new WemAppLockerPathRule(idRuleEffective, idRule, ruleCollectionId, ruleName, ruleDescription, collectionType, actionType, state, revisionId, reserved01);

                    //path conditions
                    foreach (var condition in GetAppLockerPathRuleItemsConditions(idRuleEffective, false))
                    {
                        wemAppLockerPathRule.AddCondition(condition);
                    }

                    //path exceptions
                    foreach (var exception in GetAppLockerPathRuleItemsConditions(idRuleEffective, true))
                    {
                        wemAppLockerPathRule.AddException(exception);
                    }

                    //publisher exceptions
                    foreach (var exception in GetAppLockerPublisherRuleItemsConditions(idRuleEffective, true))
                    {
                        wemAppLockerPathRule.AddException(exception);
                    }

                    //hash exceptions
                    foreach (var exception in GetAppLockerHashRuleItemsConditions(idRuleEffective, true))
                    {
                        wemAppLockerPathRule.AddException(exception);
                    }

                    return wemAppLockerPathRule;

                // A publisher rule loads its publisher conditions and then the same three
                // exception sets as a path rule, in the same order: path, publisher, hash.
                case RuleType.Publisher:

                    var wemAppLockerPublisherRule = new WemAppLockerPublisherRule(idRuleEffective, idRule, ruleCollectionId, ruleName, ruleDescription, collectionType, actionType, state, revisionId, reserved01);

                    //publisher conditions
                    foreach (var condition in GetAppLockerPublisherRuleItemsConditions(idRuleEffective, false))
                    {
                        wemAppLockerPublisherRule.AddCondition(condition);
                    }

                    //path exceptions
                    foreach (var exception in GetAppLockerPathRuleItemsConditions(idRuleEffective, true))
                    {
                        wemAppLockerPublisherRule.AddException(exception);
                    }

                    //publisher exceptions
                    foreach (var exception in GetAppLockerPublisherRuleItemsConditions(idRuleEffective, true))
                    {
                        wemAppLockerPublisherRule.AddException(exception);
                    }

                    //hash exceptions
                    foreach (var exception in GetAppLockerHashRuleItemsConditions(idRuleEffective, true))
                    {
                        wemAppLockerPublisherRule.AddException(exception);
                    }


                    return wemAppLockerPublisherRule;

                // A hash rule loads only its hash conditions; no exception tables are queried for
                // it.
                case RuleType.Hash:

                    var wemAppLockerHashRule = new WemAppLockerHashRule(idRuleEffective, idRule, ruleCollectionId, ruleName, ruleDescription, collectionType, actionType, state, revisionId, reserved01);

                    //hash conditions
                    foreach (var condition in GetAppLockerHashRuleItemsConditions(idRuleEffective, false))
                    {
                        wemAppLockerHashRule.AddCondition(condition);
                    }

                    return wemAppLockerHashRule;

                default:
                    // Any RuleType value other than Path, Publisher or Hash throws an
                    // ArgumentException with no message. This aborts GetAppLockerRules for the
                    // whole user, not just the one row.
                    throw new ArgumentException();
            }

        }

        /// <summary>
        /// Returns the path conditions of one rule, selected by isException: false gives the rule's
        /// conditions and true gives its exceptions.
        /// </summary>
        private IList<Conditions.PathCondition> GetAppLockerPathRuleItemsConditions(Int64 idRule, bool isException)
        {
            var applockerItems = new List<Conditions.PathCondition>();
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM AppLockerPathCondition WHERE IdRuleEffective=@idRule AND isException=@isException", DbConn))
            {
                sqlCommand.CommandTimeout = 0;
                sqlCommand.Parameters.Add(new SqlCeParameter("@idRule", SqlDbType.BigInt) { Value = GetDataValue(idRule), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });
                // The boolean is bound as 1 for true and 0 for false to match the Bit column.
                sqlCommand.Parameters.Add(new SqlCeParameter("@isException", SqlDbType.Bit) { Value = Convert.ToInt32(isException), SqlDbType = SqlDbType.Bit, Direction = ParameterDirection.Input });

                using (SqlCeDataReader result = sqlCommand.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // Path is read with a (string) cast and isException with a (bool) cast, so
                        // a NULL in either column throws. The bool cast also requires the column
                        // to come back as a bit value.
                        var applockerItem = new Conditions.PathCondition((string)result["Path"], (bool)result["isException"])
                        {
                            IdCondition = (long)result["IdCondition"],
                            IdRule = (long)result["IdRuleEffective"],
                            RevisionId = (long)result["RevisionId"],
                            Reserved01 = result["Reserved01"].ToString()
                        }
                        ;
                        applockerItems.Add(applockerItem);
                    }
                }
            }

            // The list may be empty, for example when a rule has no exceptions, but it is never
            // null.
            return applockerItems;
        }

        /// <summary>
        /// Returns the publisher conditions of one rule, selected by isException in the same way as
        /// the path conditions.
        /// </summary>
        private IList<Conditions.PublisherCondition> GetAppLockerPublisherRuleItemsConditions(Int64 idRule, bool isException)
        {
            var applockerItems = new List<Conditions.PublisherCondition>();
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM AppLockerPublisherCondition WHERE IdRuleEffective=@idRule AND isException=@isException", DbConn))
            {
                sqlCommand.CommandTimeout = 0;
                sqlCommand.Parameters.Add(new SqlCeParameter("@idRule", SqlDbType.BigInt) { Value = GetDataValue(idRule), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });
                // True is bound as 1 and false as 0 for the Bit column.
                sqlCommand.Parameters.Add(new SqlCeParameter("@isException", SqlDbType.Bit) { Value = Convert.ToInt32(isException), SqlDbType = SqlDbType.Bit, Direction = ParameterDirection.Input });

                using (SqlCeDataReader result = sqlCommand.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // Publisher, Product and FileName identify the signed file, and LowSection
                        // and HighSection are the stored version bounds, all copied as text. A
                        // NULL in any of them becomes an empty string.
                        var applockerItem = new Conditions.PublisherCondition((bool)result["isException"])
                        {
                            IdCondition = (long)result["IdCondition"],
                            IdRule = (long)result["IdRuleEffective"],
                            FilePath = result["FilePath"].ToString(),
                            LowSection = result["LowSection"].ToString(),
                            HighSection = result["HighSection"].ToString(),
                            FileName = result["FileName"].ToString(),
                            Product = result["Product"].ToString(),
                            Publisher = result["Publisher"].ToString(),
                            RevisionId = (long)result["RevisionId"],
                            Reserved01 = result["Reserved01"].ToString()
                        };
                        applockerItems.Add(applockerItem);
                    }
                }
            }

            // The list may be empty but is never null.
            return applockerItems;
        }

        /// <summary>
        /// Returns the hash conditions of one rule, selected by isException. It is public, unlike
        /// the path and publisher condition readers, so it can also be called from outside this
        /// class.
        /// </summary>
        public IList<Conditions.HashCondition> GetAppLockerHashRuleItemsConditions(long idRule, bool isException)
        {
            var applockerItems = new List<Conditions.HashCondition>();
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM AppLockerFileHashCondition WHERE IdRuleEffective=@idRule AND isException=@isException", DbConn))
            {
                sqlCommand.CommandTimeout = 0;
                sqlCommand.Parameters.Add(new SqlCeParameter("@idRule", SqlDbType.BigInt) { Value = GetDataValue(idRule), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });
                sqlCommand.Parameters.Add(new SqlCeParameter("@isException", SqlDbType.Bit) { Value = Convert.ToInt32(isException), SqlDbType = SqlDbType.Bit, Direction = ParameterDirection.Input });
                // The reader is opened right after the parameters; each row then queries the hash
                // table before the next row is read.
                using (SqlCeDataReader result = sqlCommand.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // Hashes is filled by a nested query on the same connection, keyed by this
                        // row's IdCondition, while this reader is still open. A condition with no
                        // hash rows gets an empty list, not null.
                        var applockerItem = new Conditions.HashCondition((bool)result["isException"])
                        {
                            IdCondition = (long)result["IdCondition"],
                            IdRule = (long)result["IdRuleEffective"],
                            Hashes = GetAppLockerHashRuleItems((long)result["IdCondition"]),
                            RevisionId = (long)result["RevisionId"],
                            Reserved01 = result["Reserved01"].ToString()
                        };
                        applockerItems.Add(applockerItem);
                    }
                }
            }

            // The list may be empty but is never null.
            return applockerItems;
        }

        /// <summary>
        /// Returns the file hashes whose IdCondition equals the id passed in. The hash bytes
        /// are given as stored.
        /// </summary>
        private List<Conditions.FileHash> GetAppLockerHashRuleItems(long idCondition)
        {
            // Starts empty so that a condition with no AppLockerHash rows yields an empty hash
            // list.
            var hashes = new List<Conditions.FileHash>();
            // Hash rows are matched by IdCondition only, with no rule or site filter, so the
            // condition id alone has to identify them.
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM AppLockerHash WHERE IdCondition=@idCondition", DbConn))
            {
                sqlCommand.CommandTimeout = 0;
                sqlCommand.Parameters.Add(new SqlCeParameter("@idCondition", SqlDbType.BigInt) { Value = GetDataValue(idCondition), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input });
                using (SqlCeDataReader result = sqlCommand.ExecuteReader())
                {
                    while (result.Read())
                    {
                        // FileHashType is cast to its enum and Data to byte[]. FileName uses a
                        // (string) cast, so a NULL file name throws, while SourceFileLength must
                        // be stored as a 64-bit value.
                        var fileHash = new Conditions.FileHash((Conditions.FileHashType)result["FileHashType"], (byte[])result["Data"])
                        {
                            SourceFileLength = (long)result["SourceFileLength"],
                            SourceFileName = (string)result["FileName"]
                        };
                        hashes.Add(fileHash);
                    }
                }
                // Returning inside the command's using block still disposes the command after the
                // reader has already closed.
                return hashes;
            }
        }

        #endregion

        #region group policies API

        /// <summary>
        /// Returns the cached global group policy settings of one site as name and value pairs with
        /// a state.
        /// </summary>
        public List<GroupPolicyGlobalSetting> GetCachedGroupPolicyGlobalSettings(Int64 siteId)
        {
            List<GroupPolicyGlobalSetting> gpSettings = new List<GroupPolicyGlobalSetting>();

            // The table name is a constant joined into the text, so only the site id varies,
            // through the parameter.
            using (var Cmd = new SqlCeCommand("SELECT * FROM " + "GroupPolicySetting" + " WHERE IdSite=@IdSite;", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                SqlCeParameter pSiteId = new SqlCeParameter() { ParameterName = "@IdSite", Value = GetDataValue(siteId), SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input };
                Cmd.Parameters.Add(pSiteId);

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {

                    while (dr.Read())
                    {
                        // IdSetting is the key here rather than IdItem, and Value stays text.
                        GroupPolicyGlobalSetting gpSetting = new GroupPolicyGlobalSetting
                        {
                            IdSetting = (Int64)dr["IdSetting"],
                            IdSite = (Int64)dr["IdSite"],
                            Name = dr["Name"].ToString(),
                            Value = dr["Value"].ToString(),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        gpSettings.Add(gpSetting);
                    }
                }
                #endregion
            }

            // The list may be empty but is never null.
            return gpSettings;

        }

        /// <summary>
        /// Returns each group policy assignment of one site whose IdItem is linked in
        /// UserAssignment to the given SID with an EntityType of 1, 2 or 6. Each assignment is
        /// paired with its full policy object. Assignments whose policy object is missing are
        /// dropped.
        /// </summary>
        public IList<AssignedGroupPolicyObject> GetCachedAssignedGroupPolicyObjects(string userSid, Int64 siteId)
        {

            // The concatenated text becomes (IdSite = @siteId)AND ((IdItem) IN (SELECT ...)),
            // which still parses because the parentheses separate the tokens. The subquery keeps
            // any assignment whose item matches at least one qualifying UserAssignment row.
            using (var Cmd = new SqlCeCommand("SELECT * FROM GroupPolicyAssignment WHERE " +
                                          "(IdSite = @siteId)" +
                                          "AND " +
                                          "((IdItem) IN (SELECT IdItem FROM UserAssignment WHERE (SID = @SID AND EntityType IN (1, 2, 6))))" +
                                          ";", DbConn))
            {
                #region SP Command

                Cmd.CommandTimeout = 0;

                //siteId
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@siteId", SqlDbType = SqlDbType.BigInt, Direction = ParameterDirection.Input, Value = GetDataValue(siteId) });

                //sid
                Cmd.Parameters.Add(new SqlCeParameter() { ParameterName = "@SID", SqlDbType = SqlDbType.NVarChar, Direction = ParameterDirection.Input, Value = GetDataValue(userSid) });

                #endregion

                #region process data

                using (var dr = Cmd.ExecuteReader())
                {
                    // The list is created inside the reader block, so an empty reader still
                    // returns an empty list.
                    List<AssignedGroupPolicyObject> objects = new List<AssignedGroupPolicyObject>();

                    while (dr.Read())
                    {
                        // Priority is unboxed as int while the ids are Int64, and IdInternal must
                        // be stored as a uniqueidentifier, or the cast throws.
                        var assignment = new GroupPolicyAssignment
                        {
                            IdAssignment = (Int64)dr["IdAssignment"],
                            IdSite = (Int64)dr["IdSite"],
                            IdObject = (Int64)dr["IdObject"],
                            IdItem = (Int64)dr["IdItem"],
                            IdFilterRule = (Int64)dr["IdFilterRule"],
                            Priority = (int)dr["Priority"],
                            IdInternal = (System.Guid)dr["IdInternal"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        };

                        // Each assignment triggers two more queries, one for the policy object and
                        // one for its registry operations. The same object assigned twice is
                        // loaded twice, as separate instances.
                        var gpObject = GetCachedGPObject(assignment.IdObject);

                        // A null means no GroupPolicyObject row has this IdObject; such an
                        // assignment is skipped without an error.
                        if (gpObject != null)
                        {
                            // The assignment's GUID is only set here, copied from the loaded
                            // policy, so it stays unset on assignments that were skipped.
                            assignment.GUID = gpObject.GUID;
                            objects.Add(new AssignedGroupPolicyObject { Assignment = assignment, Policy = gpObject });
                        }

                    }

                    // The result holds only assignments that found their policy, in the order the
                    // engine returned them.
                    return objects;
                }
                #endregion
            }
        }

        /// <summary>
        /// Loads one cached group policy object by IdObject together with its registry operations,
        /// or returns null when no row matches.
        /// </summary>
        private GroupPolicyObject GetCachedGPObject(long idObject)
        {
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM GroupPolicyObject WHERE IdObject = @idObject", DbConn))
            {
                #region command

                sqlCommand.CommandTimeout = 0;
                // The id is passed through GetDataValue, like the other readers, before binding.
                sqlCommand.Parameters.Add(new SqlCeParameter("@idObject", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = GetDataValue(idObject) });

                #endregion

                using (var dr = sqlCommand.ExecuteReader())
                {
                    // Only the first matching row is used; further rows with the same IdObject are
                    // ignored.
                    if (dr.Read())
                    {
                        // CreatedTime and ModifiedTime are stored as text and parsed with
                        // DateTime.Parse under the current culture's rules. A non-string value
                        // becomes null through as, and DateTime.Parse then throws
                        // ArgumentNullException. The object assigned is whatever CorrectTimezone
                        // returns.
                        var policy = new GroupPolicyObject
                        {
                            IdObject = (Int64)dr["IdObject"],
                            IdSite = (Int64)dr["IdSite"],
                            GUID = (System.Guid)dr["GUID"],
                            Name = dr["Name"].ToString(),
                            Description = dr["Description"].ToString(),
                            CreatedTime = DateTime.Parse(dr["CreatedTime"] as string),
                            ModifiedTime = DateTime.Parse(dr["ModifiedTime"] as string),
                            State = (Int32)dr["State"],
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        }.CorrectTimezone();
                        // The registry operations are loaded while this reader is still open, and
                        // their list replaces whatever RegistryOperations held before.
                        policy.RegistryOperations = GetCachedGPORegistryOperations(idObject);

                        return policy;
                    }
                    // Reached when the reader has no row; GetCachedAssignedGroupPolicyObjects
                    // relies on this null to skip the assignment.
                    return null;
                }
            }

        }


        /// <summary>
        /// Returns all cached registry operations of one group policy object, in engine order, as a
        /// list that is empty but not null when none exist.
        /// </summary>
        private List<RegistryOperation> GetCachedGPORegistryOperations(long idObject)
        {
            // The table name is used exactly as spelled here and must match the cached schema.
            using (SqlCeCommand sqlCommand = new SqlCeCommand("SELECT * FROM GroupPolicyRegistryOpearion WHERE IdObject = @idObject", DbConn))
            {
                #region command

                sqlCommand.CommandTimeout = 0;
                sqlCommand.Parameters.Add(new SqlCeParameter("@idObject", SqlDbType.BigInt) { Direction = ParameterDirection.Input, Value = GetDataValue(idObject) });

                #endregion

                using (var dr = sqlCommand.ExecuteReader())
                {
                    // Created inside the reader block, so an object without operations gets an
                    // empty list.
                    List<RegistryOperation> operations = new List<RegistryOperation>();
                    while (dr.Read())
                    {
                        // Action and Scope are cast directly to their enums, so the stored
                        // integers must be valid members. Value and JData use as string, so NULL
                        // becomes null rather than the empty string that Key and Reserved01 get.
                        // Each operation is added as the result of Pretty.
                        operations.Add(new RegistryOperation
                        {
                            IdOperation = (Int64)dr["IdOperation"],
                            IdObject = (Int64)dr["IdObject"],
                            Action = (RegOperationAction)dr["Action"],
                            Scope = (RegOperationScope)dr["Scope"],
                            Key = dr["Key"].ToString(),
                            Value = dr["Value"] as string,
                            JData = dr["JData"] as string,
                            RevisionId = (Int64)dr["RevisionId"],
                            Reserved01 = dr["Reserved01"].ToString()
                        }.Pretty());
                    }
                    // Returning inside both using blocks disposes the reader first and then the
                    // command.
                    return operations;
                }
            }
        }


        #endregion group policies API

        #endregion

    }

}
