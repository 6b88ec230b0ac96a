/*
 * A ribbon window that shows identity data for a chosen file and runs an external installer in
 * install or uninstall mode. Opening a file asks the policy helper COM object declared here for
 * the file's hash and publisher details and fills the read-only text boxes. The install and
 * uninstall buttons ask for confirmation, then RunInstaller checks registry state to decide
 * whether running the installer is needed at all. If it runs, its exit code picks the message box,
 * and on 0 or 1 RunUpdateCommand runs another process. Progress and errors go to FileLogger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Security.ApplicationId.PolicyManagement.PolicyModel;
using System.Globalization;

public sealed partial class MainForm : DevExpress.XtraBars.Ribbon.RibbonForm
{
    /// <summary>
    /// The form's constructor; all behaviour is reached through the ribbon button handlers wired by
    /// the designer code.
    /// </summary>
    public MainForm()
    {
        // Creates every control and subscribes the open, install and uninstall handlers; the
        // control fields stay null until this has run.
        InitializeComponent();
    }

    /// <summary>
    /// Handles the open-file ribbon button: picks one existing file, then fills the path, hash and
    /// publisher boxes for it.
    /// </summary>
    private void OpenFileButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
        // Only existing paths with valid names can be chosen, and only one file at a time, so
        // FileName below is a single path.
        OpenFileDialog openFileDialog = new OpenFileDialog
        {
            Title = StringDecoder.Decode(2086343986),
            Filter = StringDecoder.Decode(2086344162),
            CheckPathExists = true,
            CheckFileExists = true,
            AddExtension = true,
            Multiselect = false,
            ValidateNames = true
        };

        // The finally disposes the dialog whether the user cancels, the lookups succeed, or
        // hashing throws.
        try
        {
            // Cancelling leaves every text box with its previous contents.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The path is shown before hashing, so if CalculateFileHash throws, the path box
                // shows the new file while the other boxes keep the old file's values.
                filePathTextBox.Text = openFileDialog.FileName;

                // Creating the ComImport class instantiates the COM object named by the class's
                // Guid attribute; one instance serves both calls below.
                AppIdPolicyHelperClass policyHelper = new AppIdPolicyHelperClass();
                // An exception here is not caught in this method; it leaves after the finally
                // block has disposed the dialog.
                byte[] hash = policyHelper.CalculateFileHash(openFileDialog.FileName);
                // The builder starts with a fixed prefix, and each byte is then appended in turn
                // after it.
                StringBuilder hashBuilder = new StringBuilder(StringDecoder.Decode(2086344070));
                foreach (byte hashByte in hash)
                {
                    // Each byte is formatted on its own with the invariant culture, so the text
                    // does not depend on the user's regional settings.
                    hashBuilder.Append(string.Format(CultureInfo.InvariantCulture, StringDecoder.Decode(2086344079), hashByte));
                }
                hashTextBox.Text = hashBuilder.ToString();

                // The publisher lookup has its own try so that a failure there still leaves the
                // hash on screen.
                try
                {
                    string publisher;
                    string productName;
                    string fileName;
                    ulong fileVersion;
                    // The helper returns the values through out parameters in the order file name,
                    // publisher, product name, version; the argument order here maps them onto the
                    // matching locals.
                    policyHelper.CalculateFilePublisher(openFileDialog.FileName, out fileName, out publisher, out productName, out fileVersion);
                    fileNameTextBox.Text = fileName;
                    publisherTextBox.Text = publisher;
                    productTextBox.Text = productName;
                    // The 64-bit version value goes through FileVersion, and its ToString gives
                    // the displayed text.
                    fileVersionTextBox.Text = new FileVersion(fileVersion).ToString();
                }
                catch (Exception)
                {
                    // On any publisher failure all four detail boxes get the same fallback text,
                    // while the path and hash boxes keep this file's values.
                    fileNameTextBox.Text = publisherTextBox.Text = productTextBox.Text = fileVersionTextBox.Text = StringDecoder.Decode(2086344088);
                }
            }
        }
        finally
        {
            if (openFileDialog != null)
            {
                openFileDialog.Dispose();
            }
        }
    }

    /// <summary>
    /// A COM dual interface declaration. With ComImport the order of members sets the call slots,
    /// so reordering, inserting or removing members would route calls to the wrong native methods;
    /// DispId 1 to 14 cover late-bound access.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable), Guid("D500522D-465B-4C83-8008-00C4EC90A859")]
    public interface IPolicyHelper
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")]
        FileType GetFileType([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        string GetFileRuleCollection([In, ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFileExtensions([In, ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType p0);
        /// <summary>
        /// The SAFEARRAY of unsigned bytes is marshalled into a managed byte array.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        byte[] CalculateFileHash([In, MarshalAs(UnmanagedType.BStr)] string p0);
        /// <summary>
        /// The first parameter is the input path; the remaining ones are outputs, with the version
        /// returned as a 64-bit unsigned number.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void CalculateFilePublisher([In, MarshalAs(UnmanagedType.BStr)] string p0, [Out, MarshalAs(UnmanagedType.BStr)] out string p1, [Out, MarshalAs(UnmanagedType.BStr)] out string p2, [Out, MarshalAs(UnmanagedType.BStr)] out string p3, out ulong p4);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        string NormalizeFilePath([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string EncodeFilePublisherInformation([In, MarshalAs(UnmanagedType.BStr)] string p0, [In] int p1);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(8)]
        string DecodeFilePublisherInformation([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        string CompileRule([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        void CalculateAppxFilePublisher([In, MarshalAs(UnmanagedType.BStr)] string p0, [Out, MarshalAs(UnmanagedType.BStr)] out string p1, [Out, MarshalAs(UnmanagedType.BStr)] out string p2, [Out, MarshalAs(UnmanagedType.BStr)] out string p3, out ulong p4);
        /// <summary>
        /// FindPackages, GetNextPackageInfo and ClosePackageHandle share an int handle: the first
        /// hands it out, the second takes it in, the third takes it back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        void FindPackages(out int p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        void GetNextPackageInfo([In] int p0, [Out, MarshalAs(UnmanagedType.BStr)] out string p1, [Out, MarshalAs(UnmanagedType.BStr)] out string p2, out ulong p3, [Out, MarshalAs(UnmanagedType.BStr)] out string p4, [Out, MarshalAs(UnmanagedType.BStr)] out string p5, [Out, MarshalAs(UnmanagedType.BStr)] out string p6);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        void ClosePackageHandle([In] int p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        uint GetImmersiveBackgroundColor();
    }

    /// <summary>
    /// The coclass whose Guid is the CLSID used by new; each extern InternalCall method is
    /// forwarded to the COM object through the runtime wrapper, and the signatures mirror
    /// IPolicyHelper so that the same marshalling applies.
    /// </summary>
    [ComImport, ClassInterface(ClassInterfaceType.None), Guid("0AEA3667-1039-43FF-8D21-B1A162090671"), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public sealed class AppIdPolicyHelperClass : IAppIdPolicyBase, IPolicyHelper
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        [return: ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")]
        public extern FileType GetFileType([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern string GetFileRuleCollection([In, ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType p0);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern string GetFileExtensions([In, ComAliasName("Microsoft.Security.ApplicationId.PolicyManagement.PolicyEngine.FILE_TYPE")] FileType p0);
        /// <summary>
        /// The same byte-array marshalling as the interface's CalculateFileHash; this is the
        /// overload OpenFileButton_ItemClick actually calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
        public extern byte[] CalculateFileHash([In, MarshalAs(UnmanagedType.BStr)] string p0);
        /// <summary>
        /// Matches the interface's out-parameter layout, and the file-open handler depends on it.
        /// </summary>
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        public extern void CalculateFilePublisher([In, MarshalAs(UnmanagedType.BStr)] string p0, [MarshalAs(UnmanagedType.BStr), Out] out string p1, [MarshalAs(UnmanagedType.BStr), Out] out string p2, [MarshalAs(UnmanagedType.BStr), Out] out string p3, out ulong p4);
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern string NormalizeFilePath([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
        public extern string EncodeFilePublisherInformation([In, MarshalAs(UnmanagedType.BStr)] string p0, [In] int p1);
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
        public extern string DecodeFilePublisherInformation([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public extern string CompileRule([In, MarshalAs(UnmanagedType.BStr)] string p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        public extern void CalculateAppxFilePublisher([In, MarshalAs(UnmanagedType.BStr)] string p0, [Out, MarshalAs(UnmanagedType.BStr)] out string p1, [Out, MarshalAs(UnmanagedType.BStr)] out string p2, [Out, MarshalAs(UnmanagedType.BStr)] out string p3, out ulong p4);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(11)]
        public extern void FindPackages(out int p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(12)]
        public extern void GetNextPackageInfo([In] int p0, [Out, MarshalAs(UnmanagedType.BStr)] out string p1, [MarshalAs(UnmanagedType.BStr), Out] out string p2, out ulong p3, [MarshalAs(UnmanagedType.BStr), Out] out string p4, [MarshalAs(UnmanagedType.BStr), Out] out string p5, [Out, MarshalAs(UnmanagedType.BStr)] out string p6);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        public extern void ClosePackageHandle([In] int p0);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(14)]
        public extern uint GetImmersiveBackgroundColor();
    }

    /// <summary>
    /// Tests whether a key under HKEY_LOCAL_MACHINE can be opened read-only; it never throws.
    /// </summary>
    public static bool RegistryKeyExists(string keyPath)
    {
        // A null or empty path counts as missing rather than meaning the hive root.
        if (string.IsNullOrEmpty(keyPath))
        {
            return false;
        }

        try
        {
            // OpenSubKey returns null when the key is missing; the using block releases the handle
            // on both return paths.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key == null)
                {
                    return false;
                }

                return true;
            }
        }
        catch
        {
            // Any failure, such as being refused access, is reported as "does not exist" without
            // logging, so a key the process cannot read looks the same as a missing key.
            return false;
        }
    }

    /// <summary>
    /// Reports whether a named value is present under an HKEY_LOCAL_MACHINE key; it returns false
    /// when the key is missing and when any error occurs.
    /// </summary>
    private bool RegistryValueExists(string keyPath, string valueName)
    {
        try
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (key == null)
                {
                    return false;
                }

                // Enumerable.Contains compares with the default string comparer, which is ordinal
                // and case-sensitive, so valueName has to match the stored name's case exactly.
                if (key.GetValueNames().Contains(valueName))
                {
                    return true;
                }

                return false;
            }
        }
        catch (Exception ex)
        {
            // Unlike RegistryKeyExists, failures here are logged before false is returned.
            FileLogger.LogException(StringDecoder.Decode(2086343777) + ex.ToString(), StringDecoder.Decode(2086343765));
            return false;
        }
    }

    /// <summary>
    /// Starts a fixed command with fixed arguments, waits for it, and returns its exit code, or -1
    /// if starting or waiting throws; callers treat any non-zero value as failure.
    /// </summary>
    private int RunUpdateCommand()
    {
        try
        {
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = StringDecoder.Decode(2086343735),
                    Arguments = StringDecoder.Decode(2086343741),
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            process.Start();
            // The call blocks the UI thread until the command ends, so the form does not respond
            // in the meantime.
            process.WaitForExit();
            FileLogger.LogInfo(string.Format(StringDecoder.Decode(2086343710), process.ExitCode), StringDecoder.Decode(2086343873));
            // ExitCode is read only after WaitForExit, when it is available.
            return process.ExitCode;
        }
        catch (Exception ex)
        {
            FileLogger.LogException(StringDecoder.Decode(2086343893) + ex.ToString(), StringDecoder.Decode(2086343873));
            return -1;
        }
    }

    /// <summary>
    /// Finds the folder that holds the installer: a registry value first, then the folder of the
    /// running assembly.
    /// </summary>
    private string GetInstallDirectory()
    {
        // The key is opened read-only under HKEY_LOCAL_MACHINE.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StringDecoder.Decode(2086343812), false))
        {
            if (key != null)
            {
                // The cast throws if the value exists but is not a string; RunInstaller's catch
                // then handles it.
                string installDirectory = (string)key.GetValue(StringDecoder.Decode(2086344515));
                // A missing value (null) or an empty string both lead to the fallback below.
                if (!string.IsNullOrEmpty(installDirectory))
                {
                    return installDirectory;
                }
            }
        }

        // CodeBase is a file URI; Uri.LocalPath turns it into a normal path, and GetDirectoryName
        // strips the file name.
        return Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
    }

    /// <summary>
    /// Runs the installer in install mode (true) or uninstall mode (false). It first checks the
    /// registry to see if the run is needed, then maps the installer's exit code to a message.
    /// Every exception is shown as an error box and logged.
    /// </summary>
    private void RunInstaller(bool install)
    {
        try
        {
            string installerPath = Path.Combine(GetInstallDirectory(), StringDecoder.Decode(2086344535));
            // Stays true unless a registry check below finds that the requested change is already
            // in place.
            bool shouldRun = true;

            List<string> arguments = new List<string>();
            // A base argument every run gets; install runs may append one more.
            arguments.Add(StringDecoder.Decode(2086344507));
            if (install)
            {
                // On a 64-bit OS two keys are checked, and on a 32-bit OS only the first of them.
                if (Environment.Is64BitOperatingSystem)
                {
                    // The install is skipped only when both value names exist under both keys. For
                    // example, if the first key has both values but the second lacks one, the
                    // chain is false and the installer runs with the extra argument.
                    if (RegistryValueExists(StringDecoder.Decode(2086344454), StringDecoder.Decode(2086344698))
                        && RegistryValueExists(StringDecoder.Decode(2086344454), StringDecoder.Decode(2086344649))
                        && RegistryValueExists(StringDecoder.Decode(2086344660), StringDecoder.Decode(2086344698))
                        && RegistryValueExists(StringDecoder.Decode(2086344660), StringDecoder.Decode(2086344649)))
                    {
                        FileLogger.LogInfo(StringDecoder.Decode(2086344596), StringDecoder.Decode(2086344226));
                        shouldRun = false;
                    }
                    else
                    {
                        // The extra argument is added only in install mode when the check fails;
                        // uninstall runs pass just the base argument.
                        arguments.Add(StringDecoder.Decode(2086344196));
                    }
                }
                else
                {
                    // The 32-bit rule: both values under the first key alone are enough to skip.
                    if (RegistryValueExists(StringDecoder.Decode(2086344454), StringDecoder.Decode(2086344698)) && RegistryValueExists(StringDecoder.Decode(2086344454), StringDecoder.Decode(2086344649)))
                    {
                        FileLogger.LogInfo(StringDecoder.Decode(2086344205), StringDecoder.Decode(2086344226));
                        shouldRun = false;
                    }
                    else
                    {
                        arguments.Add(StringDecoder.Decode(2086344196));
                    }
                }
            }
            else
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    // Uninstall is skipped on 64-bit only when neither key exists; if either one
                    // is present, the installer runs.
                    if (!RegistryKeyExists(StringDecoder.Decode(2086344454)) && !RegistryKeyExists(StringDecoder.Decode(2086344660)))
                    {
                        FileLogger.LogInfo(StringDecoder.Decode(2086344408), StringDecoder.Decode(2086344226));
                        shouldRun = false;
                    }
                }
                else
                {
                    // On 32-bit only the first key matters for uninstall.
                    if (!RegistryKeyExists(StringDecoder.Decode(2086344454)))
                    {
                        FileLogger.LogInfo(StringDecoder.Decode(2086344408), StringDecoder.Decode(2086344226));
                        shouldRun = false;
                    }
                }
            }

            // Both skip paths end here with the same warning box and no process started; the -5
            // exit code below shows this same text.
            if (!shouldRun)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086343030), StringDecoder.Decode(2086342927), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The arguments are joined with a fixed separator into one command line, in the order
            // they were added.
            string argumentLine = string.Join(StringDecoder.Decode(2086342937), arguments);

            FileLogger.LogInfo(StringDecoder.Decode(2086343137) + installerPath + StringDecoder.Decode(2086343116) + argumentLine, StringDecoder.Decode(2086344226));

            // UseShellExecute must be false for RedirectStandardOutput to work, and that lets the
            // installer's console output be logged.
            Process installerProcess = new Process
            {
                StartInfo =
                new ProcessStartInfo
                {
                    FileName = installerPath,
                    Arguments = argumentLine,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };

            installerProcess.Start();
            // Output is read to the end before WaitForExit; waiting first could block forever once
            // the child fills the pipe buffer.
            string output = installerProcess.StandardOutput.ReadToEnd();
            installerProcess.WaitForExit();

            FileLogger.LogInfo(string.Format(StringDecoder.Decode(2086343076), installerProcess.ExitCode), StringDecoder.Decode(2086344226));
            FileLogger.LogInfo(StringDecoder.Decode(2086343067) + output, StringDecoder.Decode(2086344226));

            // Exit codes 0 and 1 both end in RunUpdateCommand, and -7, -6, -5 and -4 each have
            // their own message. Any other code gets the same generic error box as an exception.
            int exitCode = installerProcess.ExitCode;
            switch (exitCode)
            {
                case 1:
                    {
                        // The action word inserted into the message depends on the mode.
                        string failedAction = install ? StringDecoder.Decode(2086342742) : StringDecoder.Decode(2086342724);
                        DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086342691) + failedAction + StringDecoder.Decode(2086342710), StringDecoder.Decode(2086343544),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Even after this failure message the follow-up command runs; if it
                        // returns non-zero, including -1 when it could not start, one more error
                        // box appears.
                        if (RunUpdateCommand() != 0)
                        {
                            DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086343507), StringDecoder.Decode(2086343447),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    break;
                case 0:
                    {
                        // Success uses a different pair of action words, placed into the
                        // completion message.
                        string completedAction = install ? StringDecoder.Decode(2086343675) : StringDecoder.Decode(2086343656);
                        DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086343621) + completedAction + StringDecoder.Decode(2086343610), StringDecoder.Decode(2086343277),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // The same follow-up command and failure box as the exit-code 1 path.
                        if (RunUpdateCommand() != 0)
                        {
                            DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086343507), StringDecoder.Decode(2086343447),
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    break;
                // The codes -7 to -4 each map to a fixed message with no follow-up command.
                case -7:
                    DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086343240), StringDecoder.Decode(2086343189),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case -6:
                    DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086343410), StringDecoder.Decode(2086343544),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                // Shows the same warning as the registry pre-check skip.
                case -5:
                    DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086343030), StringDecoder.Decode(2086342927),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case -4:
                    DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086346104), StringDecoder.Decode(2086346219),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // Codes not listed, for example 2 or -1, share the generic error shown by the
                // catch block.
                default:
                    DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086346185), StringDecoder.Decode(2086345809),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }
        catch (Exception ex)
        {
            // The user sees the generic error, and the full exception text goes only to the log.
            DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086346185), StringDecoder.Decode(2086345809),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            FileLogger.LogException(StringDecoder.Decode(2086345821) + ex.ToString(), StringDecoder.Decode(2086344226));
        }
    }

    /// <summary>
    /// Install button handler: it runs the installer in install mode after a Yes/No confirmation.
    /// </summary>
    private void InstallButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
        // Only an explicit No stops the run; any other result goes on to RunInstaller.
        if (DialogResult.No == DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086345756), StringDecoder.Decode(2086345872), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
        {
            return;
        }

        RunInstaller(true);
    }

    /// <summary>
    /// Uninstall button handler: it mirrors the install handler with its own prompt and caption.
    /// </summary>
    private void UninstallButton_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e)
    {
        if (DialogResult.No == DevExpress.XtraEditors.XtraMessageBox.Show(StringDecoder.Decode(2086346619), StringDecoder.Decode(2086346732), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
        {
            return;
        }

        // False selects the uninstall checks, which are based on whether keys exist rather than on
        // value names.
        RunInstaller(false);
    }
}
