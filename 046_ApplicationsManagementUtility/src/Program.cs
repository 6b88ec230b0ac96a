/*
 * Starts the Windows Forms application with DevExpress bonus skins and form skinning enabled, then
 * runs ManageApplicationsFrm as the main form until it closes. An exception on the UI thread ends
 * the application through HandleThreadError. The unhandled-exception routine formats a timestamped
 * report of an exception and its first inner exception and appends it to unhandled.txt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DevExpress.UserSkins;
using DevExpress.Skins;

namespace Applications_Management_Utility
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            BonusSkins.Register();
            SkinManager.EnableFormSkins();
            // Must run before any window is created, which is why it comes before the form is
            // constructed.
            Application.SetCompatibleTextRenderingDefault(false);
            // Subscribed before Application.Run so that exceptions from the form's message loop
            // reach the handler.
            Application.ThreadException += HandleThreadError;
            Application.Run(new ManageApplicationsFrm());
        }

        /// <summary>
        /// The report is appended to unhandled.txt relative to the current working directory, so it
        /// accumulates across runs. If writing fails, a message box shows the report with the write
        /// error. If the runtime is terminating, the report is also shown in a message box, so both
        /// boxes can appear.
        /// </summary>
        static void myCurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string messageToWrite = string.Empty;
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                messageToWrite = "++++++++++++++++++++++++++++UNHANDELD EXCEPTION++++++++++++++++++++++++++++++++++++++++++++\r\n";
                messageToWrite += "" + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + Environment.NewLine;
                messageToWrite += string.Format("CLS Terminating = {0}{1}", e.IsTerminating, Environment.NewLine);
                messageToWrite += "------------------------------------------------------------------------------------------\r\n";
                messageToWrite += "Exception:\r\n";
                messageToWrite += string.Format("Message: {0}{1}", ex.Message, Environment.NewLine);
                messageToWrite += string.Format("Source:  {0}{1}", ex.Source, Environment.NewLine);
                messageToWrite += string.Format("StackTrace:  {0}{1}", ex.StackTrace, Environment.NewLine);
                messageToWrite += "==========================================================================================\r\n";
                messageToWrite += "Innerexception Message: \r\n";
                // Only one level of inner exception is reported.
                if (ex.InnerException != null)
                {
                    messageToWrite += "" + ex.InnerException.Message + Environment.NewLine;
                    messageToWrite += string.Format("Source:  {0}{1}", ex.InnerException.Source, Environment.NewLine);
                    messageToWrite += string.Format("StackTrace:  {0}{1}", ex.InnerException.StackTrace, Environment.NewLine);
                }
                messageToWrite += "==========================================================================================\r\n";

                using (StreamWriter w = new StreamWriter("unhandled.txt", true))
                {
                    w.WriteLine(messageToWrite);
                    w.Flush();
                    w.Close();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("{0} additional problem: {1}", messageToWrite, ex.Message));
            }
            finally
            {
                if (e.IsTerminating)
                {
                    System.Windows.Forms.MessageBox.Show(messageToWrite);
                }
            }
        }

        /// <summary>
        /// Closes the forms and ends the message loop, so Application.Run in Main returns; the
        /// exception details are not recorded.
        /// </summary>
        static void HandleThreadError(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Application.Exit();
        }
    }
}
