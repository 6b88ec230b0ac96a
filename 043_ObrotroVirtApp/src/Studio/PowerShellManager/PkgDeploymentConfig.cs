/*
 * Answers per-app questions about a deployment configuration by delegating to an XmlParser built
 * over the given stream. The constructor builds the parser up front and turns argument, XML and
 * null-reference failures into InvalidConfigFileException, keeping the cause as the inner
 * exception. Enabled and disabled app ids and the working directory are asked of the parser on
 * every call. The file type association and command-line tables are fetched once, on the first
 * call with a non-empty appId, and cached in fields behind a flag. Lookups return null, not an
 * empty result, when nothing matches.
 */
namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Deployment Server configuration management.
    /// </summary>
    public class PkgDeploymentConfig
    {
        /// <summary>
        /// List of disabled apps
        /// </summary>
        private string[] m_disabledAppsList;

        /// <summary>
        /// List of enabled apps
        /// </summary>
        private string[] m_enabledAppsList;

        /// <summary>
        /// XmlParser 
        /// </summary>
        private XmlParser m_xmlParser;

        /// <summary>
        /// ftas list 
        /// </summary>
        private bool m_bFtaList;

        /// <summary>
        /// commnad line arguments
        /// </summary>
        private bool m_bCmdArgs;

        /// <summary>
        /// Fta table 
        /// </summary>
        private Dictionary<string, List<AppFta>> m_ftaTable;

        /// <summary>
        /// Command Lie args table.
        /// </summary>
        private Dictionary<string, string> m_cmdArgsTable;

        /// <summary>
        /// Initializes a new instance of the PkgDeploymentConfig class.
        /// </summary>
        /// <param name="stream">
        /// stream to be read.
        /// </param>
        public PkgDeploymentConfig(Stream stream)
        {
            // Entry is logged outside the try so the finally below logs a matching exit on every
            // path, including each rethrow.
            Logger.LogEntry(".ctor");
            try
            {
                // These are placeholders only: GetFta and GetCmdLineArgs replace them with the
                // parser's tables on first use, so their emptiness never reaches a caller.
                this.m_ftaTable = new Dictionary<string, List<AppFta>>();
                this.m_cmdArgsTable = new Dictionary<string, string>();
                // Any failure raised while the parser is built is mapped by the catches below.
                this.m_xmlParser = new XmlParser(stream, AppVXmlType.DeploymentConfig);
            }
            catch (ArgumentNullException ane)
            {
                // ArgumentNullException derives from ArgumentException, so this catch has to come
                // first; placed after the base catch it would be unreachable and rejected by the
                // compiler.
                Logger.LogError("Argument Null Exception occurred in constructor.", ane, ".ctor", null);
                // Callers see one exception type for a bad stream, and the original exception
                // rides along as the inner exception.
                throw new InvalidConfigFileException("Invalid format for Deploy Config File stream ", ane);
            }
            catch (ArgumentException ae)
            {
                Logger.LogError("Argument Exception occurred in constructor.", ae, ".ctor", null);
                throw new InvalidConfigFileException("Invalid format for Deploy Config File stream ", ae);
            }
            catch (XmlException xe)
            {
                Logger.LogError("Xml Exception occurred in constructor.", xe, ".ctor", null);
                throw new InvalidConfigFileException("Invalid Deploy Config File stream occurred ", xe);
            }
            catch (NullReferenceException nre)
            {
                Logger.LogError("Null Reference Exception occurred in constructor.", nre, ".ctor", null);
                throw new InvalidConfigFileException("Invalid Deploy Config File stream occurred ", nre);
            }
            catch (Exception ex)
            {
                Logger.LogError("General Exception occurred in constructor.", ex, ".ctor", null);
                // Anything not matched above is logged and rethrown with throw; so its type and
                // stack trace are kept.
                throw;
            }
            finally
            {
                Logger.LogExit(".ctor");
            }
        }

        /// <summary>
        /// GetDisabledAppIds
        /// </summary>
        /// <returns>
        /// Array of disabled app ids.
        /// </returns>
        public string[] GetDisabledAppIds()
        {
            Logger.LogEntry("GetDisabledAppIds");
            try
            {
                // The parser is asked again on every call; the field only remembers the latest
                // answer and is not read anywhere else in this class.
                this.m_disabledAppsList = this.m_xmlParser.GetDisabledApps();
                return this.m_disabledAppsList;
            }
            finally
            {
                Logger.LogExit("GetDisabledAppIds");
            }
        }

        /// <summary>
        /// GetEnabledAppIds
        /// </summary>
        /// <returns>
        /// Array of enabled app ids.
        /// </returns>
        public string[] GetEnabledAppIds()
        {
            Logger.LogEntry("GetEnabledAppIds");
            try
            {
                // Same pattern as the disabled list: a fresh query each time, kept only in the
                // field.
                this.m_enabledAppsList = this.m_xmlParser.GetEnabledApps();
                return this.m_enabledAppsList;
            }
            finally
            {
                Logger.LogExit("GetEnabledAppIds");
            }
        }

        /// <summary>
        /// GetFTA
        /// </summary>
        /// <param name="appId">
        /// Application id
        /// </param>
        /// <returns>
        /// Returns FTA
        /// </returns>
        public AppFta[] GetFta(string appId)
        {
            Logger.LogEntry("GetFta");
            try
            {
                // Stays null when appId is empty, the table is null or empty, the id has no entry,
                // or its entry holds no associations.
                AppFta[] arapFtaArray = null;

                // Null is rejected, but an empty string is not: it skips the lookup and yields
                // null.
                if (appId == null)
                {
                    Logger.LogError("Argument Null Exception occurred in GetFtas.", null, "GetFta", null);
                    throw new ArgumentNullException("appId");
                }

                if (appId.Length != 0)
                {
                    var lapnftaFtaList = new List<AppFta>();

                    // The flag is set only after the parser returns, so a throw leaves it false
                    // and the next call retries. A null result is cached, and later calls return
                    // null without asking again.
                    if (!this.m_bFtaList)
                    {
                        Logger.LogMessage("Fetching Fta", "GetFta");
                        this.m_ftaTable = this.m_xmlParser.GetFta();
                        this.m_bFtaList = true;
                    }

                    if (this.m_ftaTable != null)
                    {
                        if (this.m_ftaTable.Count != 0)
                        {
                            // An appId without an entry leaves the result null rather than an
                            // empty array.
                            if (this.m_ftaTable.TryGetValue(appId, out lapnftaFtaList))
                            {
                                // SplitFtas fans each stored association out per extension, so one
                                // entry with Extension ".txt;.log" becomes two AppFta objects with
                                // the same name, description and MIME type.
                                var ftaList = SplitFtas(lapnftaFtaList);
                                arapFtaArray = ftaList != null ? ftaList.ToArray() : null;
                            }
                        }
                    }
                }

                return arapFtaArray;
            }
            finally
            {
                Logger.LogExit("GetFta");
            }
        }

        /// <summary>
        /// GetCmdLineArgs
        /// </summary>
        /// <param name="appId">
        /// Application id.
        /// </param>
        /// <returns>
        /// Returns 'command line args' associated with the app.
        /// </returns>
        public string GetCmdLineArgs(string appId)
        {
            Logger.LogEntry("GetCmdLineArgs");
            try
            {
                if (appId == null)
                {
                    Logger.LogError("Null Exception occurred in GetCmdLineArgs.", null, "GetCmdLineArgs", null);
                    throw new ArgumentNullException("appId", "appId cannot be null.");
                }

                if (appId.Length != 0)
                {
                    // Lazy, one-time fetch guarded by its own flag, with the same
                    // retry-after-throw and cached-null behaviour as the association table.
                    if (!this.m_bCmdArgs)
                    {
                        Logger.LogMessage("Fetching Cmd Line Args", "GetCmdLineArgs");
                        this.m_cmdArgsTable = this.m_xmlParser.GetCmdLineArgs();
                        this.m_bCmdArgs = true;
                    }

                    if (this.m_cmdArgsTable != null)
                    {
                        if (this.m_cmdArgsTable.Count != 0)
                        {
                            string strCmdLineArgs;
                            if (this.m_cmdArgsTable.TryGetValue(appId, out strCmdLineArgs))
                            {
                                // The stored string is returned as is; an id with no entry falls
                                // through to null.
                                return strCmdLineArgs;
                            }
                        }
                    }
                }

                return null;
            }
            finally
            {
                Logger.LogExit("GetCmdLineArgs");
            }
        }

        /// <summary>
        /// GetWorkingDirectory
        /// </summary>
        /// <param name="appId">
        /// Application id.
        /// </param>
        /// <returns>
        /// Returns the working directory configured for the app.
        /// </returns>
        public string GetWorkingDirectory(string appId)
        {
            Logger.LogEntry("GetWorkingDirectory");
            try
            {
                if (appId == null)
                {
                    Logger.LogError("Argument Null Exception occurred in GetWorkingDirectory.", null, "GetWorkingDirectory", null);
                    throw new ArgumentNullException("appId", "appId cannot be null");
                }

                // Unlike the two cached tables, this goes to the parser on every call, and it does
                // so even for an empty appId.
                var workingDirectory = this.m_xmlParser.GetWorkingDirectory(appId);
                // Null and empty are both logged as not configured, but the parser's value is
                // returned unchanged either way.
                if (string.IsNullOrEmpty(workingDirectory))
                {
                    Logger.LogMessage("No working directory is configured", "GetWorkingDirectory");
                }
                else
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "PkgDeploymentConfig::GetWorkingDirectory - working directory is '{0}'", workingDirectory), "GetWorkingDirectory");
                }
                return workingDirectory;
            }
            finally
            {
                Logger.LogExit("GetWorkingDirectory");
            }
        }

        /// <summary>
        /// Split Ftas.
        /// </summary>
        /// <param name="orgftas">
        /// original ftas.
        /// </param>
        /// <returns>
        /// Splitted ftas
        /// </returns>
        private static List<AppFta> SplitFtas(List<AppFta> orgftas)
        {
            // An empty list gives null, which GetFta turns into a null array instead of a
            // zero-length one.
            if (orgftas.Count == 0)
                return null;

            var splitFtas = new List<AppFta>();

            foreach (var fta in orgftas)
            {
                // Split keeps empty pieces, so "a;;b" or a trailing semicolon adds an AppFta whose
                // extension is the empty string.
                var extList = fta.Extension.Split(';');
                splitFtas.AddRange(
                    extList.Select(sExt => new AppFta(fta.Name, fta.Description, sExt, fta.MimeType)));
            }
            return splitFtas;
        }
    }
}
