/*
 * Exposes the screen-capture and mail settings from the agent configuration store. These cover the
 * SMTP server, port, sender, credentials and SSL, plus switches for capture and for sending to a
 * support address with a template. Strings are returned as stored, flags go through
 * GetBooleanValue, and the port is the only value parsed here.
 */
using System;
using Dravenor.Vuem.Common.Libraries;

namespace Dravenor.Agents.Configuration.Settings
{
    public class ScreenCapture : BaseSettings<VUEMAgentConfigurationSetting>
    {
    
        public string SmtpFromAddress
        {
            get
            {
                return this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureFromAddress];
            }
        }

        /// <summary>
        /// Returned as the stored text with no transformation, and read whether or not
        /// SmtpUseCredentials is true.
        /// </summary>
        public string SmtpPassword
        {
            get
            {
                return this[VuemConstants.AgentConfigurationSettings.AgentScreenCapturePassword];
            }
        }

        public string SmtpUser
        {
            get
            {
                return this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureUsername];
            }
        }

        public string SmtpServer
        {
            get
            {
                return this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureHostServer];
            }
        }

        public Int32 SmtpPort
        {
            get
            {
                // Parsed with Convert.ToInt16 and widened to Int32. A null value gives 0 and "587"
                // gives 587. Empty or non-numeric text throws FormatException, and anything
                // outside -32768 to 32767 throws OverflowException.
                return Convert.ToInt16(this[VuemConstants.AgentConfigurationSettings.AgentScreenCapturePort]);
            }
        }

        public string AgentScreenCaptureCustomSubject
        {
            get
            {
                return this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureCustomSubject];
            }
        }

        public bool SmtpSslEnabled
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureEnableSsl]);
            }
        }

        public bool SmtpEnabled
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureEnable]);
            }
        }

        public bool SmtpUseCredentials
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureUseCustomCreds]);
            }
        }





        /// <summary>
        /// Read from a different key than SmtpEnabled, so capture and mail sending can each be on
        /// without the other.
        /// </summary>
        public bool AgentAllowScreenCapture
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureFromClient]);
            }
        }


        public bool AgentScreenCaptureEnableSendSupportEmail
        {
            get
            {
                return GetBooleanValue(this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureEnableSupportEmail]);
            }
        }

        /// <summary>
        /// Returns the stored address even when AgentScreenCaptureEnableSendSupportEmail is false;
        /// combining the two is up to the caller.
        /// </summary>
        public string AgentScreenCaptureSupportEmailAddress
        {
            get
            {
                return this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureSupportEmailAddress];
            }
        }

        public string AgentScreenCaptureSupportEmailTemplate
        {
            get
            {
                return this[VuemConstants.AgentConfigurationSettings.AgentScreenCaptureSupportEmailTemplate];
            }
        }








    }
}
