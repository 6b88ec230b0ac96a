/*
 * Starts a Windows Forms application with DevExpress skins and runs the main form RsltMainFrm1. A
 * static constructor hooks unhandled exceptions for the whole AppDomain before Main runs. The
 * handler builds a text report of the exception and its inner exception and appends it to
 * unhandled.txt. The report is also shown in a message box if the runtime is terminating or if
 * writing the report fails.
 */
using System;
using System.Windows.Forms;
using Dravenor.Vuem.ResultantActionsViewer;
using DevExpress.Skins;

namespace Dravenor.Vuem.ResultantActionsViewer
{
    static class Program
    {
        /// <summary>
        /// A static constructor runs before the first static member is used, so the handler is in
        /// place before Main creates any form.
        /// </summary>
        static Program()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(myCurrentDomain_UnhandledException);
        }

        static void myCurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string logText = string.Empty;
            try
            {
                // If a non-Exception object was thrown, this cast throws, and the catch below
                // shows the empty text with that error.
                Exception ex = (Exception)e.ExceptionObject;
                logText = "++++++++++++++++++++++++++++UNHANDELD EXCEPTION++++++++++++++++++++++++++++++++++++++++++++" + "\r\n";
                logText = logText + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff") + Environment.NewLine;
                logText += string.Format("CLS Terminating = {0}{1}", e.IsTerminating, Environment.NewLine);

                logText += "------------------------------------------------------------------------------------------" + "\r\n";
                logText += "Exception:" + "\r\n";
                logText += string.Format("Message: {0}{1}", ex.Message, Environment.NewLine);
                logText += string.Format("Source:  {0}{1}", ex.Source, Environment.NewLine);
                logText += string.Format("StackTrace:  {0}{1}", ex.StackTrace, Environment.NewLine);
                logText += "==========================================================================================" + "\r\n";
                logText += "Innerexception Message: " + "\r\n";

                if (ex.InnerException != null)
                {
                    logText = logText + ex.InnerException.Message + Environment.NewLine;
                    logText += string.Format("Source:  {0}{1}", ex.InnerException.Source, Environment.NewLine);
                    logText += string.Format("StackTrace:  {0}{1}", ex.InnerException.StackTrace, Environment.NewLine);
                }

                logText += "==========================================================================================" + "\r\n";
                // The relative path resolves against the current working directory, and append
                // mode makes reports pile up across runs.
                using (System.IO.StreamWriter w = new System.IO.StreamWriter("unhandled.txt", true))
                {
                    w.WriteLine(logText);
                    w.Flush();
                    w.Close();
                }
            }
            catch (Exception exc)
            {
                // Shows whatever report text was built before the failure, together with the
                // secondary error's message.
                MessageBox.Show(string.Format("{0} additional problem: {1}", logText, exc.Message));
            }

            finally
            {
                // Runs whether or not the write succeeded, so a failed write while terminating
                // produces two message boxes.
                if (e.IsTerminating == true)
                    MessageBox.Show(logText);
            }
        }

        static void HandleThreadError(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // Ends the application on any thread exception passed in, without logging it.
            Application.Exit();
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Skin registration and form skinning are set up before the main form is created
            // below.
            DevExpress.UserSkins.BonusSkins.Register();
            DevExpress.Skins.SkinManager.EnableFormSkins();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main form closes.
            Application.Run(new RsltMainFrm1());
        }
    }
}
