/*
 * Pairs a user group string with an XmlParser built over a user configuration stream, and reads
 * enabled and disabled app ids from that parser on demand. The null check on userGroup runs before
 * the parser is built, so a missing group fails fast with a plain ArgumentNullException. Failures
 * while building the parser are logged and mapped to InvalidConfigFileException the same way
 * PkgDeploymentConfig does.
 */
namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    using System;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// User configuration for Virtual App configuration.
    /// </summary>
    public class PkgUserConfig
    {
        /// <summary>
        /// Disabled apps array.
        /// </summary>
        private string[] m_disabledAppsList;

        /// <summary>
        /// Enabled apps array.
        /// </summary>
        private string[] m_enabledAppsList;

        /// <summary>
        /// XmlParser 
        /// </summary>
        private XmlParser m_xmlParser;

        /// <summary>
        /// User group.
        /// </summary>
        private string m_userGroup;

        /// <summary>
        /// Gets or sets the User group.
        /// </summary>
        public string UserGroup
        {
            get
            {
                return this.m_userGroup;
            }

            // Plain pass-through; unlike the constructor, the setter accepts null.
            set
            {
                this.m_userGroup = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the PkgUserConfig class.
        /// </summary>
        /// <param name="stream">
        /// User configuration stream.
        /// </param>
        /// <param name="userGroup">
        /// User group.
        /// </param>
        public PkgUserConfig(Stream stream, string userGroup)
        {
            // The null check below sits outside the try, so that throw skips the finally and no
            // exit line is logged for it.
            Logger.LogEntry(".ctor");

            if (userGroup == null)
            {
                Logger.LogError("Argument Null Exception occurred in GetCmdLineArgs.", null, ".ctor", null);
                throw new ArgumentNullException("userGroup");
            }

            try
            {
                // The group is stored before the parser is built; if building the parser throws,
                // the constructor fails and the instance is never handed out.
                this.m_userGroup = userGroup;
                this.m_xmlParser = new XmlParser(stream, AppVXmlType.UserConfig);
            }
            catch (ArgumentNullException ane)
            {
                // Ordered ahead of the ArgumentException catch because it derives from it; the
                // caught exception becomes the inner exception of the wrapper.
                Logger.LogError("Argument Null Exception occurred in Constructor.", ane, ".ctor", null);
                throw new InvalidConfigFileException("Invalid format for User Config File stream ", ane);
            }
            catch (ArgumentException ae)
            {
                Logger.LogError("Argument Exception occurred in Constructor.", ae, ".ctor", null);
                throw new InvalidConfigFileException("Invalid format for User Config File stream ", ae);
            }
            catch (XmlException xe)
            {
                Logger.LogError("Xml Exception occurred in Constructor.", xe, ".ctor", null);
                throw new InvalidConfigFileException("Invalid User Config File stream  occurred ", xe);
            }
            catch (NullReferenceException nre)
            {
                Logger.LogError("Null Reference Exception occurred in Constructor.", nre, ".ctor", null);
                throw new InvalidConfigFileException("Invalid User Config File stream  occurred ", nre);
            }
            catch (Exception ex)
            {
                Logger.LogError("Exception occurred in Constructor.", ex, ".ctor", null);
                // Other exception types are logged and rethrown unchanged.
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
        /// Returns array of disabled app ids.
        /// </returns>
        public string[] GetDisabledAppIds()
        {
            Logger.LogEntry("GetDisabledAppIds");
            try
            {
                // Each call goes back to the parser; the field keeps only the latest array and
                // nothing here reads it.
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
        /// Returns array of enabled app ids.
        /// </returns>
        public string[] GetEnabledAppIds()
        {
            Logger.LogEntry("GetEnabledAppIds");
            try
            {
                // Same as above for enabled ids: no caching between calls.
                this.m_enabledAppsList = this.m_xmlParser.GetEnabledApps();
                return this.m_enabledAppsList;
            }
            finally
            {
                Logger.LogExit("GetEnabledAppIds");
            }
        }
    }
}
