/*
 * Appends one timestamped line per call to a fixed text file under C:\VirtAppStudioLogs, creating
 * the folder when it is missing. Each line carries the local time, this assembly's module name,
 * the method name the caller passes and the text. Any I/O failure reaches the caller unchanged.
 */
using System;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace Obrotro.VirtApp.Studio.PowerShellManager
{
    static public class LogFile
    {
        /// <summary>
        /// Read once, when the class is first used; the first module of the executing assembly
        /// supplies the name stamped on every line.
        /// </summary>
        static private string ModuleName = Assembly.GetExecutingAssembly().GetModules()[0].Name; // Get module name

        /// <summary>
        /// Create log file if not exists ("C:\VirtAppStudioLogs") and write to it.
        /// </summary>
        /// <param name="method">Called by method</param>
        /// <param name="text">Log text</param>
        static public void Log(string method, string text)
        {
            try
            {
                if (!Directory.Exists(@"C:\VirtAppStudioLogs"))  // Create VirtAppStudioLogs folder
                {
                    Directory.CreateDirectory(@"C:\VirtAppStudioLogs");
                }

                File.AppendAllText(@"C:\VirtAppStudioLogs\log.txt", string.Format(CultureInfo.InvariantCulture, "{0}  {1}:  {2}: {3}{4}",
                                                           DateTime.Now,
                                                           ModuleName,
                                                           method,
                                                           text,
                                                           Environment.NewLine));
            }
            catch (Exception)
            {
                throw; 
            }

        }
    }
}
