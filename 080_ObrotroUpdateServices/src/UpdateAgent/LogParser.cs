/*
 * Extracts error lines from the installer log in the current user's TEMP folder. It returns their
 * cleaned text joined with no separator, or an empty string if the file cannot be read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace Obrotro.UpdateServices.UpdateAgent
{
    public class LogParser
    {

        /// <summary>
        /// Get Error logs from installation log.
        /// </summary>
        /// <returns>log string</returns>
        public static string GetInstallationErrorLogs()
        {
            string log;

            StringBuilder stringBuilder = new StringBuilder(string.Empty);
            StreamReader reader = null;

            try
            {
                // If the TEMP variable is missing, Path.Combine throws, and the catch turns that
                // into an empty result.
                CustomLogger.TraceInfo("Log file location: " + Path.Combine(Environment.GetEnvironmentVariable("TEMP"), @"Obrotro\XenDesktop Installer", "XenDesktop Installation.log"));
                reader = new StreamReader(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), @"Obrotro\XenDesktop Installer", "XenDesktop Installation.log"));
                while ((log = reader.ReadLine()) != null)
                {
                    // Only lines containing the marker are passed on, which CleanUpErrorLog
                    // requires.
                    if (log.Contains(" $ERR$ :"))
                    {
                        stringBuilder.Append(CleanUpErrorLog(log));
                    }
                }
                CustomLogger.TraceInfo(string.Format("Error: {0}", stringBuilder));
            }
            catch (Exception ex)
            {
                // Partial results are discarded: any failure returns an empty string.
                stringBuilder = new StringBuilder(string.Empty);
                CustomLogger.TraceInfo(string.Format("Error: {0}", stringBuilder));
                CustomLogger.TraceError(ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                reader?.Close();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns the text after the first ' $ERR$ :' marker, up to a second one if present, with
        /// 'XenDesktopSetup:' removed; a line without the marker throws IndexOutOfRangeException.
        /// Example: 'T $ERR$ : XenDesktopSetup:Failed' gives ' Failed'.
        /// </summary>
        public static string CleanUpErrorLog(string line)
        {
            return line.Split(new string[] { " $ERR$ :" }, StringSplitOptions.None)[1].Replace("XenDesktopSetup:", "");
        }
    }
}
