/*
 * Starts the printer-management utility as a Windows Forms app with DevExpress form skins and the
 * bonus skin set, then runs ManagePrintersFrm as the main form. Exceptions on the UI thread go to
 * HandleThreadError. It builds a timestamped report, appends it to unhandled.txt in the working
 * directory, shows the report in a message box and exits the application.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Dravenor.Vuem.PrintersManagementUtility
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            DevExpress.Skins.SkinManager.EnableFormSkins();
            DevExpress.UserSkins.BonusSkins.Register();
            // This must come before any window is created, and Application.Run below creates the
            // first one.
            Application.SetCompatibleTextRenderingDefault(false);
            // Subscribed before Application.Run so that exceptions from the form's message loop
            // reach HandleThreadError instead of the default WinForms dialog.
            Application.ThreadException += new ThreadExceptionEventHandler(HandleThreadError);
            Application.Run( new ManagePrintersFrm());
        }
        /// <summary>
        /// Not subscribed in Main; also called from HandleThreadError to record UI-thread
        /// exceptions.
        /// </summary>
        static void myCurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string strMessage = string.Empty;
            try
            {
                // When called from HandleThreadError this is always the caught thread exception,
                // so the cast succeeds.
                Exception ex = (Exception)e.ExceptionObject;
                strMessage = "++++++++++++++++++++++++++++UNHANDELD EXCEPTION++++++++++++++++++++++++++++++++++++++++++++\r\n";
                strMessage += System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + Environment.NewLine;
                strMessage += string.Format("CLS Terminating = {0}{1}", e.IsTerminating, Environment.NewLine);
                strMessage += "------------------------------------------------------------------------------------------\r\n";
                strMessage += "Exception:\r\n";
                strMessage += string.Format("Message: {0}{1}", ex.Message, Environment.NewLine);
                strMessage += string.Format("Source:  {0}{1}", ex.Source, Environment.NewLine);
                strMessage += string.Format("StackTrace:  {0}{1}", ex.StackTrace, Environment.NewLine);
                strMessage += "==========================================================================================\r\n";
                strMessage += "Innerexception Message: \r\n";
                // Only one inner level is reported, and deeper inner exceptions are not walked.
                if (ex.InnerException != null)
                {
                    strMessage += ex.InnerException.Message + Environment.NewLine;
                    strMessage += string.Format("Source:  {0}{1}", ex.InnerException.Source, Environment.NewLine);
                    strMessage += string.Format("StackTrace:  {0}{1}", ex.InnerException.StackTrace, Environment.NewLine);
                }
                strMessage += "==========================================================================================\r\n";
                // The true argument appends, so reports from repeated crashes pile up in one file.
                // The path is relative to the current working directory.
                using (var writer = new StreamWriter("unhandled.txt", true))
                {
                    writer.WriteLine(strMessage);
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception exc)
            {
                // If building or writing the report fails, the partial report and the write error
                // are shown instead.
                MessageBox.Show(string.Format("{0} additional problem: {1}", strMessage, exc.Message));
            }
            finally
            {
                // HandleThreadError always passes true here, so the report is always shown. After
                // a write failure this means a second message box.
                if (e.IsTerminating)
                {
                    MessageBox.Show(strMessage);                  
                }
            }
        }

        static void HandleThreadError(object sender, ThreadExceptionEventArgs e)
        {
            // Any UI-thread exception is logged and shown, then the application closes.
            myCurrentDomain_UnhandledException(sender, new UnhandledExceptionEventArgs(e.Exception, true));
            Application.Exit();
        }
    }
}
