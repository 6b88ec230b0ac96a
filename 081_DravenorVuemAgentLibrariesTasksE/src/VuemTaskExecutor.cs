/*
 * Drives one configured action of struct type T through a fixed sequence that derived executors
 * fill in through abstract and virtual hooks. The constructor stores the logger, settings and
 * action, and builds the token controller. It then parses the advanced options, and only after
 * that asks the subclass to confirm the previously-processed flag. ProcessVuemTask first gates on
 * the integrity checks. It then either runs just the advanced features for an action that was
 * already processed and is not enforced, or executes the action and follows with the advanced
 * features, turning exceptions into an EntityTaskResult. ProcessVuemRevertTask populates the
 * advanced settings before the subclass revert and reports false on any exception.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;
using Dravenor.Agents.Configuration;
using Dravenor.Common.Data.Agent;
using Dravenor.Vuem.Common.Libraries;
using Dravenor.Vuem.Agent.DynamicTokens.Controller;
using System;
using System.Collections.Generic;

namespace Dravenor.Vuem.Agent.Libraries.Tasks.Executors
{
    /// <summary>
    /// Shared sequence of the task executors: reads the action's advanced settings, runs the
    /// integrity checks, applies the action (or only its advanced features when it was already
    /// processed and its entity is not enforced) and reverts it.
    /// </summary>
    public abstract class VuemTaskExecutor<T> : IVuemTaskExecutor where T : struct
    {
        protected VuemTaskExecutor(ILogger logger, IAgentSettings agentSettings, T action, bool previouslyProcessed)
        {
            Logger = logger;
            AgentSettings = agentSettings;
            CurrentAction = action;
            DynamicTokensController = new DynamicTokensController(logger, agentSettings);
            try
            {
                // Any failure while reading or parsing the options, including malformed xml, lands
                // in the catch below instead of failing construction.
                AdvancedSettings = ReadAdvancedSettings(action);
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                // An empty list, never null, so code that reads AdvancedSettings needs no null
                // check after a parse failure.
                AdvancedSettings = new List<VUEMActionAdvancedOption>();
            }
            // This virtual call runs before any derived constructor body, so an override can rely
            // on the members assigned above but not on fields its own constructor sets.
            PreviouslyProcessed = SetPreviouslyProcessedStatusIfNecessary(previouslyProcessed);
        }

        protected ILogger Logger { get; private set; }

        protected IAgentSettings AgentSettings { get; private set; }

        /// <summary>
        /// Because T is a struct, this field holds its own copy of the action passed in.
        /// </summary>
        protected T CurrentAction;

        /// <summary>
        /// Expands environment variables and replaces dynamic tokens in the action's values.
        /// </summary>
        protected DynamicTokensController DynamicTokensController { get; private set; }

        /// <summary>
        /// Picks the enforcement flag in IsExecutionEnforced and names the entity in logged
        /// failures; nothing in this class assigns it.
        /// </summary>
        protected VuemEntityType Entity { get; set; }

        protected bool PreviouslyProcessed { get; set; }

        /// <summary>
        /// The advanced options stored as xml in the action's Reserved01 (an optional leading "F"
        /// is dropped); empty when the action has none.
        /// </summary>
        protected List<VUEMActionAdvancedOption> AdvancedSettings { get; set; }

        /// <summary>
        /// The user or group entry the action was assigned through.
        /// </summary>
        public KeyValuePair<VUEMItem, string> AssociatedItem { get; set; }

        public bool RefreshRequired { get; set; }

        public RefreshType RefreshType { get; set; }

        public EntityTaskResult ProcessVuemTask()
        {
            try
            {
                if (!ProcessIntegrityChecks())
                    return EntityTaskResult.IntegrityCheckFailed;

                // Example: for a Printer processed before, with EnforceProcessVuemPrinters false,
                // the advanced settings are populated and the features reapplied, and the method
                // returns AlreadyExecuted without calling ExecuteAssociatedTaskMethod.
                if (PreviouslyProcessed && !IsExecutionEnforced())
                {
                    PopulateAdvancedSettings();
                    ProcessAdvancedFeatures();
                    return EntityTaskResult.AlreadyExecuted;
                }

                if (!ExecuteVuemTask())
                    return EntityTaskResult.Error;

                // Advanced features run only after a successful execution; an Error result skips
                // them.
                ProcessAdvancedFeatures();
                return EntityTaskResult.Success;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format("{0} task failed: {1}", Entity, ex.Message));
                return EntityTaskResult.ExceptionThrown;
            }
        }

        public bool ProcessVuemRevertTask()
        {
            try
            {
                PopulateAdvancedSettings();
                return ProcessAssociatedRevertTaskMethod();
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), string.Format("{0} revert failed: {1}", Entity, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Called directly, this skips the integrity checks and the exception handling of
        /// ProcessVuemTask, so its exceptions reach the caller.
        /// </summary>
        public bool ExecuteVuemTask()
        {
            PopulateAdvancedSettings();
            return ExecuteAssociatedTaskMethod();
        }

        protected abstract bool ExecuteAssociatedTaskMethod();

        /// <summary>
        /// Entities without an undo (external tasks, ini file operations) have nothing to revert.
        /// </summary>
        protected virtual bool ProcessAssociatedRevertTaskMethod()
        {
            return true;
        }

        protected virtual bool ProcessIntegrityChecks()
        {
            return true;
        }

        protected virtual void PopulateAdvancedSettings()
        {
        }

        protected virtual void ProcessAdvancedFeatures()
        {
        }

        protected virtual bool SetPreviouslyProcessedStatusIfNecessary(bool previouslyProcessed)
        {
            return previouslyProcessed;
        }

        /// <summary>
        /// The agent setting that makes every run apply the entity's actions again.
        /// </summary>
        protected bool IsExecutionEnforced()
        {
            var enforce = AgentSettings.EnforceExecution;
            switch (Entity)
            {
                case VuemEntityType.Application: return enforce.EnforceProcessVuemApps;
                case VuemEntityType.Printer: return enforce.EnforceProcessVuemPrinters;
                case VuemEntityType.NetworkDrive: return enforce.EnforceProcessVuemNetDrives;
                case VuemEntityType.VirtualDrive: return enforce.EnforceProcessVuemVirtualDrives;
                case VuemEntityType.RegistryEntry: return enforce.EnforceProcessVuemRegValues;
                case VuemEntityType.EnvironmentVariable: return enforce.EnforceProcessVuemEnvVariables;
                case VuemEntityType.Port: return enforce.EnforceProcessVuemPorts;
                case VuemEntityType.IniFile: return enforce.EnforceProcessVuemIniFilesOps;
                case VuemEntityType.ExternalTask: return enforce.EnforceProcessVuemExtTasks;
                case VuemEntityType.FileOrFolderOperation: return enforce.EnforceProcessVuemFileSystemOps;
                case VuemEntityType.UserDsn: return enforce.EnforceProcessVuemUserDsns;
                case VuemEntityType.FileAssociation: return enforce.EnforceProcessVuemFileAssocs;
                // Entity values not listed here are never enforced.
                default: return false;
            }
        }

        /// <summary>
        /// Has the agent host decrypt a stored credential; null when it is missing or can't be
        /// decrypted.
        /// </summary>
        protected string GetDecryptedPassword(string encryptedPassword)
        {
            // Null or empty input returns null without opening the proxy.
            if (string.IsNullOrEmpty(encryptedPassword))
                return null;

            try
            {
                var proxy = new AgentProxyClient(Logger);
                proxy.Open();
                var password = proxy.GetDecryptedPassword(encryptedPassword);
                proxy.Close();
                return password;
            }
            catch (Exception ex)
            {
                Logger.AddException(MiscUtils.GetCodePath(), ex.Message);
                return null;
            }
        }

        private static List<VUEMActionAdvancedOption> ReadAdvancedSettings(T action)
        {
            // The property is looked up by name through reflection, so any T without a string
            // Reserved01 yields null and then an empty option list.
            var property = typeof(T).GetProperty("Reserved01");
            var xml = property == null ? null : property.GetValue(action, null) as string;
            // Example: "F<List...>" becomes "<List...>"; a value of just "F" becomes empty and
            // gives an empty list.
            if (!string.IsNullOrEmpty(xml) && xml.StartsWith("F"))
                xml = xml.Substring(1);

            // Deserialization errors propagate to the constructor, which logs them and falls back
            // to an empty list.
            return string.IsNullOrEmpty(xml)
                ? new List<VUEMActionAdvancedOption>()
                : XmlSerialization.DeserializeObject<List<VUEMActionAdvancedOption>>(xml);
        }
    }
}
