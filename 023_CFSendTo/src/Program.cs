namespace CFSendTo
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Text;
  using IWshRuntimeLibrary;
  using CFSendTo.Properties;
  using Microsoft.Win32;

  /// <summary>
  /// Wrapper for sending files to the file transfer plugin.
  /// </summary>
  public class Program
  {
    /// <summary>
    /// Parts of the manual installation process.
    /// The name of this executable and the icon for its link.
    /// </summary>
    private const string SendToFileName = "CFSendTo.exe";

    private const string IconFileName = "logo.ico";

    /// <summary>
    /// Marker file used by the plugin to determine whether send-to has been used.
    /// </summary>
    private const string MarkerFilePath = "Obrotro\\Obrotro Files for Outlook";

    private const string MarkerFileName = "marker.dat";
    private const int ProcessCloseWaitTime = 5000;

    /// <summary>
    /// Files inside a sent folder that are never listed for attachment.
    /// </summary>
    private static readonly string[] ExcludedFiles = new string[] { ".syncdb" };

    /// <summary>
    /// Main application entry-point, called by the OS.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
      try
      {
        // "/i" and "/u" count only as the sole argument, and "/w" needs exactly one pid after it.
        // Any other argument list is treated as paths to send.
        if (args.Length == 1 && args[0] == "/i")
          
          Install();
          
        else
            if (args.Length == 1 && args[0] == "/u")
                Uninstall();
              else
                if (args.Length == 2 && args[0] == "/w")
                {
                    Wait(args[1]);
                }
                else
                    Send(args);
      }
      catch
      {
        // Any exception from the chosen action ends the process with exit code 1. Otherwise it
        // exits with 0.
        Environment.Exit(1);
      }

      Environment.Exit(0);
    }

    private static void Wait(string pidString)
    {
      Int32 pid = 0;
      // A pid that does not parse skips waiting, but mailto is still opened.
      if (Int32.TryParse(pidString, out pid))
      {
        try
        {
          using (Process proc = Process.GetProcessById(pid))
          {
            if (proc != null)
            {
                  // The wait lasts at most five seconds. Mail opens after that whether or not the
                  // process has exited.
                  proc.WaitForExit(ProcessCloseWaitTime);
            }
          }
        }
        catch
        {
            //  it could already be closed?  Dunno.
        }
      }

      Process.Start("mailto:");
    }

    static string GetShortName(string localPath)
    {
        StringBuilder apiPathBuffer = new StringBuilder();
        // Called first with a zero-length buffer so the API returns the size it needs, including
        // the terminating null. A zero result means conversion failed, and the path is then
        // returned unchanged.
        uint apiPathLength = UnsafeNativeMethods.GetShortPathNameW(localPath, apiPathBuffer, 0);

        if (apiPathLength > 0)
        {
            // The buffer capacity is set to that size before the second call fills it.
            apiPathBuffer.Capacity = (int)apiPathLength;
            apiPathLength = UnsafeNativeMethods.GetShortPathNameW(localPath, apiPathBuffer, apiPathLength);
            localPath = apiPathBuffer.ToString();
        }

        return localPath;
    }
    private static void Install()
    {
      Console.WriteLine(Resources.installing);

      string sendToFolder = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
      Console.WriteLine(Resources.got_sendto_dir + " " + sendToFolder);

      // Get where this exe lives.
      string exeDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

      // Construct the path to of the shortcut we want to create.
      string linkPath = Path.Combine(sendToFolder, Resources.Mail_recipient_with_ObrotroFiles_lnk);
      Console.WriteLine(Resources.installing_to + " " + linkPath);

      IWshRuntimeLibrary.IWshShortcut link = (IWshRuntimeLibrary.IWshShortcut)(new WshShell().CreateShortcut(linkPath));
      link.TargetPath = Path.Combine(exeDirectory, SendToFileName);
      link.Description = Resources.E_mail_using_Obrotro_Files;
      link.IconLocation = Path.Combine(exeDirectory, IconFileName);
      try
      {
        link.Save();
    }
      catch
      {
          // If saving fails, the same shortcut is rebuilt under the short 8.3 form of the SendTo
          // folder and saved again. A failure here is not caught, so Main exits with code 1.
          linkPath = Path.Combine(GetShortName(sendToFolder), Resources.Mail_recipient_with_ObrotroFiles_lnk);
          link = (IWshRuntimeLibrary.IWshShortcut)(new WshShell().CreateShortcut(linkPath));
          link.TargetPath = Path.Combine(exeDirectory, SendToFileName);
          link.Description = Resources.E_mail_using_Obrotro_Files;
          link.IconLocation = Path.Combine(exeDirectory, IconFileName);
          link.Save();
      }
    }

    private static void Uninstall()
    {
      // Construct the path to of the uninstall shortcut.
      string sendToFolder = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);

      string linkPath = Path.Combine(sendToFolder, Resources.Mail_recipient_with_ObrotroFiles_lnk);
      if (System.IO.File.Exists(linkPath))
      {
          System.IO.File.Delete(linkPath);
      }
      else
      {
          // This mirrors Install. If the shortcut is not under the long SendTo path, the short
          // form is tried, and nothing is deleted when neither exists.
          linkPath = Path.Combine(GetShortName(sendToFolder), Resources.Mail_recipient_with_ObrotroFiles_lnk);
          if (System.IO.File.Exists(linkPath))
          {
              System.IO.File.Delete(linkPath);
          }
      }
    }

    /// <summary>
    /// Hands off the list of filepaths supplied as the commandline arguments to the plugin
    /// mailto: process for handling.  A marker file is created to indicate that filepaths should
    /// be examined when the mailto: process is executed.
    /// </summary>
    /// 
    /// <param name="args"> The filepaths.</param>
    private static void Send(string[] args)
    {
        string markerFolder = System.IO.Path.Combine(
            Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                MarkerFilePath);
        // CreateDirectory makes any missing parent folders and does nothing if the folder already
        // exists.
        System.IO.Directory.CreateDirectory(markerFolder);               

        string markerFile = System.IO.Path.Combine(markerFolder, MarkerFileName);

      if (System.IO.File.Exists(markerFile))
        System.IO.File.Delete(markerFile);

      // OpenOrCreate does not truncate, so the marker is deleted first. Otherwise a shorter list
      // would leave stale paths from an earlier send at the end of the file.
      using (StreamWriter writer = new StreamWriter(System.IO.File.Open(markerFile,
                FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write)))
      {
        // Write filepaths, one per line.
        foreach (string path in args)
        {
            // Arguments that are neither an existing file nor an existing folder are dropped
            // silently. With no usable arguments, the marker is empty and mailto still opens.
            if (System.IO.File.Exists(path))
            {
                writer.WriteLine(path);
            }
            else if (System.IO.Directory.Exists(path))
            {
                // Only files directly inside the folder are listed. Subfolders are not descended
                // into.
                string[] directoryFiles = Directory.GetFiles(path);
                foreach (string file in directoryFiles)
                {
                    string fileName = Path.GetFileName(file) ?? "";
                    // Names are lowercased so that, for example, ".SyncDB" still matches the
                    // lowercase entry in ExcludedFiles. The match is on the whole file name, not
                    // an extension.
                    fileName = fileName.ToLowerInvariant();
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        if (!ExcludedFiles.Contains(fileName))
                        {
                            writer.WriteLine(file);
                        }
                    }
                }
            }
        }

      // Done writing.
      }

      // Hand off to the plugin.  When this process completes, the plugin will detect the
      // marker file and do the actual attachment creation.
      Process.Start("mailto:");
    }

    /// <summary>
    /// P/Invoke definitions of native methods.
    /// </summary>
    internal static class UnsafeNativeMethods
    {
        /// <summary>
        /// Converts a long local path to its short 8.3 form.
        /// </summary>
        /// <param name="lpszLongPath">long path to convert</param>
        /// <param name="lpszShortPath">StringBuilder holder for converted path</param>
        /// <param name="cchBuffer">Size of the output buffer</param>
        /// <returns>A value greater than zero if the conversion succeeded.</returns>
        [DllImport("Kernel32.dll", EntryPoint = "GetShortPathNameW", CharSet = CharSet.Unicode)]
        public static extern uint GetShortPathNameW(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);
    }
  }
}
