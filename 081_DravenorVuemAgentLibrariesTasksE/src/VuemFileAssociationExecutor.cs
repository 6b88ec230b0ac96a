/*
 * Applies a user-assigned file-type or URL association described by the current action, and can
 * revert it. The create path checks the action, may build or extend a ProgId entry through the
 * association helper classes, calls a native export to write the per-user choice, and then lists
 * the ProgId under the extension's OpenWithProgIds key in HKCU. The revert path deletes the
 * UserChoice subkey under FileExts or URLAssociations; a .http or .https action clears .html,
 * .htm, .http and .https together. All helpers read the shared CurrentAction and AgentSettings
 * from the base executor, and both entry points set RefreshRequired and RefreshType before doing
 * any work.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Microsoft.Windows.Helpers;
using Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation;
using static Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation.AssocShared;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data;
using Dravenor.Common.Data.Agent;
using Dravenor.Vuem.Common.Libraries;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Linq;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Executor for VUEMUserAssignedFileAssoc actions. The base class calls
    /// ExecuteAssociatedTaskMethod to apply the action and ProcessAssociatedRevertTaskMethod to
    /// undo it; every other method here is a helper reached from those or from derived code.
    /// </summary>
    public class VuemFileAssociationExecutor : VuemTaskExecutor<VUEMUserAssignedFileAssoc>
    {
        /// <summary>
        /// Native export taking the extension, ProgId and application path as UTF-16 strings and
        /// returning a 32-bit int; callers treat any nonzero value as failure. If the DLL cannot be
        /// loaded, the runtime throws DllNotFoundException at the first call, and the call site in
        /// ExecuteCreateFileAssociation has no try block around it.
        /// </summary>
        [DllImport("Obrotro.Wem.FTA.Hash.dll")]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern int ProcessUserFTAEx([MarshalAs(UnmanagedType.LPWStr)] string fileExt, [MarshalAs(UnmanagedType.LPWStr)] string ProgId, [MarshalAs(UnmanagedType.LPWStr)] string ApplicationPath);

        /// <summary>
        /// Forwards everything to the base executor and tags the entity type; previouslyProcessed
        /// is false unless the caller passes it.
        /// </summary>
        public VuemFileAssociationExecutor(ILogger logger, IAgentSettings agentSettings, VUEMUserAssignedFileAssoc action, bool previouslyProcessed = false) : base(logger,agentSettings, action, previouslyProcessed)
        {
            Entity = VuemEntityType.FileAssociation;
        }

        /// <summary>
        /// Logs the task identity in debug mode and then dispatches on ActionType.
        /// </summary>
        protected override bool ExecuteAssociatedTaskMethod()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"Executing task {CurrentAction.Name} with id {CurrentAction.IdFileAssoc}{@" (Action Type: "}{CurrentAction.ActionType}{@")"}");
            }
            // The switch has only a default branch, so every ActionType value reaches
            // ExecuteCreateFileAssociation.
            switch (CurrentAction.ActionType)
            {
                default:
                    return ExecuteCreateFileAssociation();
            }
        }

        #region Process File Associations thanks to custom library, shell refresh, ...

        /// <summary>
        /// Returns true only when the native UserChoice write succeeds. There are two modes:
        /// ProgId-only, where the action names an existing ProgId and carries no command, and
        /// command mode, where Action, TargetPath and TargetCommand together describe a verb to
        /// register. RefreshRequired and RefreshType are set first, so even the early false returns
        /// below leave a context refresh requested.
        /// </summary>
        public bool ExecuteCreateFileAssociation()
		{
            RefreshRequired = true;
            RefreshType = RefreshType.ContextRefreshRequired;

			// The match is exact apart from case: ".HTTPS" counts as a URL association, but
			// "https" without the dot does not.
			bool bUrlAssoc = string.Equals(CurrentAction.FileExt, ".http", StringComparison.OrdinalIgnoreCase) || string.Equals(CurrentAction.FileExt, ".https", StringComparison.OrdinalIgnoreCase);
			// ProgId-only mode needs a non-empty ProgId and Action, TargetPath and TargetCommand
			// all empty. Any non-empty command field switches to command mode.
			bool isProgIdProcessing = !string.IsNullOrEmpty(CurrentAction.ProgId) && string.IsNullOrEmpty(CurrentAction.Action) && string.IsNullOrEmpty(CurrentAction.TargetPath) && string.IsNullOrEmpty(CurrentAction.TargetCommand);
			// In ProgId-only mode the ProgId must already exist in HKCR or HKCU\Software\Classes.
			// URL actions skip this lookup.
			if (isProgIdProcessing && !bUrlAssoc && !CheckProgIdInReg())
			{
				return false;
			}
			// Command mode needs all three command fields. For example, Action "open" with a
			// TargetPath but an empty TargetCommand returns false here and logs a warning in debug
			// mode.
			if (!isProgIdProcessing)
			{
				if (string.IsNullOrEmpty(CurrentAction.Action) || string.IsNullOrEmpty(CurrentAction.TargetPath) || string.IsNullOrEmpty(CurrentAction.TargetCommand))
				{
					if (AgentSettings.AgentLogs.AgentDebugMode)
					{
						Logger.AddWarning(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : No command to execute for this file association"}");
					}
					return false;
				}
			}
            // For non-URL command mode the ProgId entry is created, replaced or extended with the
            // verb before the native write. This fails when TargetPath is not an existing file.
            // URL actions and ProgId-only mode go straight to the native call.
            if (!bUrlAssoc && !isProgIdProcessing && !ProcessProgramAssociationInfo())
			{
				return false;
			}
			//Write to UserChoice in HKCU
            if (ProcessUserFTAEx(CurrentAction.FileExt, CurrentAction.ProgId, CurrentAction.TargetPath) != 0)
			{
				// A nonzero result ends the method before OpenWithProgIds is touched. The failure
				// is logged only in debug mode, as an event rather than a warning.
				if (AgentSettings.AgentLogs.AgentDebugMode)
				{
					Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ProcessUserFTAEx failed"}");
				}
				return false;
			}
			//Write to OpenWithProgIds in HKCU
			EditOpenWithProgIdsKey(bUrlAssoc);
			// Once the native call has succeeded the result is true whatever
			// EditOpenWithProgIdsKey returns.
			return true;
		}

		#endregion Process File Associations thanks to custom library, shell refresh, ...

        #region Remove File Association
        /// <summary>
        /// Reverts the association. The removal event is always logged, and the ActionType only in
        /// debug mode. Any exception from the removal is logged and turned into false, so callers
        /// never see it.
        /// </summary>
        protected override bool ProcessAssociatedRevertTaskMethod()
        {
            RefreshRequired = true;
            RefreshType = RefreshType.ContextRefreshRequired;

            Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : Removing File Association"}");

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -> ActionType : "}{CurrentAction.ActionType}");
            }

            try
            {
                // Only the default branch exists, so every ActionType resets UserChoice.
                switch (CurrentAction.ActionType)
                {
                    default:
                        return RemoveUserChoiceToResetFTA();

                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return false;
            }

        }

        /// <summary>
        /// For a URL action all four UserChoice keys are cleared. Each call is stored in its own
        /// local before the results are combined, so every key is attempted even when an earlier
        /// one fails. The result is true only if all four parent keys existed.
        /// </summary>
        protected bool RemoveUserChoiceToResetFTA()
        {
            bool bUrlAssoc = string.Equals(CurrentAction.FileExt, @".http", StringComparison.OrdinalIgnoreCase) || string.Equals(CurrentAction.FileExt, @".https", StringComparison.OrdinalIgnoreCase);
            if (bUrlAssoc)
            {
                // .html and .htm are passed with false, so they resolve under Explorer\FileExts,
                // while .http and .https resolve under URLAssociations.
                bool bHtmlRemoved = RemoveUserChoice(@".html", false);
                bool bHtmRemoved = RemoveUserChoice(@".htm", false);
                bool bHttpRemoved = RemoveUserChoice(@".http", bUrlAssoc);
                bool bHttpsRemoved = RemoveUserChoice(@".https", bUrlAssoc);
                return bHtmlRemoved && bHtmRemoved && bHttpRemoved && bHttpsRemoved;
            }
            else
            {
                return RemoveUserChoice(CurrentAction.FileExt, bUrlAssoc);
            }
        }

        /// <summary>
        /// Builds the HKCU path from fileExt and deletes its UserChoice subtree. For example,
        /// ".txt" with bUrlAssoc false targets
        /// Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.txt\UserChoice. Returns
        /// false only when the parent key cannot be opened for writing.
        /// </summary>
        protected bool RemoveUserChoice(string fileExt, bool bUrlAssoc)
        {
            RegistryKey Key = null;
            string strKeyPath;
            if (bUrlAssoc)
            {
                strKeyPath = @"Software\Microsoft\Windows\CurrentVersion\URLAssociations\" + fileExt;
            }
            else
            {
                strKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + fileExt;
            }
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddWarning(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : Removing atom assoc "}{strKeyPath + @"\UserChoice"}");
            }
            // The parent key is opened writable, because DeleteSubKeyTree needs write access; the
            // using block disposes it on every path.
            using (Key = Registry.CurrentUser.OpenSubKey(strKeyPath, true))
            {
                if (Key == null)
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : RegKey object is null. Removing assoc aborted for  "}{strKeyPath}");
                    }
                    return false;
                }
                else
                {
                    // Passing false means a missing UserChoice raises no exception, so the method
                    // still returns true when there was nothing to delete.
                    Key.DeleteSubKeyTree(@"UserChoice", false);
                }
            }// using OpenKey
            return true;
        }

        /// <summary>
        /// Undoes a command-mode association. The ProgId must exist. When it has at most one verb,
        /// the whole ProgId, the application association and the extension entry are removed, with
        /// a privileged restore requested in between. Otherwise only the action's verb is removed,
        /// from both the ProgId and the application association. Completed steps are not rolled
        /// back when a later step returns false.
        /// </summary>
        protected bool RemoveExistingFileAssociationIfAny()
        {
            // Check if there is an existing ProgramAssociation
            ProgramAssociationInfo pAssoc = new ProgramAssociationInfo(CurrentAction.ProgId);

            if (pAssoc.Exists == false)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -> ActionType "}{CurrentAction.ActionType}{" : Impossible to remove, ProgId not existing"}");
                }
                return false;
            }

            // Remove Verb and potentially File Association and Application Association
            if (pAssoc.Verbs.Length <= 1)
            {
                // With zero or one verb, the action's verb is taken to be the last one, so the
                // ProgId key is deleted outright before the application association is looked up.
                pAssoc.Delete();
                if (RemoveApplicationAssociation() == false) { return false; }

                // Runs after the application association is gone and before the extension entry is
                // deleted. Its failures are only logged and do not change the result.
                TryToRestoreCurrentAction();

                if (RemoveFileAssociationInfo() == false) { return false; }
            }
            else /* (pAssoc.Verbs.Length > 1) */
            {
                if (RemoveProcessedVerbOnly(pAssoc) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the agent service, through the proxy, to undo the registry state for the
        /// association item's key with PrivilegedRegistryAction.UndoFromCurrent. Exceptions from
        /// opening the proxy, from the call or from closing it are logged and never rethrown.
        /// </summary>
        private void TryToRestoreCurrentAction()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : Restoring file association through internal OS call"}");
            }

            try
            {
                // The proxy is given the object returned by Clone, not CurrentAction itself.
                VUEMUserAssignedFileAssoc dataCopy = (VUEMUserAssignedFileAssoc)CurrentAction.Clone();

                AgentProxyClient proxy = new AgentProxyClient(Logger);
                proxy.Open();
                proxy.ProcessFtaPrivilegedOperation(dataCopy, AssociatedItem.Key.Name, PrivilegedRegistryAction.UndoFromCurrent);
                proxy.Close();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        #endregion Remove File Association

        #region File Association Methods

        /// <summary>
        /// Registers the target executable as an application association named after the last
        /// segment of TargetPath. A missing entry is created, the overwrite flag replaces the
        /// entry, an existing verb of the same name ends the method early, and otherwise a verb is
        /// added. Privileged ownership is then requested. Any exception is logged and returns
        /// false.
        /// </summary>
        protected bool ProcessApplicationAssociationInfo()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -  Processing application association info"}");
            }

            try
            {
                // short paths in case "Program Files" contain spaces
                string strProgName = CurrentAction.TargetPath;
                string strShortTargetPath = CurrentAction.TargetPath;
                string strShortTargetCommand = CurrentAction.TargetCommand;
                // All three values are passed by ref and may be rewritten. For example,
                // "C:\Program Files\App\app.exe" yields the name "app.exe" and, because it
                // contains a space, its short-path form for the verb.
                ComputeApplicationName(ref strProgName, ref strShortTargetPath, ref strShortTargetCommand);
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ApplicationName : "}{strProgName}");
                    Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ShortTargetPath : "}{strShortTargetPath}");
                    Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ShortTargetCommand : "}{strShortTargetCommand}");
                }

                ApplicationAssociationInfo aAssoc = new ApplicationAssociationInfo(strProgName);


                if (aAssoc.Exists == false)
                {
                    CreateApplicationAssociation(aAssoc);
                }
                else if (MiscUtils.IntToBool(CurrentAction.TargetOverWrite))
                {
                    // Overwrite drops the whole existing entry, including any other verbs, before
                    // rebuilding it with this action's single verb.
                    DeleteApplicationAssociation(aAssoc);
                    CreateApplicationAssociation(aAssoc);
                }
                else if (VerbExists(aAssoc))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Verb Already exists. It will not be created/ Exiting"}");
                    }
                    // This early return also skips EnsureOwnershipAction, which runs only after a
                    // create, overwrite or verb add.
                    return true;
                }
                else
                {
                    CreateNewApplicationAssociationVerb(strShortTargetPath, strShortTargetCommand, aAssoc);
                }

                EnsureOwnershipAction();
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the agent service to apply PrivilegedRegistryAction.EnsureOwnership to a clone of
        /// the action for the association item's key. Errors are logged and swallowed, so
        /// ProcessApplicationAssociationInfo still reports success when this step fails.
        /// </summary>
        private void EnsureOwnershipAction()
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -> ProcessFtaPrivilegedOperation : Creating a new association thanks to wem service for proper privileges..."}");
            }

            try
            {
                VUEMUserAssignedFileAssoc dataCopy = (VUEMUserAssignedFileAssoc)CurrentAction.Clone();

                AgentProxyClient proxy = new AgentProxyClient(Logger);
                proxy.Open();
                proxy.ProcessFtaPrivilegedOperation(dataCopy, AssociatedItem.Key.Name, PrivilegedRegistryAction.EnsureOwnership);
                proxy.Close();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
            }
        }

        /// <summary>
        /// Only verb names are compared, case-insensitively under the current culture, so an
        /// existing verb with a different command still counts as present.
        /// </summary>
        protected bool VerbExists(ApplicationAssociationInfo aAssoc)
        {
            return aAssoc.Verbs.Any(verb => string.Equals(verb.Name, CurrentAction.Action, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Adds a verb whose command line uses the short forms of the path and command, which keeps
        /// the executable path free of spaces.
        /// </summary>
        protected void CreateNewApplicationAssociationVerb(string strShortTargetPath, string strShortTargetCommand, ApplicationAssociationInfo aAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating new sssociation/verb"}");
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating verb"}");
            }
            // The command is the target path and the command joined with MiscUtils.Space(1). For
            // example, TargetCommand "%1" has no space and is kept as-is after the shortened path.
            ApplicationVerb inVerb = new ApplicationVerb(CurrentAction.Action, strShortTargetPath + MiscUtils.Space(1) + strShortTargetCommand);
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Adding verb"}");
            }
            aAssoc.AddVerb(inVerb);
        }

        /// <summary>
        /// Used only before recreating the entry, so the overwrite flag always starts from an empty
        /// association.
        /// </summary>
        protected void DeleteApplicationAssociation(ApplicationAssociationInfo aAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Deleting"}");
            }
            aAssoc.Delete();
        }

        /// <summary>
        /// Creates the entry and adds the action's verb. Unlike
        /// CreateNewApplicationAssociationVerb, the command here is built from the unshortened
        /// TargetPath and TargetCommand.
        /// </summary>
        protected void CreateApplicationAssociation(ApplicationAssociationInfo aAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating new Association"}");
            }
            aAssoc.Create();
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating verb"}");
            }
            ApplicationVerb inVerb = new ApplicationVerb(CurrentAction.Action, CurrentAction.TargetPath + MiscUtils.Space(1) + CurrentAction.TargetCommand);
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Adding verb"}");
            }
            aAssoc.AddVerb(inVerb);
        }

        /// <summary>
        /// Reduces strProgName to the text after its last backslash; "C:\Tools\edit.exe" becomes
        /// "edit.exe", and a value without a backslash is unchanged. Path or command values
        /// containing a space are replaced by SystemHelper.GetShortPath, and others are left alone.
        /// A null argument throws NullReferenceException at Contains.
        /// </summary>
        protected void ComputeApplicationName(ref string strProgName, ref string strShortTargetPath, ref string strShortTargetCommand)
        {
            if (strProgName.Contains(@"\"))
            {
                strProgName = strProgName.Split('\\')[strProgName.Split('\\').Length - 1];
            }
            if (strShortTargetPath.Contains(@" "))
            {
                strShortTargetPath = SystemHelper.GetShortPath(strShortTargetPath);
            }
            if (strShortTargetCommand.Contains(@" "))
            {
                strShortTargetCommand = SystemHelper.GetShortPath(strShortTargetCommand);
            }
        }

        /// <summary>
        /// Creates or updates the ProgId entry for command mode, following the same create,
        /// overwrite, skip-if-verb-exists or add-verb order as the application variant. Any
        /// exception is logged and returns false.
        /// </summary>
        protected bool ProcessProgramAssociationInfo()
        {
            try
            {
                // File.Exists returns false, without throwing, for null, empty or invalid paths
                // and for files the process cannot see, so all of those stop here.
                if (File.Exists(CurrentAction.TargetPath) == false)
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -  File "}{CurrentAction.TargetPath}{@" does not exist"}");
                    }

                    return false;
                }

                ProgramAssociationInfo pAssoc = new ProgramAssociationInfo(CurrentAction.ProgId);

                if (pAssoc.Exists == false)
                {
                    CreateProgramAssociation(pAssoc);
                }
                else if (MiscUtils.IntToBool(CurrentAction.TargetOverWrite))
                {
                    // Overwrite discards every existing verb and the old description, then
                    // rebuilds the entry from this action alone.
                    DeleteProgramAssociation(pAssoc);
                    CreateProgramAssociation(pAssoc);
                }
                else if (VerbExists(pAssoc))
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Verb Already exists. Nothing will be created / Exiting"}");
                    }
                    // A verb with the same name is left untouched even if its command differs from
                    // TargetPath plus TargetCommand.
                    return true;
                }
                else
                {
                    // The verb is added to the existing ProgId, whose Description stays as it was.
                    CreateNewProgramAssociationVerb(pAssoc);
                }
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lowercases both names under the current culture. A null CurrentAction.Action throws
        /// here, and callers inside a try block turn that into a false result.
        /// </summary>
        protected bool VerbExists(ProgramAssociationInfo pAssoc)
        {
            return pAssoc.Verbs.Any(verb => verb.Name.ToLower() == CurrentAction.Action.ToLower());
        }

        /// <summary>
        /// Ensures the extension entry points at the action's ProgId. A missing entry is created,
        /// the overwrite flag recreates it, and otherwise the method succeeds only when the current
        /// ProgID already matches. Exceptions inside the try return false.
        /// </summary>
        protected bool ProcessFileAssociationInfo()
        {
            // The constructor runs outside the try, so anything it throws reaches the caller.
            FileAssociationInfo fAssoc = new FileAssociationInfo(CurrentAction.FileExt);

            try
            {
                if (fAssoc.Exists == false)
                {
                    CreateFileAssoc(fAssoc);
                }
                else if (MiscUtils.IntToBool(CurrentAction.TargetOverWrite))
                {
                    DeleteFileAssoc(fAssoc);
                    CreateFileAssoc(fAssoc);
                }
                else
                {
                    // Without overwrite an existing extension is never repointed; a different
                    // ProgID makes the method fail instead.
                    if (CheckProgIdExistence(fAssoc) == false)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.AddException(MiscUtils.GetCodePath(), e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds the action's verb with the full TargetPath and TargetCommand, passing the isDefault
        /// flag converted by MiscUtils.IntToBool as the third argument.
        /// </summary>
        protected void CreateNewProgramAssociationVerb(ProgramAssociationInfo pAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating new association/verb"}");
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating verb"}");
            }

            ProgramVerb inVerb = new ProgramVerb(CurrentAction.Action, CurrentAction.TargetPath + MiscUtils.Space(1) + CurrentAction.TargetCommand, MiscUtils.IntToBool(CurrentAction.isDefault));
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Adding verb"}");
            }

            pAssoc.AddVerb(inVerb);
        }

        /// <summary>
        /// Paired with CreateProgramAssociation for the overwrite path.
        /// </summary>
        protected void DeleteProgramAssociation(ProgramAssociationInfo pAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Deleting"}");
            }
            pAssoc.Delete();
        }

        /// <summary>
        /// Creates the ProgId key, then sets its Description, then adds the single verb built the
        /// same way as in CreateNewProgramAssociationVerb.
        /// </summary>
        protected void CreateProgramAssociation(ProgramAssociationInfo pAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating new association"}");
            }
            pAssoc.Create();

            pAssoc.Description = CurrentAction.Description;

            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating verb"}");
            }
            ProgramVerb inVerb = new ProgramVerb(CurrentAction.Action, CurrentAction.TargetPath + MiscUtils.Space(1) + CurrentAction.TargetCommand, MiscUtils.IntToBool(CurrentAction.isDefault));
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Adding verb"}");
            }
            pAssoc.AddVerb(inVerb);
        }

        /// <summary>
        /// Despite its name this checks equality, not existence. It compares the extension's
        /// current ProgID with the action's ProgId using ordinal, case-sensitive ==, so "txtfile"
        /// and "TXTFILE" do not match and the method returns false.
        /// </summary>
        protected bool CheckProgIdExistence(FileAssociationInfo fAssoc)
        {
            if (fAssoc.ProgID == CurrentAction.ProgId)
            {
                return true;
            }
            else
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  ProgId specified in task config does not exist"}");
                }
                return false;
            }
        }

        /// <summary>
        /// Used only before CreateFileAssoc on the overwrite path.
        /// </summary>
        protected void DeleteFileAssoc(FileAssociationInfo fAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Deleting"}");
            }
            fAssoc.Delete();
        }

        /// <summary>
        /// ProgID is assigned only after Create, once the extension entry exists.
        /// </summary>
        protected void CreateFileAssoc(FileAssociationInfo fAssoc)
        {
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Creating new Association"}");
            }
            fAssoc.Create();
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Configuring progID"}");
            }
            fAssoc.ProgID = CurrentAction.ProgId;
        }

        /// <summary>
        /// Removes just this action's verb. The ProgId verb is rebuilt from the full path, as at
        /// creation, and the application verb from the short forms used by
        /// CreateNewApplicationAssociationVerb. The ProgId verb is removed before the application
        /// association is checked, so a missing application association returns false after that
        /// removal has already happened.
        /// </summary>
        protected bool RemoveProcessedVerbOnly(ProgramAssociationInfo pAssoc)
        {
            ProgramVerb verb = new ProgramVerb(CurrentAction.Action, CurrentAction.TargetPath + MiscUtils.Space(1) + CurrentAction.TargetCommand, MiscUtils.IntToBool(CurrentAction.isDefault));
            pAssoc.RemoveVerb(verb);

            // short paths in case "Program Files" contain spaces
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Removing Application Association"}");
            }
            string strProgName = CurrentAction.TargetPath;
            string strShortTargetPath = CurrentAction.TargetPath;
            string strShortTargetCommand = CurrentAction.TargetCommand;
            ComputeApplicationName(ref strProgName, ref strShortTargetPath, ref strShortTargetCommand);
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ApplicationName : "}{strProgName}");
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ShortTargetPath : "}{strShortTargetPath}");
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ShortTargetCommand : "}{strShortTargetCommand}");
            }
            ApplicationAssociationInfo aAssoc = new ApplicationAssociationInfo(strProgName);
            if (aAssoc.Exists == false)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -> ActionType "}{CurrentAction.ActionType}{"  : Impossible to remove, There is no Application Association"}");
                }
                return false;
            }

            // The verb is built from its name and command so RemoveVerb can identify it; the
            // command uses the same short-path format as the add path.
            ApplicationVerb hstVerb = new ApplicationVerb(CurrentAction.Action, strShortTargetPath + MiscUtils.Space(1) + strShortTargetCommand);
            aAssoc.RemoveVerb(hstVerb);

            return true;
        }

        /// <summary>
        /// Deletes the extension's association entry. A missing extension returns false, and that
        /// is logged through AddException only in debug mode.
        /// </summary>
        protected bool RemoveFileAssociationInfo()
        {
            FileAssociationInfo fAssoc = new FileAssociationInfo(CurrentAction.FileExt);
            if (fAssoc.Exists == false)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -> ActionType "}{CurrentAction.ActionType}{"  : Impossible to remove, FileExt not existing"}");
                }
                return false;

            }
            fAssoc.Delete();
            return true;
        }

        /// <summary>
        /// Deletes the whole application association named by the last segment of TargetPath. The
        /// short path and command are computed only for the debug log. A missing association
        /// returns false.
        /// </summary>
        protected bool RemoveApplicationAssociation()
        {
            // short paths in case "Program Files" contain spaces
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") :  Removing Application Association"}");
            }

            string strProgName = CurrentAction.TargetPath;
            string strShortTargetPath = CurrentAction.TargetPath;
            string strShortTargetCommand = CurrentAction.TargetCommand;
            ComputeApplicationName(ref strProgName, ref strShortTargetPath, ref strShortTargetCommand);
            if (AgentSettings.AgentLogs.AgentDebugMode)
            {
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ApplicationName : "}{strProgName}");
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ShortTargetPath : "}{strShortTargetPath}");
                Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : ShortTargetCommand : "}{strShortTargetCommand}");
            }

            ApplicationAssociationInfo aAssoc = new ApplicationAssociationInfo(strProgName);
            if (aAssoc.Exists == false)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -> ActionType "}{CurrentAction.ActionType}{"  : Impossible to remove, There is no Application Association"}");
                }
                return false;
            }

            aAssoc.Delete();
            return true;
        }

        #endregion File Association Methods

        #region Processing  Helpers

        /// <summary>
        /// Checks HKCR first and then HKCU\Software\Classes, opening both read-only. Either key
        /// existing is enough for true. Callers reach this only in ProgId-only mode, where ProgId
        /// is known to be non-empty.
        /// </summary>
        protected bool CheckProgIdInReg()
        {
            bool bRet = false;
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(CurrentAction.ProgId))
            {
                if (key != null)
                    bRet = true;
            }
            if (bRet == false)
            {
                using (RegistryKey hkcuKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + CurrentAction.ProgId))
                {
                    if (hkcuKey != null)
                        bRet = true;
                }
            }
            if (bRet == false)
            {
                if (AgentSettings.AgentLogs.AgentDebugMode)
                {
                    Logger.AddWarning(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : specified progId not found : "}{CurrentAction.ProgId}");
                }
            }

            return bRet;
        }

        /// <summary>
        /// Depth-first walk of a registry tree. At keys ending in \Capabilities, or also
        /// \URLAssociations for URL actions, each value whose name matches a target extension
        /// (ordinal, ignoring case) adds "data,extension" to output once. For example, a value
        /// ".TXT" with data "AppX.Doc" and target ".txt" adds "AppX.Doc,.txt". A null Key throws
        /// inside the try, so it is logged and the walk stops at that level.
        /// </summary>
        protected void GetFileAssocCapabilityRecursion(RegistryKey Key, bool IsUrlAssoc, ref string[] targetFileExts, ref string[] excludedItems, ref List<string> output)
        {
            string[] SubKeyNames;
            RegistryKey SubKey;

            try
            {
                if (Key.Name.EndsWith(@"\Capabilities", StringComparison.OrdinalIgnoreCase) ||
                    (IsUrlAssoc && Key.Name.EndsWith(@"\URLAssociations", StringComparison.OrdinalIgnoreCase)))
                {
                    string[] valueNames = Key.GetValueNames();
                    foreach (string targetExtStr in targetFileExts)
                    {
                        foreach (string valueName in valueNames)
                        {
                            if (string.Equals(valueName, targetExtStr, StringComparison.OrdinalIgnoreCase))
                            {
                                object orgValue = Key.GetValue(valueName);
                                if (orgValue != null)
                                {
                                    string chkAdding = orgValue.ToString() + "," + targetExtStr;
                                    if (output.Contains(chkAdding) == false)
                                    {
                                        output.Add(chkAdding);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return;
            }
            // Leaf keys end the branch here without fetching the subkey names.
            if (Key.SubKeyCount == 0)
                return;
            if ((SubKeyNames = Key.GetSubKeyNames()) == null ||
                 SubKeyNames.Length == 0)
                return;
            foreach (string nextName in SubKeyNames)
            {
                // The check uses the full key name, hive included, and a suffix match, so
                // "...\Capabilities\FileAssociations" is skipped by the "\FileAssociations" entry.
                string chkPath = Key.Name + @"\" + nextName;
                bool bContinue = false;
                foreach (string excludedItem in excludedItems)
                {
                    if (chkPath.EndsWith(excludedItem, StringComparison.OrdinalIgnoreCase))
                    {
                        bContinue = true;
                        break;
                    }
                }
                if (bContinue == false)
                {
                    try
                    {
                        // Subkeys are opened read-only and disposed after recursion. A
                        // SecurityException skips the branch silently; other errors are logged and
                        // the loop moves on to the next sibling.
                        using (SubKey = Key.OpenSubKey(nextName))
                        {
                            GetFileAssocCapabilityRecursion(SubKey, IsUrlAssoc, ref targetFileExts, ref excludedItems, ref output);
                        }
                    }
                    catch (SecurityException) { }
                    catch (Exception ex)
                    {
                        Logger.AddException(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : RegKey Read access is not allowed for path "}{chkPath}{@" - "}{ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Writes DWORD 0 values under HKCU Explorer\FileExts, one for each "name,extension" entry
        /// collected for the action's extension, or for .html and .htm in URL mode. Entries come
        /// from marked ProgIds under the extension's OpenWithProgids key in HKCR, from every
        /// OpenWithList subkey, and from RegisteredApplications capabilities in HKLM and HKCU.
        /// Returns false only when FileExts cannot be opened, and the finally block disposes it.
        /// </summary>
        protected bool SuppressOpenWithDialogBox(bool IsUrlAssoc)
        {
            RegistryKey Key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts", true);

            try
            {
                if (Key == null)
                {
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : GetFileExts : Could not get key - enumeration of persisted assocs aborted"}");
                    }
                    return false;
                }
                List<string> output = new List<string>();
                string[] extsToCheck = { CurrentAction.FileExt };
                string[] urlExts = { ".html", ".htm" };
                // For link actions the loop runs over ".html" and ".htm", and each pass opens the
                // key named by that extension.
                string[] targetExts = IsUrlAssoc ? urlExts : extsToCheck;
                // An extension that is missing from HKCR is skipped without failing the method.
                foreach (string targetExt in targetExts)
                {
                    using (RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey(targetExt))
                    {
                        if (extensionKey == null)
                        {
                            continue;
                        }
                        // The loop walks subkey names, so OpenWithProgids and OpenWithList are
                        // matched as subkeys of the extension key, ignoring case.
                        foreach (string valueName in extensionKey.GetSubKeyNames())
                        {
                            if (string.Equals(valueName, "OpenWithProgids", StringComparison.OrdinalIgnoreCase))
                            {
                                using (RegistryKey openWithProgidsKey = extensionKey.OpenSubKey(valueName))
                                {
                                    foreach (string progId in openWithProgidsKey.GetSubKeyNames())
                                    {
                                        // Only ProgIds containing the "_CTXWEM_" substring,
                                        // ignoring case, are collected; IndexOf returns -1 when it
                                        // is absent.
                                        if (0 <= progId.IndexOf("_CTXWEM_", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // These entries carry the FileExts path in front of
                                            // the ProgId, unlike the OpenWithList and capability
                                            // entries.
                                            output.Add(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + progId + "," + targetExt);
                                        }
                                    }
                                }
                                // Skips the OpenWithList test for a name that has already matched
                                // OpenWithProgids.
                                continue;
                            }
                            if (string.Equals(valueName, "OpenWithList", StringComparison.OrdinalIgnoreCase))
                            {
                                using (RegistryKey openWithListKey = extensionKey.OpenSubKey(valueName))
                                {
                                    foreach (string applicationName in openWithListKey.GetSubKeyNames())
                                    {
                                        // Every OpenWithList subkey is added unfiltered and
                                        // without the duplicate check used by the recursive scan.
                                        output.Add(applicationName + "," + targetExt);
                                    }
                                }
                            }
                        }
                    }
                }
                // Subkey suffixes that the capability walk does not descend into.
                string[] excludedItems = { @"\FileAssociations", @"\Installation", @"\MIMEAssociations", @"\MIMEAssociationsPatterns", @"\Clsid", @"\MetadataUsage", @"\DefaultIcon", @"\ShellFiletypeHandlers", @"\ShellNew", @"\ShellNewScript", @"\Protocol", @"\OpenWithList", @"\OpenWithProgIds", @"\PersistentHandler" };
                string[] extsListToScan = { ".html", ".htm", ".http", ".https" };
                // In URL mode the capability scan matches all four of .html, .htm, .http and
                // .https, although only .html and .htm were read from HKCR above.
                string[] targetFileExts = IsUrlAssoc ? extsListToScan : extsToCheck;
                using (RegistryKey localMachine = Registry.LocalMachine.OpenSubKey(@"Software\RegisteredApplications"))
                {
                    // If RegisteredApplications is missing, OpenSubKey returns null and the
                    // recursive call logs the resulting exception and returns, so the HKCU scan
                    // still runs.
                    GetFileAssocCapabilityRecursion(localMachine, IsUrlAssoc, ref targetFileExts, ref excludedItems, ref output);
                }
                using (RegistryKey currUser = Registry.CurrentUser.OpenSubKey(@"Software\RegisteredApplications"))
                {
                    GetFileAssocCapabilityRecursion(currUser, IsUrlAssoc, ref targetFileExts, ref excludedItems, ref output);
                }

                // Each collected entry becomes a value name under FileExts. For example,
                // "AppX.Doc,.txt" is written as a DWORD value of 0.
                foreach (string entry in output.ToArray())
                {
                    Key.SetValue(entry, 0, RegistryValueKind.DWord);
                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddEvent(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : SuppressCPL"}{entry}");
                    }
                }
            }
            finally
            {
                if (Key != null)
                {
                    Key.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Lists the action's ProgId as an empty REG_SZ value under HKCU
        /// FileExts\&lt;ext&gt;\OpenWithProgIds, creating the key when needed. For example, ".log"
        /// with ProgId "LogViewer.1" writes FileExts\.log\OpenWithProgIds value "LogViewer.1" = "".
        /// URL actions return true without writing anything.
        /// </summary>
        protected bool EditOpenWithProgIdsKey(bool IsUrlAssoc)
        {
            if (IsUrlAssoc)
            {
                return true;
            }

            string regPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + CurrentAction.FileExt + @"\OpenWithProgIds";
            // CreateSubKey opens the key if it exists or creates it, writable. It sits outside the
            // try, so only a failing SetValue is logged and turned into false.
            using (RegistryKey myKey = Registry.CurrentUser.CreateSubKey(regPath, true))
            {
                try
                {
                    myKey.SetValue(CurrentAction.ProgId, string.Empty, RegistryValueKind.String);

                    if (AgentSettings.AgentLogs.AgentDebugMode)
                    {
                        Logger.AddWarning(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") : Added ProgId value"}");
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddException(MiscUtils.GetCodePath(), $@"{CurrentAction.Name}{@" ("}{CurrentAction.IdFileAssoc}{@") -> "}{ex.Message}{@" - failed to create progid"}");
                    return false;
                }
            }
            return true;
        }

        #endregion Processing  Helpers
    }
}
