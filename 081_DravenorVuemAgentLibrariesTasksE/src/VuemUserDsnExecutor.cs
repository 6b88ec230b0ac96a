/*
 * Creates, updates and removes a per-user SQL Server ODBC data source described by a
 * VUEMUserAssignedUserDSN action. The HKCU key at DataAccessConstants.REG_PATH_SQL_DSN plus the
 * action's TargetName decides the path: if it opens, the DSN is edited, otherwise it is created.
 * Each path picks integrated or stored SQL credentials from UseExtCredentials. When stored
 * credentials are used, it fetches and decrypts the password, hands the registry work to
 * SQLDSNHelper, and then writes the LastUser value into the DSN key. The revert path deletes the
 * DSN only when the key is present, so reverting an action whose DSN is already gone still
 * succeeds.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;
using System;

using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using Dravenor.Utilities.Microsoft.Windows.Helpers;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// VuemUserDsnExecutor class executes the calling of methods depending on the User Dsn action Type
    /// </summary>
    public class VuemUserDsnExecutor :
        VuemTaskExecutor<VUEMUserAssignedUserDSN>
    {
        /// <summary>
        /// Instantiates a new instance of the VuemUserDsnExecutor class
        /// </summary>
        public VuemUserDsnExecutor(ILogger logger, IAgentSettings agentSettings,
            VUEMUserAssignedUserDSN action, bool previouslyProcessed = false) : base(logger, agentSettings, action, previouslyProcessed)
        {
            // The base constructor has already stored the logger, settings, action and
            // previouslyProcessed flag; this only tags the executor with its entity kind.
            Entity = VuemEntityType.UserDSN;
        }
        /// <summary>
        /// Executes all the necessary method depending on the user dsn action type.
        /// </summary>
        /// <returns></returns>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            // In agent debug mode the action's name, id and action type are logged before
            // dispatch.
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.EXECUTING_USER_DSN_ACTION
                   , CurrentAction.Name, CurrentAction.IdUserDSN, CurrentAction.ActionType));

            try
            {
                // Only a default branch exists, so every ActionType value goes to the
                // create-or-edit path.
                switch (CurrentAction.ActionType)
                {
                    default: return ExecuteCreateEditUserDsn();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the DSN helpers or the registry are logged by message only and
                // are not rethrown.
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return true;
        }
        /// <summary>
        /// Executes the method that creates or edits the DSN as necessary
        /// </summary>
        public bool ExecuteCreateEditUserDsn()
        {
            // An existing key under TargetName is edited in place, and a missing one is created;
            // either way the first failing step makes the result false.
            if (DoUserDsnExists(CurrentAction.TargetName))
            {
                return EditUserDsn();
            }
            return CreateUserDsn();
        }

        /// <summary>
        /// Executes all the necessary methods following the Revert Task.
        /// </summary>
        /// <returns></returns>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            // This summary line is written whether or not debug mode is on, unlike the detailed
            // line that follows it.
            Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.REVERTING_USER_DSN_ACTION_DETAILS
                , CurrentAction.Name, CurrentAction.IdUserDSN));
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.REVERTING_USER_DSN_ACTION
                   , CurrentAction.Name, CurrentAction.IdUserDSN, CurrentAction.ActionType));

            try
            {
                switch (CurrentAction.ActionType)
                {
                    // Every action type reverts the same way, by deleting the DSN named by
                    // TargetName.
                    default: return RemoveExistingUserDsnIfAny();
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Processes the Editing of the DSN key.
        /// </summary>
        /// <returns></returns>
        protected bool EditUserDsn()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.EDITING_USER_DSN_ACTION,
                    CurrentAction.Name, CurrentAction.IdUserDSN));

            var driverName = CurrentAction.TargetDriverName;
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(LogMessages.TARGET_DRIVER_LEVEL_ACTION_DETAILS,
                    CurrentAction.Name, CurrentAction.IdUserDSN));

            // The driver handed to SQLDSNHelper is always this constant, whatever driver the
            // action names.
            string msSqlDriver = DataAccessConstants.MS_SQL_SERVER_DRIVER_MODERN;

            // UseExtCredentials is an integer flag. When MiscUtils.IntToBool reports false, the
            // DSN is written for integrated authentication; otherwise the stored login and
            // decrypted password are used.
            if (!MiscUtils.IntToBool(CurrentAction.UseExtCredentials))
            {
                if (!EditIntegratedSqlUserDsn(msSqlDriver)) return false;

            }
            else
            {
                if (!EditExtCredsSqlUserDsn(msSqlDriver))
                    return false;
            }

            // The key is checked again after the helper call, so LastUser is written only when the
            // DSN key is actually present.
            if (DoUserDsnExists(CurrentAction.TargetName))
                SetSqlLastUser();

            return true;
        }

        /// <summary>
        /// Edits the User DSN
        /// </summary>
        /// <param name="msSqlDriver">the driver of the current dsn</param>
        /// <returns>flag indicating if the user DSN could be edited or not </returns>
        protected bool EditExtCredsSqlUserDsn(string msSqlDriver)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.EDITING_USER_DSN_WITH_EXT_CREDS
                    , CurrentAction.Name, CurrentAction.IdUserDSN));


            // The encrypted password is read through the session agent repository with a query
            // formatted with the DSN id, then passed to GetDecryptedPassword.
            var encryptedSqlPassword = AgentSettings.DataRepository.GetSessionAgentEncryptedData(string.Format(
                                                                                                                   Queries.SELECT_USER_DSN_SQL_CREDS_PASSWORD,
                                                                                                                   CurrentAction.IdUserDSN));
            string decryptedSqlPassword = GetDecryptedPassword(encryptedSqlPassword);
            // A null decryption result stops the edit before SQLDSNHelper is called, so nothing in
            // the existing DSN is changed by this method.
            if (decryptedSqlPassword == null)
            {
                Logger.AddException(MiscUtils.GetCodePath(), LogMessages.DB_EXT_CRED_ERROR_DECRYPTING_PASS);
                return false;
            }

            // Unlike the integrated variant, this call also passes ExtLogin and the decrypted
            // password alongside the connection details.
            if (!SQLDSNHelper.EditUserDSN(CurrentAction.TargetName, CurrentAction.Description, msSqlDriver,
                CurrentAction.TargetServerName, CurrentAction.TargetDatabaseName, CurrentAction.ExtLogin, decryptedSqlPassword))
            {
                Logger.AddException(MiscUtils.GetCodePath(), String.Format(LogMessages.USER_DSN_EDIT_ERROR,
                    CurrentAction.Name, CurrentAction.IdUserDSN));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Edits the User DSN
        /// </summary>
        /// <param name="msSqlDriver">the driver of the current dsn</param>
        /// <returns>flag indicating if the user DSN could be edited or not </returns>
        protected bool EditIntegratedSqlUserDsn(string msSqlDriver)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.EDITING_USER_DSN_WITH_INTEGRATED_CREDS
                    , CurrentAction.Name, CurrentAction.IdUserDSN));

            // Only name, description, driver, server and database are passed; no login or password
            // is supplied.
            if (!SQLDSNHelper.EditUserDSN(CurrentAction.TargetName, CurrentAction.Description, msSqlDriver,
                CurrentAction.TargetServerName, CurrentAction.TargetDatabaseName))
            {
                Logger.AddException(MiscUtils.GetCodePath(), String.Format(LogMessages.USER_DSN_EDIT_ERROR, CurrentAction.Name, CurrentAction.IdUserDSN));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Processes the creation of the DSN key.
        /// </summary>
        /// <returns></returns>
        protected bool CreateUserDsn()
        {
            // Mirrors EditUserDsn step for step but calls the Add variants of SQLDSNHelper, since
            // the caller found no key under TargetName.
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.CREATING_USER_DSN_ACTION,
                    CurrentAction.Name, CurrentAction.IdUserDSN));

            var driverName = CurrentAction.TargetDriverName;
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), string.Format(LogMessages.TARGET_DRIVER_LEVEL_ACTION_DETAILS,
                    CurrentAction.Name, CurrentAction.IdUserDSN));

            string msSqlDriver = DataAccessConstants.MS_SQL_SERVER_DRIVER_MODERN;

            if (!MiscUtils.IntToBool(CurrentAction.UseExtCredentials))
            {
                if (!CreateIntegratedSqlUserDsn(msSqlDriver))
                    return false;
            }
            else
            {
                if (!CreateExtCredsSqlUserDsn(msSqlDriver))
                    return false;
            }

            if (DoUserDsnExists(CurrentAction.TargetName))
                SetSqlLastUser();

            return true;
        }



        /// <summary>
        /// Creates the User DSN
        /// </summary>
        /// <param name="msSqlDriver">the driver of the current dsn</param>
        /// <returns>flag indicating if the user DSN could be created or not </returns>
        protected bool CreateExtCredsSqlUserDsn(string msSqlDriver)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.CREATING_USER_DSN_WITH_EXT_CREDS
                    , CurrentAction.Name, CurrentAction.IdUserDSN));


            var encryptedSqlPassword = AgentSettings.DataRepository.GetSessionAgentEncryptedData(string.Format(
                                                                                                                   Queries.SELECT_USER_DSN_SQL_CREDS_PASSWORD,
                                                                                                                   CurrentAction.IdUserDSN));
            string decryptedSqlPassword = GetDecryptedPassword(encryptedSqlPassword);
            // As on the edit path, a null result from GetDecryptedPassword aborts creation before
            // any DSN is added.
            if (decryptedSqlPassword == null)
            {
                Logger.AddException(MiscUtils.GetCodePath(), LogMessages.DB_EXT_CRED_ERROR_DECRYPTING_PASS);
                return false;
            }

            // A false result from AddUserDSN is logged with the action name and id and ends
            // creation with false, so SetSqlLastUser is not reached.
            if (!SQLDSNHelper.AddUserDSN(CurrentAction.TargetName, CurrentAction.Description, msSqlDriver,
                                         CurrentAction.TargetServerName, CurrentAction.TargetDatabaseName, CurrentAction.ExtLogin, decryptedSqlPassword))
            {
                Logger.AddException(MiscUtils.GetCodePath(), String.Format(LogMessages.USER_DSN_CREATION_ERROR,
                    CurrentAction.Name, CurrentAction.IdUserDSN));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the User DSN
        /// </summary>
        /// <param name="msSqlDriver">the driver of the current dsn</param>
        /// <returns>flag indicating if the user DSN could be created or not </returns>
        protected bool CreateIntegratedSqlUserDsn(string msSqlDriver)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.CREATING_INTEGRATED_USER_DSN,
                    CurrentAction.Name, CurrentAction.IdUserDSN));

            // The DSN is created without any login or password.
            if (!SQLDSNHelper.AddUserDSN(CurrentAction.TargetName, CurrentAction.Description, msSqlDriver, CurrentAction.TargetServerName, CurrentAction.TargetDatabaseName))
            {
                Logger.AddException(MiscUtils.GetCodePath(), String.Format(LogMessages.USER_DSN_CREATION_ERROR,
                    CurrentAction.Name, CurrentAction.IdUserDSN));
                return false;
            }

            return true;
        }


        /// <summary>
        /// Processes the setting of the dsn login last user used.
        /// </summary>
        protected void SetSqlLastUser()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.SETTING_USER_DSN_SQL_LAST_USER,
                    CurrentAction.Name, CurrentAction.IdUserDSN));

            // The DSN key is opened writable and disposed after the write; if it cannot be opened,
            // nothing is written. LastUser receives ExtLogin in both credential modes, because
            // create and edit call this after either variant.
            using (var regKey = Registry.CurrentUser.OpenSubKey(DataAccessConstants.REG_PATH_SQL_DSN + CurrentAction.TargetName, true))
            {
                if (regKey != null) regKey.SetValue("LastUser", CurrentAction.ExtLogin);
            }
        }

        /// <summary>
        /// Checks if the given DSN exists or not
        /// </summary>
        /// <param name="tgName"> the target name of the DSN</param>
        /// <returns>flag indicating if the DSN exists or not</returns>
        protected bool DoUserDsnExists(string tgName)
        {
            // Opens the key read-only and returns whether it opened, disposing it at once. For a
            // TargetName of Sales, the path checked is REG_PATH_SQL_DSN immediately followed by
            // Sales, with no separator added here.
            using (var regKey = Registry.CurrentUser.OpenSubKey(DataAccessConstants.REG_PATH_SQL_DSN + tgName))
            {
                return regKey != null;
            }
        }

        /// <summary>
        /// Remove any previously existing DSN.
        /// </summary>
        /// <returns></returns>
        protected bool RemoveExistingUserDsnIfAny()
        {
            // When the DSN is absent the method only logs in debug mode and still returns true, so
            // a revert of an action whose DSN was never created counts as success.
            if (DoUserDsnExists(CurrentAction.TargetName))
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.REMOVING_USER_DSN_ACTION_PREVIOUSLY_EXISTING,
                        CurrentAction.Name, CurrentAction.IdUserDSN));
                // Removal passes TargetDriverName together with the DSN name; a false result is
                // logged and returned.
                if (!SQLDSNHelper.RemoveUserDSN(CurrentAction.TargetName, CurrentAction.TargetDriverName))
                {
                    Logger.AddException(MiscUtils.GetCodePath(), String.Format(LogMessages.USER_DSN_REMOVALL_ERROR,
                        CurrentAction.Name, CurrentAction.IdUserDSN));
                    return false;
                }
            }
            else
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                    Logger.AddEvent(MiscUtils.GetCodePath(), String.Format(LogMessages.FILE_DOESNT_EXIST_LOG
                        , CurrentAction.Name, CurrentAction.IdUserDSN));
            }
            return true;
        }
    }
}
