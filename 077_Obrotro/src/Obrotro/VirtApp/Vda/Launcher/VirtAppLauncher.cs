/*
 * Starts a packaged application for the user. It reads the launcher arguments and picks a
 * launching mode: single admin App-V, MSIX or AppAttach from the registry policies, or dual admin
 * App-V from the command line. It then makes sure the package is present and published, works out
 * what to run, and starts it through PowerShell. Main shows a WPF progress window, and
 * BackGroundWorkerThread runs Initialise, Sync, Setup and Launch in that order, each filling the
 * same LaunchingDetails. Setup resolves nothing unless Sync set SyncCompleted. All PowerShell work
 * goes through RunScript, and the window is touched only through the dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using Obrotro.PZ.PowerShellManager;
using Obrotro.VirtApp.Studio.PowerShellManager;
using Obrotro.VirtApp.Vda.Common;
using Microsoft.Win32;


namespace Obrotro.VirtApp.Vda.Launcher
{
    /// <summary>
    /// VirtApp Launcher
    /// </summary>
    /// <remarks>
    /// This is the heart of the vHost solution, this will be invoked by the broker when the users requests an app
    ///
    ///
    /// Launcher Workflow
    ///  |
    /// 4a Initialise the object.
    ///  |
    /// 4c Disable old isolation groups
    ///  |
    /// 4d Do a powershell call to start the App
    ///  |
    /// 4e And then Exit the App
    /// </remarks>
    public static class VirtAppLauncher
    {
        /// <summary>
        /// The root key in the registry where Xenapp policies will be set.
        /// </summary>
        public const String ObrotroGroupPolicyKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Obrotro";

        /// <summary>
        /// The sub key where the application library details are stored in the registry.
        /// </summary>
        public const String ApplicationLibraryPolicySubkey = @"AppLibrary";

        /// <summary>
        /// The subkey where the application start details are stored in the registry.
        /// </summary>
        public const String ApplicationStartDetiailsPolicyValue = @"ApplicationStartDetails";

        /// <summary>
        /// The separator character used in application start details.
        /// </summary>
        public const char ApplicationStartDetailsPolicyElementSeparator = ';';

        /// <summary>
        /// The subkey where the isolation group details are stored in the registry.
        /// </summary>
        public const String IsolationGroupDetailsPolicyValue = @"IsolationGroup";

        /// <summary>
        /// The separator character used in the isolation group details.
        /// </summary>
        public const char IsolationGroupDetailsPolicyElementSeparator = ';';

        /// <summary>
        /// The subkey where the Msix package application start details are stored in the registry.
        /// </summary>
        public const String MsixStartDetiailsPolicyValue = @"MsixStartDetails";

        /// <summary>
        /// The separator character used in the msix applications start details.
        /// </summary>
        public const char MsixStartDetailsPolicyElementSeparator = ';';

        /// <summary>
        /// The subkey where the AppAttach package application start details are stored in the registry.
        /// </summary>
        public const String AppAttachStartDetiailsPolicyValue = @"AppAttachStartDetails";

        /// <summary>
        /// The separator character used in the AppAtach applications start details.
        /// </summary>
        public const char AppAttachStartDetailsPolicyElementSeparator = ';';

        /// <summary>
        /// The root key in the registry for dual admin app-v based applications.
        /// </summary>
        public const String DualAdminAppVPolicySubkey = @"AppV";

        /// <summary>
        /// The value under the root key that specifies the appv servers.
        /// </summary>
        public const String DualAdminAppVPolicyValue = @"AppVServers";

        /// <summary>
        /// The separator character used in the appv servers value.
        /// </summary>
        public const char DualAdminAppVPolicyElementSeperator = ';';

        /// <summary>
        /// The separator character used in the appv servers value.
        /// </summary>
        public const char DualAdminPlainTextParemeterSeparator = '|';

        /// <summary>
        /// The same hash kind is passed to both HashCalculator.FindMatch calls. One call matches
        /// the hashed server field of a hashed command line against the configured publishing
        /// servers. The other matches the dual admin application identifier against the manifest
        /// application ids in Setup.
        /// </summary>
        private const Obrotro.VirtApp.Studio.PowerShellManager.HashType hashType = Studio.PowerShellManager.HashType.AppName;

        /// <summary>
        /// This is how many fixed-width hashed fields ConvertHashedCmdLineToStartDetails cuts from
        /// the front of a hashed command line. The plain-text tail starts at twice the padded field
        /// width.
        /// </summary>
        private const int DualAdminHashedParameterCount = 2;
        /// <summary>
        /// This is the split limit for the plain-text tail of a hashed command line. Split returns
        /// at most three pieces, so any further '|' characters stay inside the third piece rather
        /// than making more parts.
        /// </summary>
        private const int DualAdminPlainTextParameterCount = 3;
        /// <summary>
        /// Both helpers get the out-parameter overload of RunScript. Their PowerShell calls are
        /// therefore built the same way as the launcher's own, with the AppVClient module imported
        /// and error records turned into exceptions.
        /// </summary>
        private static readonly SingleAdminHelper SingleAdminHelper = new SingleAdminHelper(RunScript);
        private static readonly IsolationGroupHelper IsolationGroupHelper = new IsolationGroupHelper(RunScript);
        /// <summary>
        /// Main sets these once and the worker and error paths read them. The window is owned by
        /// the UI thread, so every change made from the background worker is posted through
        /// Application.Current.Dispatcher.
        /// </summary>
        private static App _app;
        private static LauncherProgressWindow _mainWindow;

        /// <summary>
        /// This adapter matches the delegate shape the helpers expect. The list it hands back is
        /// always new and empty, because the inner RunScript reports failures by throwing
        /// PowerShellExecutionFailedException rather than by returning error text.
        /// </summary>
        private static Collection<PSObject> RunScript(string script, out List<string> encounteredErrorsInPipeline)
        {
            encounteredErrorsInPipeline = new List<string>();
            return RunScript(script);
        }

        /// <summary>
        /// WPF needs a single-threaded apartment on the thread that creates its windows and runs
        /// the dispatcher loop, which is why Main carries this attribute.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Anything thrown while building or running the window lands in the catch below. The
            // catch hides the window, logs the failure, shows a native error dialog and then
            // closes the window. It does not rethrow, so the end-of-program message is still
            // logged.
            try
            {
                //retrieving temp folder of the current user
                FileLogger.ChangeLoggingDirectory("USERTEMP");

                Logger.LogMessage("Start of program");
                _app = new App();
                // The launcher arguments are given to the progress window as it is created.
                // _app.Run blocks until the dispatcher loop ends, so the using block disposes the
                // window only after the application has stopped running.
                using (_mainWindow = new LauncherProgressWindow(args))
                {
                    _app.MainWindow = _mainWindow;
                    _app.MainWindow.Show();
                    _app.Run();
                }
            }
            catch (Exception e)
            {
                // ReSharper disable once EmptyGeneralCatchClause
                try
                {
                    // Hiding first keeps the progress window from staying over the error dialog.
                    // The empty catch absorbs failures such as Application.Current or _mainWindow
                    // still being null when the crash happened before they were set.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            _mainWindow.Hide();
                        }
                    ));
                }
                catch (Exception)
                {
                }

                // The message and stack trace are sent to the concurrent log destination as well,
                // so a failed start can be traced from the log named in the dialog text.
                Logger.LogMessage(String.Format(CultureInfo.InvariantCulture, "App launch failed:{0}/n{1}", e.Message, e.StackTrace), logToConcurrentDestination: true);
                NativeMethods.ShowErrorDialog(Resource.IDS_NAME_PRODUCT,
                    Resource.IDS_ERR_LAUNCHAPP,
                    Resource.IDS_MSG_SEE_LOGS);

                // ReSharper disable once EmptyGeneralCatchClause
                try
                {
                    // The window is closed only after the blocking native dialog returns. As with
                    // the hide above, any failure to reach the dispatcher or the window is
                    // ignored.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            _mainWindow.Close();
                        }
                    ));
                }
                catch (Exception)
                {
                }

            }
            Logger.LogMessage("End of program");
        }

        /// <summary>
        /// This is the function that will run the App
        /// </summary>
        /// <remarks>
        /// The sequence is as follows.
        /// 1. Sync, which makes sure the package is added and published for the user.
        /// 2. Setup, which resolves the executable, the working directory and the cmd line arguments.
        /// 3. Finally, the application is started with Start-AppvVirtualProcess or Start-Process.
        /// </remarks>
        public static void BackGroundWorkerThread(object sender, DoWorkEventArgs e)
        {
            Logger.LogEntry();
            EventWaitHandle resultWaitHandle = null;
            try
            {
                // The sender is expected to be the BackgroundWorker that raised DoWork. Its
                // CancellationPending flag is checked before each of the sync, setup and launch
                // steps.
                BackgroundWorker worker = sender as BackgroundWorker;
                // This placeholder is shown in the error dialog title text when Initialise throws
                // before any application name is known.
                var launcherWindowAppName = "Unknown Application";
                // e.Argument is expected to hold the launcher's string array. It is joined with
                // commas here only for the log line; Initialise reads the same array.
                Logger.LogMessage($"RECEIVED THIS COMMANDLINE : {string.Join(",", e.Argument as string[])}");

                try
                {
                    LaunchingDetails launchingDetails = Initialise(e.Argument as string[]);

                    // ApplicationName can still be null at this point, so the identifier stands in
                    // for the window text until Setup has resolved the real name.
                    launcherWindowAppName = launchingDetails.ApplicationWrapper.ApplicationName ?? launchingDetails.ApplicationWrapper.ApplicationIdentifier;
                    Logger.LogMessage($"Setting Window name to: {launcherWindowAppName}");
                    // The worker runs off the UI thread, so window changes are marshalled with
                    // Dispatcher.Invoke. Invoke blocks until the UI thread has applied them, so
                    // the message and title are shown before the next step starts.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            _mainWindow.AppVMessage.Text = Resource.IDS_MSG_APPLAUNCH + " " + launcherWindowAppName;
                        }
                    ));

                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            _mainWindow.Title = launcherWindowAppName;
                        }
                    ));

                    // Each step rechecks cancellation, so a cancel during a long sync skips the
                    // remaining steps. Control still falls through to closing the window at the
                    // end.
                    if (!worker.CancellationPending)
                    {
                        // Sync sets SyncCompleted. Depending on the mode it also fills VersionGuid
                        // or PackageFamilyName, which Setup and Launch need later.
                        Sync(worker, launchingDetails);
                    }

                    if (!worker.CancellationPending)
                    {
                        Logger.LogMessage("Initializing Launcher Object for App-Launch");
                        Setup(worker, launchingDetails);
                        // Setup may have replaced the identifier-based name with the one from the
                        // package data, so the message and title are refreshed with it.
                        launcherWindowAppName = launchingDetails.ApplicationWrapper.ApplicationName;
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            () =>
                            {
                                _mainWindow.AppVMessage.Text = Resource.IDS_MSG_APPLAUNCH + " " + launcherWindowAppName;
                            }
                        ));
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            () =>
                            {
                                _mainWindow.Title = launcherWindowAppName;
                            }
                        ));
                    }
                    if (!worker.CancellationPending)
                    {
                        // Launch only starts the process and returns. The dictionary below adds
                        // the resolved identifiers, path and arguments to the launch log entry.
                        Launch(worker, launchingDetails);
                        var dict = new Dictionary<String, Object>
                            {
                                {"ApplicationIdentifier", launchingDetails.ApplicationWrapper.ApplicationIdentifier},
                                {"AppLibraryid", launchingDetails.ApplicationWrapper.AppLibraryId},
                                {"PackageGuid", launchingDetails.ApplicationWrapper.PackageGuid},
                                {"VersionGuid", launchingDetails.ApplicationWrapper.VersionGuid},
                                {"FullExePath", launchingDetails.ApplicationWrapper.FullExecutablePath},
                                {"CmdLineParameters", launchingDetails.ApplicationWrapper.CmdLineParameters},
                            };

                        Logger.LogMessage(@"Launching the Application", true, dict);
                    }
                }
                catch (SyncFailedException)
                {
                    ShowErrorDialog(Resource.IDS_ERR_LAUNCHAPP + " " + launcherWindowAppName, Resource.IDS_ERR_SYNCFAILED);
                }
                catch (AppVClientNotInstalledException)
                {
                    ShowErrorDialog(Resource.IDS_ERR_LAUNCHAPP + " " + launcherWindowAppName, Resource.IDS_ERR_APPVNOTINSTALLED);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Background thread encountered an exception", ex);
                    ShowErrorDialog(Resource.IDS_ERR_LAUNCHAPP + " " + launcherWindowAppName, string.Empty);
                }


                // This is reached after success and after any handled error alike, so the progress
                // window is closed once the worker's steps are finished.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    () =>
                    {
                        _mainWindow.Close();
                    }
                ));

            }
            finally
            {
                Logger.LogExit();
                resultWaitHandle?.Dispose();
            }
        }

        /// <summary>
        /// Initialise.
        /// </summary>
        /// <remarks>
        /// Any Exception should be handled in the exe itself.
        /// </remarks>
        private static LaunchingDetails Initialise(IEnumerable<string> launcherCmdLineParameters)
        {
            LaunchingDetails launchingDetails = null;
            Guid applicationLibraryId;
            // The first argument decides the path. A GUID is an application library id, looked up
            // in the registry policies. Anything else goes to the dual admin parsing below.
            // First() throws InvalidOperationException when no arguments were given at all.
            if (Guid.TryParse(launcherCmdLineParameters.First(), out applicationLibraryId))
            {
                // The policy lists are tried in a fixed order: App-V start details, then MSIX,
                // then AppAttach. The first list holding an entry for the id picks the launching
                // mode. An empty result from ReadAppLibraryPolicyFromRegistry means that list has
                // no entry for the id.
                var appStartDetails = ReadAppLibraryPolicyFromRegistry(ApplicationStartDetiailsPolicyValue, ApplicationStartDetailsPolicyElementSeparator, applicationLibraryId.ToString());
                if (appStartDetails.Any())
                {
                    launchingDetails = new LaunchingDetails(RunScript, LaunchingMode.SingleAdmin, launcherCmdLineParameters, appStartDetails);
                }
                else
                {
                    // This only logs a hint when side loading is not enabled. It does not stop the
                    // MSIX or AppAttach lookups that follow.
                    if(!VdaClientInfo.IsSideLoadingEnabled())
                    {
                        Logger.LogMessage("Side loading is not explicitly enabled on this VDA. If MSIX packages fail to register or launch, please check side loading settings.");
                    }
                    appStartDetails = ReadAppLibraryPolicyFromRegistry(MsixStartDetiailsPolicyValue, MsixStartDetailsPolicyElementSeparator, applicationLibraryId.ToString());
                    if (appStartDetails.Any())
                    {
                        launchingDetails = new LaunchingDetails(RunScript, LaunchingMode.Msix, launcherCmdLineParameters, appStartDetails);
                    }
                    else
                    {
                        appStartDetails = ReadAppLibraryPolicyFromRegistry(AppAttachStartDetiailsPolicyValue, AppAttachStartDetailsPolicyElementSeparator, applicationLibraryId.ToString());
                        if(appStartDetails.Any())
                        {
                            launchingDetails = new LaunchingDetails(RunScript, LaunchingMode.AppAttach, launcherCmdLineParameters, appStartDetails);
                        }
                        
                    }                    
                }
            }

            // launchingDetails is still null here either because the first argument was not a GUID
            // or because no policy list held it. Both cases are handled as dual admin launches.
            if (launchingDetails == null)
            {
                //apps are launched using shortcut from user desktop.
                if (launcherCmdLineParameters.First().StartsWith("/NOHASH", StringComparison.OrdinalIgnoreCase))
                {
                    // The converter returns the start details in a fixed order. The dual admin
                    // LaunchingDetails is then built from them together with the full argument
                    // list.
                    var startDetails = ConvertNoHashCmdLineToStartDetails(launchingDetails, launcherCmdLineParameters);
                    launchingDetails = new LaunchingDetails(RunScript, LaunchingMode.DualAdmin, launcherCmdLineParameters, startDetails);
                }
                else
                {
                    // Only the first argument is passed, because the hashed form carries both
                    // hashed fields and the plain-text tail in that single string.
                    var startDetails = ConvertHashedCmdLineToStartDetails(launchingDetails, launcherCmdLineParameters.First());
                    launchingDetails = new LaunchingDetails(RunScript, LaunchingMode.DualAdmin, launcherCmdLineParameters, startDetails);
                }
            }

            return launchingDetails;
        }

        /// <summary>
        /// Show an error dialogue box with the specified error message and title strings.
        /// </summary>
        private static void ShowErrorDialog(string mainInstruction, string message)
        {
            // This is called from the worker thread. The window is hidden through the dispatcher
            // before the blocking native dialog opens, and the worker closes the window after the
            // dialog returns.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    _mainWindow.Hide();
                }
            ));

            NativeMethods.ShowErrorDialog(Resource.IDS_NAME_PRODUCT, mainInstruction, message);
        }

        private static void Setup(BackgroundWorker worker, LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();
            try
            {
                // Nothing is resolved unless Sync finished. If it did not, the wrapper keeps only
                // what Initialise put into it.
                if (launchingDetails.SyncCompleted)
                {
                    // This loads the package manifest from ManifestPath. The single admin and dual
                    // admin branches then cast PackageManifest to AppVPackageManifest, and that
                    // cast throws if another manifest type was loaded.
                    launchingDetails.ApplicationWrapper.LoadManifest(launchingDetails.ManifestPath);

                    //differences in what have to be retrieved in all the different cases
                    //ApplicationFile is not returned from the server in single admin scenario.
                    //ApplicationWrapper.ApplicationIdentifier should be as given by the server to calculate the IsInTarget later
                    if (launchingDetails.LaunchingMode == LaunchingMode.SingleAdmin)
                    {
                        var manifest = (AppVPackageManifest) launchingDetails.ApplicationWrapper.PackageManifest;
                        var shortcuts = manifest.GetShortcuts();
                        // A shortcut matches when the escaped file name of its target equals the
                        // identifier sent by the broker, ignoring case. FirstOrDefault leaves
                        // Shortcut null when no shortcut matches.
                        launchingDetails.Shortcut = shortcuts.FirstOrDefault(shortcut => SingleAdminHelper.EscapeBrokerAppName(Path.GetFileName(shortcut.File))
                            .Equals(launchingDetails.ApplicationWrapper.ApplicationIdentifier, StringComparison.InvariantCultureIgnoreCase));


                        if (launchingDetails.IsShortcut)
                        {
                            //ApplicationFile is not returned from the server in single admin scenario
                            launchingDetails.ApplicationWrapper.FullExecutablePath = ConvertToWindowsPath(launchingDetails.Shortcut.File, false, string.Empty);
                            // The name comes from the shortcut's ApplicationId when that id is
                            // known. Otherwise the broker identifier itself is used as the
                            // displayed name.
                            if (launchingDetails.ApplicationIdsAndNames.ContainsKey(launchingDetails.Shortcut.ApplicationId))
                            {
                                launchingDetails.ApplicationWrapper.ApplicationName = launchingDetails.ApplicationIdsAndNames[launchingDetails.Shortcut.ApplicationId];
                            }
                            else
                            {
                                launchingDetails.ApplicationWrapper.ApplicationName = launchingDetails.ApplicationWrapper.ApplicationIdentifier;
                            }
                        }
                        else //apps are launched from Applib.
                        {
                            // Application library launches carry the application's display name as
                            // identifier. The pair is therefore found by value, and its key
                            // becomes the manifest application id. First throws
                            // InvalidOperationException when no name matches exactly.
                            var applicationIdsAndNames = launchingDetails.ApplicationIdsAndNames.First((p) => p.Value == launchingDetails.ApplicationWrapper.ApplicationIdentifier);

                            //Call get executional path first to get appinpackage path.
                            launchingDetails.ApplicationWrapper.ApplicationIdentifier = applicationIdsAndNames.Key;
                            launchingDetails.ApplicationWrapper.ApplicationName = applicationIdsAndNames.Value;
                            launchingDetails.ApplicationWrapper.IsInTarget = manifest.GetTargetInPackage(launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                            // The executable path is built from the manifest entry using the
                            // target flag read just before. An inside-target path is rooted at the
                            // package install root.
                            launchingDetails.ApplicationWrapper.FullExecutablePath = ConvertToWindowsPath(manifest.GetExecutablePath(launchingDetails.ApplicationWrapper.ApplicationIdentifier), launchingDetails.ApplicationWrapper.IsInTarget, launchingDetails.ApplicationWrapper.PackageInstallRoot);

                            //In case of SA, user will be able to see the fullpath of the exe, as this information
                            //is not available in the start details
                            if (!File.Exists(launchingDetails.ApplicationWrapper.FullExecutablePath))
                            {
                                launchingDetails.ApplicationWrapper.FullExecutablePath = ConvertToWindowsPath(manifest.GetExecutablePath(launchingDetails.ApplicationWrapper.ApplicationIdentifier), !launchingDetails.ApplicationWrapper.IsInTarget, launchingDetails.ApplicationWrapper.PackageInstallRoot);

                                if (!File.Exists(launchingDetails.ApplicationWrapper.FullExecutablePath))
                                {
                                    throw new FileNotFoundException(
                                        $"The resolved executable file was not found '{launchingDetails.ApplicationWrapper.FullExecutablePath}'");
                                }
                            }
                        }

                        // Working directory resolution needs FullExecutablePath and IsInTarget,
                        // which were set above. Arguments already present from the start details
                        // win; the configuration and manifest are read only when none were given.
                        PopulateWorkingDirectory(launchingDetails);
                        if (string.IsNullOrEmpty(launchingDetails.ApplicationWrapper.CmdLineParameters))
                        {
                            populateCmdLineArgs(launchingDetails);
                        }

                    }
                    //msix and appAttach- information available in start details is sufficient
                    //ApplicationFile is returned from the server in dual admin scenario, ApplicationIdentifier from the 
                    //server is escaped.
                    else if (launchingDetails.LaunchingMode == LaunchingMode.Msix || launchingDetails.LaunchingMode == LaunchingMode.AppAttach)
                    {
                        //PackageId,Version Id, PublishedName
                        launchingDetails.ApplicationWrapper.FullExecutablePath = @"UWALauncher.exe";
                        // The casts expect SingleAdminApplication to have the type matching the
                        // mode. PackageFamilyName was filled by Sync from the installed package.
                        var packageFamilyName = launchingDetails.LaunchingMode == LaunchingMode.Msix
                            ? ((MsixApplication) launchingDetails.ApplicationWrapper.SingleAdminApplication).PackageFamilyName
                            : ((AppAttachApplication) launchingDetails.ApplicationWrapper.SingleAdminApplication).PackageFamilyName;
                        
                        var applicationId = launchingDetails.ApplicationWrapper.ApplicationIdentifier;
                        // For example, a family name PkgFamily_x1 and an application id App give
                        // the argument PkgFamily_x1!App, which is handed to UWALauncher.exe.
                        launchingDetails.ApplicationWrapper.CmdLineParameters = string.Format(CultureInfo.InvariantCulture, "{0}!{1}", packageFamilyName, applicationId);
                        // First throws InvalidOperationException if the identifier is not among
                        // the ApplicationIdsAndNames keys.
                        var nameId = launchingDetails.ApplicationIdsAndNames.First(p => p.Key == launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                        launchingDetails.ApplicationWrapper.ApplicationName = nameId.Value;
                    }
                    else //dual admin
                    {
                        var manifest = (AppVPackageManifest) launchingDetails.ApplicationWrapper.PackageManifest;

                        // FindMatch is given the hashed identifier from the dual admin command
                        // line and the known manifest application ids. Its result becomes the
                        // identifier used for every manifest lookup below.
                        launchingDetails.ApplicationWrapper.ApplicationIdentifier = HashCalculator.FindMatch(launchingDetails.ApplicationWrapper.ApplicationIdentifier,
                                                                                                launchingDetails.ApplicationIdsAndNames.Keys.ToArray(), hashType);

                        launchingDetails.ApplicationWrapper.IsInTarget = manifest.GetTargetInPackage(launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                        launchingDetails.ApplicationWrapper.FullExecutablePath = ConvertToWindowsPath(manifest.GetExecutablePath(launchingDetails.ApplicationWrapper.ApplicationIdentifier), launchingDetails.ApplicationWrapper.IsInTarget, launchingDetails.ApplicationWrapper.PackageInstallRoot);

                        //In case of dual admin, after sync, package will be addded to default user.
                        if (!File.Exists(launchingDetails.ApplicationWrapper.FullExecutablePath))
                        {
                            launchingDetails.ApplicationWrapper.FullExecutablePath = ConvertToWindowsPath(manifest.GetExecutablePath(launchingDetails.ApplicationWrapper.ApplicationIdentifier), !launchingDetails.ApplicationWrapper.IsInTarget, launchingDetails.ApplicationWrapper.PackageInstallRoot);
                        }

                        // This is the same resolution as in the single admin branch. Command line
                        // arguments from the start details still take precedence over
                        // configuration and manifest values.
                        PopulateWorkingDirectory(launchingDetails);
                        if (string.IsNullOrEmpty(launchingDetails.ApplicationWrapper.CmdLineParameters))
                        {
                            populateCmdLineArgs(launchingDetails);
                        }
                    }
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        #region Sync

        private static void Sync(BackgroundWorker worker, LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();

            try
            {
                if (launchingDetails.LaunchingMode == LaunchingMode.SingleAdmin)
                {
                    // The isolation group check runs before the package itself is added. That way
                    // connection groups holding this application are synced and enabled first.
                    launchingDetails.ApplicationWrapper.InIsolationGroup = IsolationGroupHelper.IsApplicationInIsolationGroups(launchingDetails.ApplicationWrapper.AppLibraryId, null);

                    if (launchingDetails.ApplicationWrapper.InIsolationGroup)
                    {
                        // SyncIsolationGroup sets SyncCompleted itself. The value assigned after
                        // publishing the main package below then replaces it.
                        SyncIsolationGroup(worker, launchingDetails);
                    }

                    // The start details are joined back with ';' into the single policy string
                    // before the package is added for the user.
                    AppVService.AddAppVPackageFromUser(string.Join(ApplicationStartDetailsPolicyElementSeparator.ToString(), launchingDetails.StartDetails));

                    var appVApplication = launchingDetails.ApplicationWrapper.SingleAdminApplication as AppVApplication;
                    // SyncCompleted is true only when the package turned up and was published or
                    // left as it was. Cancellation, a failed wait or a failed publish leave it
                    // false, so Setup skips resolution.
                    launchingDetails.SyncCompleted = TryEnsurePublishAppVPackage(worker, appVApplication);
                }
                else if (launchingDetails.LaunchingMode == LaunchingMode.Msix)
                {
                    // The package is added first and then queried, because the family name comes
                    // from the installed package rather than from the start details.
                    CommonFunctions.AddMsixPackage(string.Join(MsixStartDetailsPolicyElementSeparator.ToString(), launchingDetails.StartDetails));

                    // The PackageFamilyName property is read directly from the returned object. A
                    // missing property throws here. Setup builds the launch argument from this
                    // value.
                    var packageInfo = CommonFunctions.GetMsixPackage(launchingDetails.StartDetails);
                    ((MsixApplication) launchingDetails.ApplicationWrapper.SingleAdminApplication).PackageFamilyName =
                        packageInfo.Properties["PackageFamilyName"].Value.ToString();
                    launchingDetails.SyncCompleted = true;

                }
                else if (launchingDetails.LaunchingMode == LaunchingMode.AppAttach)
                {
                    var appAttachApplication = (AppAttachApplication) launchingDetails.ApplicationWrapper.SingleAdminApplication;

                    // AppAttach packages are made available in three steps: the disk is mounted,
                    // then the package is staged, then it is registered.
                    AppVService.MountAppAttachDiskFromUser(appAttachApplication.StartDetailsPolicy);

                    AppVService.StageAppAttachMsixPackageFromUser(appAttachApplication.StartDetailsPolicy);
                    // Registration is tried first with CommonFunctions. If that fails, the
                    // AppVService registration runs and the first call is retried once. Only a
                    // second failure is logged and rethrown, which the worker reports as a launch
                    // failure.
                    try
                    {
                        CommonFunctions.RegisterAppAttachMsixPackage(appAttachApplication);
                    }
                    catch (Exception)
                    {
                        AppVService.RegisterAppAttachMsixPackage(appAttachApplication.StartDetailsPolicy);
                        try
                        {
                            // Retry registration with MS cmdlets after additional AppAttach registration in case the package requires elevation to run first-run scripts.
                            CommonFunctions.RegisterAppAttachMsixPackage(appAttachApplication);
                        }
                        catch (Exception)
                        {
                            Logger.LogError("Package registration was not successful. If the AppAttach disk contains packages that are installing services, make sure that the miteTo is configured to run with a custom user account that has administrative privilages, rather than the default System account. ", null);
                            throw;
                        }
                    }
                    // The registered package supplies the family name that Setup combines with the
                    // application id into the UWALauncher argument.
                    var packageInfo = CommonFunctions.GetAppAttachMsixPackage((AppAttachApplication) launchingDetails.ApplicationWrapper.SingleAdminApplication);
                    appAttachApplication.PackageFamilyName = packageInfo.Properties["PackageFamilyName"].Value.ToString();
                    launchingDetails.SyncCompleted = true;
                }
                else if (launchingDetails.LaunchingMode == LaunchingMode.DualAdmin) //dual admin approach with apps launching from appv.
                {
                    // If IsPublishedForUser says the package is already published, the version id
                    // it returns is stored and no server sync happens. Otherwise the publishing
                    // server named on the command line is synced, and the version is looked up
                    // afterwards.
                    string versionGuid = string.Empty;
                    if (PowerShellHelper.IsPublishedForUser(launchingDetails.ApplicationWrapper.PackageGuid,
                        ref versionGuid, RunScript))
                    {
                        launchingDetails.ApplicationWrapper.VersionGuid = versionGuid;
                        Logger.LogMessage(@"No sync required");
                        launchingDetails.SyncCompleted = true;
                        return;
                    }
                    Logger.LogMessage(@"sync required");
                    Logger.LogMessage($"Triggering Sync-AppVPublishing server: {launchingDetails.PublishingServerAddress}");
                    SyncPublishingServer(launchingDetails.PublishingServerAddress);
                    Logger.LogMessage($"Completed Syncing AppV Publishing server: {launchingDetails.PublishingServerAddress}");

                    // SetVersionIDForPackage throws SyncFailedException when the package is still
                    // absent after the sync. SyncCompleted is therefore set only once a version id
                    // has been stored.
                    SetVersionIDForPackage(launchingDetails);
                    launchingDetails.SyncCompleted = true;
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private static void SyncPublishingServer(string publishingServerAddress)
        {
            Logger.LogEntry();
            try
            {
                // This builds a script such as Sync-AppVPublishingServer -URL 'server'
                // -HidePublishingRefreshUI. The address is escaped for a single-quoted PowerShell
                // literal, so a quote inside it cannot end the string.
                var script = new StringBuilder();
                script.Append(@"Sync-AppVPublishingServer");

                script.Append(" -URL '");
                script.Append(EscapeForSingleQuotedString(publishingServerAddress));
                script.Append('\'');

                script.Append(" -HidePublishingRefreshUI");

                Collection<PSObject> results = null;
                try
                {
                    Logger.LogMessage("Executing Sync-AppVPublishingServer");
                    results = RunScript(script.ToString());
                }
                catch (Exception ex)
                {
                    Logger.LogMessage("Exception Caught while calling RunScript-Sync");
                    Logger.LogMessage($"ex.Message-{ex.Message} ex.TARGETSITE-{ex.TargetSite}");
                    Logger.LogError("Exception on Sync-AppVPublishing server for publishing server " + publishingServerAddress, ex);

                    throw;
                }

                // A null or non-null result is only logged. Success is judged by the absence of
                // exceptions, not by what the cmdlet returned.
                if (results != null)
                {
                    Logger.LogMessage("Sync Operation returned PS Object collection");
                }
                else
                {
                    Logger.LogMessage("Sync Operation returned NULL Object collection");
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private static bool TryEnsurePublishAppVPackage(BackgroundWorker worker, AppVApplication appVApplication)
        {
            Logger.LogEntry();
            // The configuration file reference is declared outside the try so that the finally
            // block can delete a temporary copy whichever way the method exits.
            FileSystemInfo userConfigurationFile = null;
            try
            {
                if (worker.CancellationPending)
                {
                    Logger.LogMessage(@"Canceled in UI");
                    return false;
                }

                // This waits for the package to appear on the client. The three out flags are read
                // from the first package record found. A false return means a failed query,
                // cancellation or timeout.
                if (!TryWaitForAppVPackageAdd(worker, appVApplication, out bool inUse, out bool inUseByCurrentUser, out bool isPublishedToUser))
                {
                    return false;
                }

                // If the current user already has the package in use, publishing or republishing
                // is skipped and the sync counts as a success.
                if (inUseByCurrentUser)
                {
                    Logger.LogMessage("Application is in use, not attempting to publish.");
                    return true;
                }

                // This is the user configuration path from policy, or a default. It is compared
                // with, or fetched for, the publish call below.
                var configPathFromPolicy = DynamicConfigurationFileHelper.GetDynamicConfigFilePathOrDefault(appVApplication, DynamicConfigurationFileType.UserConfiguration);
                // For an already published package, the configuration the client stored for this
                // version is compared with the policy's. If they differ, the package is
                // unpublished and then published again with the new file.
                if (isPublishedToUser)
                {
                    // Find the config in the appv client package store.
                    var localDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // For package P and version V this gives the path under the roaming AppData
                    // folder ending in
                    // Microsoft\AppV\Client\Catalog\Packages\{P}\{V}\DynamicConfiguration.xml. The
                    // doubled braces in the format string produce literal braces.
                    var configFile =
                        new FileInfo(
                            string.Format(
                                CultureInfo.InvariantCulture,
                                @"{0}\Microsoft\AppV\Client\Catalog\Packages\{{{1}}}\{{{2}}}\DynamicConfiguration.xml",
                                localDataDirectory,
                                appVApplication.PackageGuid,
                                appVApplication.VersionGuid));

                    // ConfigNeedsUpdating also returns, through its out parameter, the file to
                    // publish with. The finally block may delete that file.
                    if (!DynamicConfigurationFileHelper.ConfigNeedsUpdating(configFile, configPathFromPolicy, out userConfigurationFile))
                    {
                        // Configuration file is up to date.
                        return true;
                    }

                    // If unpublishing fails, the existing publication is kept and the method still
                    // reports success. The launch then goes ahead with the previous configuration.
                    if (!TryExecuteUnpubishAppVPackageScript(appVApplication))
                    {
                        return true;
                    }
                    return TryExecutePublishAppVPackageScript(appVApplication, userConfigurationFile);
                }
                else
                {
                    // For a package not yet published to the user, the policy configuration is
                    // fetched, which may give null, and the package is published with it or
                    // without it.
                    userConfigurationFile = DynamicConfigurationFileHelper.FetchConfigFileOrDefault(configPathFromPolicy);
                    return TryExecutePublishAppVPackageScript(appVApplication, userConfigurationFile);
                }
            }
            finally
            {
                // Only files under the temp folder are deleted, so a configuration file stored
                // anywhere else is never removed. A failed delete is logged and not rethrown, so
                // it cannot mask the method's result.
                if (userConfigurationFile != null && userConfigurationFile.Exists)
                {
                    if (userConfigurationFile.FullName.StartsWith(Path.GetTempPath(), StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            userConfigurationFile.Delete();

                        }
                        catch (Exception ex)
                        {
                            Logger.LogError(string.Format(CultureInfo.InvariantCulture, "An exeption was caught while attempting to delete temporrary File: '{0}'.", userConfigurationFile.FullName), ex);
                        }

                    }
                }

                Logger.LogExit();
            }
        }

        private static bool TryWaitForAppVPackageAdd(BackgroundWorker worker, AppVApplication appVApplication, out bool inUse, out bool inUseByCurrentUser, out bool isPublishedToUser)
        {
            // All three flags default to false, so the failure and timeout paths return with
            // nothing reported as in use or published.
            inUse = false;
            inUseByCurrentUser = false;
            isPublishedToUser = false;
            var script = string.Format(CultureInfo.CurrentCulture, @"Get-AppvClientPackage -all -PackageId '{0}' -VersionId '{1}'", EscapeForSingleQuotedString(appVApplication.PackageGuid), EscapeForSingleQuotedString(appVApplication.VersionGuid));

            var results = new Collection<PSObject>();
            // There are up to four queries, attempts 1 to 4. After each empty result the method
            // sleeps 1, 2, 3 and then 4 seconds, so a package that never appears costs about ten
            // seconds before the timeout message.
            for (var attempt = 1; attempt < 5; attempt++)  //Max Retry 
            {
                try
                {
                    results = RunScript(script);
                    if (results.Count > 0)
                    {
                        // Only the first returned record is examined. Each flag is compared as
                        // text with True, ignoring case, so the InUse, InUseByCurrentUser and
                        // IsPublishedToUser properties must be present on that record.
                        inUse = results[0].Properties["InUse"].Value.ToString().Equals(true.ToString(), StringComparison.OrdinalIgnoreCase);
                        inUseByCurrentUser = results[0].Properties["InUseByCurrentUser"].Value.ToString().Equals(true.ToString(), StringComparison.OrdinalIgnoreCase);
                        isPublishedToUser = results[0].Properties["IsPublishedToUser"].Value.ToString().Equals(true.ToString(), StringComparison.OrdinalIgnoreCase);

                        return true;
                    }

                }
                catch (PowerShellExecutionFailedException)
                {
                    var logState = new Dictionary<string, object>
                        {
                            {"PackageGuid", appVApplication.PackageGuid},
                            {"VersionGuid", appVApplication.VersionGuid},
                            {"ApplicationIdentifier", appVApplication.ApplicationIdentifier },
                            {"SourcePath", appVApplication.SourcePath }
                        };

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Get-AppvClientPackage script failed for App-V Package: '{0}'", appVApplication.SourcePath), true, logState);
                    return false;
                }

                // A cancel ends the retry loop early. Control then falls through to the same
                // timeout log entry and false result as a real timeout.
                if (worker.CancellationPending)
                {
                    break;
                }
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"The Package has not been added yet. Waiting {0} second(s) before retrying", attempt), false);
                Thread.Sleep(1000 * attempt);
            }

            var timeoutLogState = new Dictionary<string, object>
                                {
                                    {"PackageGuid", appVApplication.PackageGuid},
                                    {"VersionGuid", appVApplication.VersionGuid},
                                    {"ApplicationIdentifier", appVApplication.ApplicationIdentifier },
                                    {"SourcePath", appVApplication.SourcePath }
                                };

            Logger.LogMessage(
                string.Format(CultureInfo.InvariantCulture, @"The Package has not been added to the client machine in a timely fashion."),
                true,
                timeoutLogState);
            return false;
        }

        private static bool TryExecutePublishAppVPackageScript(AppVApplication appVApplication, FileSystemInfo userConfigurationFile)
        {
            // Both ids are embedded in single-quoted literals, so they are escaped for that form
            // before the cmdlet text is built.
            var sb = new StringBuilder(string.Format(CultureInfo.InvariantCulture,
                                                     "Publish-AppvClientPackage -PackageId '{0}' -VersionId '{1}'", EscapeForSingleQuotedString(appVApplication.PackageGuid), EscapeForSingleQuotedString(appVApplication.VersionGuid)));

            // Append config file location.			
            if (userConfigurationFile == null || !userConfigurationFile.Exists)
            {
                Logger.LogMessage(@"Publishing package without user config file.");
            }
            else
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Publishing package with user config file \"{0}\".", userConfigurationFile.FullName));
                sb.Append(string.Format(CultureInfo.InvariantCulture, " -DynamicUserConfigurationPath '{0}'", EscapeForSingleQuotedString(userConfigurationFile.FullName)));
            }

            try
            {
                var results = RunScript(sb.ToString());

                // An empty result counts as a failed publish, and any returned object counts as
                // success. Script errors come back as PowerShellExecutionFailedException, which is
                // logged and turned into false instead of being rethrown.
                if (results.Count == 0)
                {
                    Logger.LogMessage(
                        string.Format(CultureInfo.InvariantCulture, "Publishing attempt yielded no results. App-V Package: '{0}'", appVApplication.SourcePath));
                    return false;
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Successfully published App-V Package: '{0}'", appVApplication.SourcePath));
                return true;
            }
            catch (PowerShellExecutionFailedException)
            {
                var logState = new Dictionary<string, object>
                                {
                                    {"PackageGuid", appVApplication.PackageGuid},
                                    {"VersionGuid", appVApplication.VersionGuid},
                                    {"ApplicationIdentifier", appVApplication.ApplicationIdentifier },
                                    {"SourcePath", appVApplication.SourcePath }
                                };

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Publishing script failed for App-V Package: '{0}'", appVApplication.SourcePath), true, logState);
                return false;
            }
        }

        private static bool TryExecuteUnpubishAppVPackageScript(AppVApplication appVApplication)
        {
            // Leftover virtual processes of this package in the current session are ended before
            // unpublishing is attempted.
            KillOrphanedRunningVirtualProcesses(appVApplication);

            var script = string.Format(CultureInfo.InvariantCulture,
                           "Unpublish-AppvClientPackage -PackageId '{0}' -VersionId '{1}'", EscapeForSingleQuotedString(appVApplication.PackageGuid), EscapeForSingleQuotedString(appVApplication.VersionGuid));
            try
            {
                var results = RunScript(script);

                // An empty result from the unpublish cmdlet is still treated as success, unlike
                // the publish call, where an empty result means failure.
                if (results.Count == 0)
                {
                    Logger.LogMessage(
                        string.Format(CultureInfo.InvariantCulture, "Unpublishing attempt yielded no results. App-V Package: '{0}'", appVApplication.SourcePath));
                    return true;
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Successfully unpublished App-V Package: '{0}'", appVApplication.SourcePath));
                return true;
            }
            catch (PowerShellExecutionFailedException ex)
            {
                var logState = new Dictionary<string, object>
                                {
                                    {"PackageGuid", appVApplication.PackageGuid},
                                    {"VersionGuid", appVApplication.VersionGuid},
                                    {"ApplicationIdentifier", appVApplication.ApplicationIdentifier},
                                    {"SourcePath", appVApplication.SourcePath}
                                };

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Unpublishing script failed for App-V Package: '{0}'", appVApplication.SourcePath), true, logState);
                // A failure message containing the not-published text or the listed code is
                // treated as success, since the package is then already unpublished. Any other
                // failure falls through and returns false.
                if (ex.Message.IndexOf("package is not published to the target of the operation.", StringComparison.OrdinalIgnoreCase) > 0 || ex.Message.IndexOf("0200000509", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private static void SetVersionIDForPackage(LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();
            try
            {
                //script to retrieve version Guid
                var script = @"Get-AppVClientPackage";
                // This builds Get-AppVClientPackage -PackageID 'G' with G escaped for a
                // single-quoted literal. No version filter is given, so every version of the
                // package can be returned.
                script += @" -PackageID '";
                script += EscapeForSingleQuotedString(launchingDetails.ApplicationWrapper.PackageGuid) + "'";

                Collection<PSObject> results;
                try
                {
                    results = RunScript(script);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage("Exception Caught while calling RunScript-GetAppVClientPackage");
                    Logger.LogMessage($"Exception Caught while calling RunScript-GetAppVClientPackage. Package ID {launchingDetails.ApplicationWrapper.PackageGuid} /n Error : {ex.StackTrace}", logToConcurrentDestination: true);
                    throw;
                }

                // The first returned package supplies VersionId, which is cast straight to Guid
                // and stored as text. An empty result means the server sync did not deliver the
                // package, so SyncFailedException is raised.
                if (results.Count > 0)
                {
                    var versionGuid = (Guid) results[0].Properties["VersionId"].Value;
                    launchingDetails.ApplicationWrapper.VersionGuid = versionGuid.ToString();
                    Logger.LogMessage($@"The VersionID is : {launchingDetails.ApplicationWrapper.VersionGuid}");
                    Logger.LogMessage($@"The Package count is : {results.Count}");

                }
                else
                {
                    Logger.LogMessage($"No packages found during GetAppVClient Packages script execution. Package GUID : {launchingDetails.ApplicationWrapper.PackageGuid}", logToConcurrentDestination: true);
                    throw new SyncFailedException("The expected package was not found. App-V Server Sync may not have been successful");
                }


            }
            finally
            {
                Logger.LogExit();
            }
        }

        #endregion Sync

        #region Launch

        private static void Launch(BackgroundWorker worker, LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();

            try
            {

                if (!worker.CancellationPending)
                {
                    Process process = null; //for kill purpose.
                    try
                    {
                        var logState = new Dictionary<string, object>
                            {
                                {"FullExecutablePath", launchingDetails.ApplicationWrapper.FullExecutablePath},
                                {"CmdLineParameters", launchingDetails.ApplicationWrapper.CmdLineParameters},
                                {"PackageGuid", launchingDetails.ApplicationWrapper.PackageGuid}
                            };
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Launching App Path:'{0}', cmd line:{1}",
                                        launchingDetails.ApplicationWrapper.FullExecutablePath, launchingDetails.ApplicationWrapper.CmdLineParameters), true, logState);

                        // A missing or nonexistent working directory is cleared to empty, so no
                        // -WorkingDirectory switch is emitted. An existing one is replaced by its
                        // full path from DirectoryInfo.
                        if (string.IsNullOrEmpty(launchingDetails.ApplicationWrapper.WorkingDirectory)
                            || !Directory.Exists(launchingDetails.ApplicationWrapper.WorkingDirectory))
                        {
                            launchingDetails.ApplicationWrapper.WorkingDirectory = string.Empty;
                        }
                        else
                        {
                            var dirInfo = new DirectoryInfo(launchingDetails.ApplicationWrapper.WorkingDirectory);
                            launchingDetails.ApplicationWrapper.WorkingDirectory = dirInfo.FullName;
                        }

                        // MSIX, AppAttach and shortcut launches use plain Start-Process. App-V
                        // package executables use Start-AppvVirtualProcess so they start inside
                        // the package's virtual environment.
                        if(launchingDetails.LaunchingMode == LaunchingMode.Msix || launchingDetails.LaunchingMode == LaunchingMode.AppAttach || launchingDetails.IsShortcut)
                        {
                            LaunchWithStartProcess(launchingDetails);
                        }
                        else
                        {
                            LaunchWithStartAppVVirtualProcess(launchingDetails);
                        }
                    }
                    catch (Exception ex)
                    {
                        var logState = new Dictionary<string, object>
                            {
                                {"FullExecutablePath", launchingDetails.ApplicationWrapper.FullExecutablePath},
                                {"CmdLineParameters", launchingDetails.ApplicationWrapper.CmdLineParameters},
                                {"PackageGuid", launchingDetails.ApplicationWrapper.PackageGuid}
                            };
                        Logger.LogMessage($"Exception caught while calling startAppvVirtualProcessScript. {ex.Message} , Target site {ex.TargetSite}", true, logState);
                        throw;
                    }

                    if (worker.CancellationPending)
                    {
                        Logger.LogMessage(@"Cancelling app launch");
                        try
                        {
                            if (process != null)
                            {
                                process.Kill();
                            }
                        }
                        catch (Exception)
                        {
                            // ReSharper disable once EmptyGeneralCatchClause
                            // Ignore any exceptions from this
                        }
                    }
                }
                else
                {
                    Logger.LogMessage(@"Canceled in UI");
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private static void LaunchWithStartProcess(LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();
            try
            {
                // Values go into double-quoted PowerShell strings, so backticks, quotes and dollar
                // signs are escaped. For an MSIX launch this gives Start-Process -FilePath
                // "UWALauncher.exe" -ArgumentList "PkgFamily_x1!App".
                var script = string.Format(CultureInfo.InvariantCulture, "Start-Process -FilePath \"{0}\"", EscapeForDoubleQuotedString(launchingDetails.ApplicationWrapper.FullExecutablePath));

                if (!string.IsNullOrEmpty(launchingDetails.ApplicationWrapper.CmdLineParameters))
                {
                    Logger.LogMessage(@"Setting additional cmd line arguments in script");
                    script += string.Format(CultureInfo.InvariantCulture, " -ArgumentList \"{0}\"", EscapeForDoubleQuotedString(launchingDetails.ApplicationWrapper.CmdLineParameters));
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Running Script: {0}", script));
                var results = RunScript(script);
                // The results are only logged. Start-Process returns as soon as the process has
                // been started, so the launcher does not wait for the application.
                foreach (var psresult in results)
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Result of PowerShell call was: {0}", psresult));
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private static void LaunchWithStartAppVVirtualProcess(LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();

            try
            {
                // The package object is fetched inline with Get-AppvClientPackage -all, using the
                // package and version ids. VersionGuid must therefore already have been set by
                // Sync or by the initial start details.
                var script = string.Format(CultureInfo.InvariantCulture, @"Start-AppvVirtualProcess -FilePath ""{0}"" -AppvClientObject (Get-AppvClientPackage -all -PackageId ""{1}"" -VersionId ""{2}"")",
                            EscapeForDoubleQuotedString(launchingDetails.ApplicationWrapper.FullExecutablePath), EscapeForDoubleQuotedString(launchingDetails.ApplicationWrapper.PackageGuid), EscapeForDoubleQuotedString(launchingDetails.ApplicationWrapper.VersionGuid));

                if (!string.IsNullOrEmpty(launchingDetails.ApplicationWrapper.CmdLineParameters))
                {
                    Logger.LogMessage(@"Setting additional cmd line arguments in script");
                    // The arguments are placed in a single-quoted literal, so embedded quotes are
                    // doubled. For example, the argument a'b becomes -ArgumentList 'a''b'.
                    script += string.Format(CultureInfo.InvariantCulture, " -ArgumentList '{0}'", EscapeForSingleQuotedString(launchingDetails.ApplicationWrapper.CmdLineParameters));
                }

                // Launch left WorkingDirectory empty when no existing directory was found, and in
                // that case the switch is left out.
                if (!string.IsNullOrEmpty(launchingDetails.ApplicationWrapper.WorkingDirectory))
                {
                    Logger.LogMessage(@"Setting WorkingDirectory in script");
                    script += string.Format(CultureInfo.InvariantCulture, " -WorkingDirectory \"{0}\"",
                                    EscapeForDoubleQuotedString(launchingDetails.ApplicationWrapper.WorkingDirectory));
                }

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Running Script: {0}", script));
                var results = RunScript(script);
                foreach (var psresult in results)
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Result of PowerShell call was: {0}", psresult));
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private static void KillOrphanedRunningVirtualProcesses(AppVApplication appVApplication)
        {
            Logger.LogEntry();

            try
            {
                // The launcher's own session id and user SID decide which of the listed virtual
                // processes belong to the current user.
                var launcherProcessSessionId = Process.GetCurrentProcess().SessionId;
                string launcherProcessUserSid;
                NativeMethods.ExGetProcessInfoByProcessId(Process.GetCurrentProcess().Id, out launcherProcessUserSid);

                // Get virtual processes running under the user's session, that are running the application we are about to launch.
                var ourPossiblyOrphanedProcesses = SingleAdminHelper.VirtualProcesses
                    .Select((p) =>
                    {
                        // Each listed process is looked up by id. A process is kept only when its
                        // session, its user SID (compared ignoring case) and its package id all
                        // match the launcher and the package being handled.
                        var process = Process.GetProcessById(p.ProcessId.Value);

                        if (process.SessionId == launcherProcessSessionId &&
                            String.Compare(launcherProcessUserSid, p.UserSid, true, CultureInfo.CurrentCulture) == 0)
                        {
                            if (p.PackageId.CompareTo(new Guid(appVApplication.PackageGuid)) == 0)
                            {
                                return process;
                            }
                        }

                        return null;
                    })
                    .Where(p => p != null).ToList();

                // Processes known to be left behind after the application has been closed
                var problemProcessNames = new[] { "VDARedirector.exe", "rundll32.exe" };
                var orphanedProcesses = ourPossiblyOrphanedProcesses
                    .Where((process) => problemProcessNames.Any((name) => process.ProcessName.Equals(name, StringComparison.OrdinalIgnoreCase)));
                // The process list is taken once, so the queries below see the same Process objects.
                // Any process of this package other than the known leftovers counts as the user
                // still running the app.
                var blockingProcesses = ourPossiblyOrphanedProcesses.Except(orphanedProcesses);

                // If any other process of the package is running, nothing is killed. For example,
                // VDARedirector.exe alone would be ended, but VDARedirector.exe together with the
                // application's own executable leaves both running.
                if (blockingProcesses.Any())
                {
                    Logger.LogMessage(
                        String.Format(
                            CultureInfo.InvariantCulture,
                            "The user session still has the following virtual processes open...\n{0}" + 
                            "No orphaned processes will be terminated.",
                            String.Join(",\n", blockingProcesses.Select(p => p.ProcessName))));

                    return;
                }

                // With no blocking processes and no known leftovers, there is nothing to end and
                // the method returns.
                if (!orphanedProcesses.Any())
                {
                    Logger.LogMessage("No orphaned virtual processes were detected that needed to shut down.");
                    return;
                }

                // Terminate the orphaned virtual processes
                foreach (var process in orphanedProcesses)
                {
                    // The two caught exception types mean the process has already gone or cannot
                    // be handled through this object. Each is logged, and the loop continues with
                    // the next process.
                    try
                    {
                        Logger.LogMessage(String.Format(CultureInfo.InvariantCulture,
                            "The orphaned virtual processes '{0}' is being terminated.", process.ProcessName));
                        process.Kill();
                    }
                    catch (ArgumentException)
                    {
                        Logger.LogMessage("The process specified by the processId parameter is not running. The identifier might be expired");
                    }
                    catch (InvalidOperationException)
                    {
                        Logger.LogMessage("The process was not started by this object");
                    }
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        #endregion Launch

        #region Helper Methods

        /// <summary>
        /// Runs a PowerShell script with the App-V client module imported and returns its results.
        /// </summary>
        /// <returns></returns>
        private static Collection<PSObject> RunScript(string powerShellScript)
        {
            Logger.LogEntry();
            try
            {
                using (var powerShell = PowerShell.Create())
                {
                    // Automatic module loading is turned off for this runspace. The AppVClient
                    // module is therefore imported explicitly before the caller's script runs.
                    powerShell.Runspace.SessionStateProxy.SetVariable(@"PSModuleAutoLoadingPreference", @"None");

                    // The import and the caller's script are queued on the same PowerShell
                    // instance and run by one Invoke, so the App-V cmdlets are available to the
                    // script.
                    powerShell.Commands.AddCommand(@"Import-Module").AddParameter(@"Name", @"AppVClient");
                    // The streams are cleared before invoking, so the error count checked
                    // afterwards reflects only this run.
                    powerShell.Streams.ClearStreams();
                    powerShell.AddScript(powerShellScript);

                    Collection<PSObject> results = null;
                    try
                    {
                        results = powerShell.Invoke();
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("Exception caught while invoking PowerShell Object", e);
                        throw new PowerShellExecutionFailedException(@"Errors encountered while executing PowerShell cmdlet:" + powerShellScript, e);
                    }

                    // A null result is only written to the console; it is not treated as a failure
                    // at this point.
                    if (results == null)
                    {
                        Console.WriteLine(@"PowerShell script returned NULL result");                        
                    }
                    
                    // Non-terminating errors do not make Invoke throw, so the error stream is
                    // checked afterwards. Any entry fails the whole call, even if results were
                    // produced.
                    if (powerShell.Streams.Error.Count > 0)
                    {
                        var errorMessages = new StringBuilder();
                        foreach (var error in powerShell.Streams.Error)
                        {
                            errorMessages.AppendLine(error.ToString());
                        }

                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Error when executing PowerShell cmdlet : " + errorMessages.ToString()), true);
                        throw new PowerShellExecutionFailedException(string.Format(CultureInfo.InvariantCulture, @"Errors encountered while executing PowerShell cmdlet:{0}/nErrors:{1}", powerShellScript, errorMessages.ToString()));
                    }

                    return results;
                }
            }
            finally
            {
                Logger.LogExit();               
            }        
        }

        /// <summary>
        /// Escapes a value for use inside a single quoted PowerShell string.
        /// </summary>
        private static string EscapeForSingleQuotedString(string value)
        {
            // Null becomes empty. Inside a single-quoted PowerShell string a quote is escaped by
            // doubling it, and PowerShell accepts the typographic single quotes as quotes as well,
            // so each is doubled. For example, O'Neil becomes O''Neil.
            if (value == null)
            {
                return string.Empty;
            }

            return value.Replace("'", "''").Replace("\u2018", "\u2018\u2018").Replace("\u2019", "\u2019\u2019")
                .Replace("\u201A", "\u201A\u201A").Replace("\u201B", "\u201B\u201B");
        }

        /// <summary>
        /// Escapes a value for use inside a double quoted PowerShell string.
        /// </summary>
        private static string EscapeForDoubleQuotedString(string value)
        {
            // The backtick is escaped first, so the backticks added for later characters are not
            // doubled again. Quotes, both straight and typographic, and $ then get a backtick
            // prefix, so a path such as C:\x$y becomes C:\x`$y and is not expanded as a variable.
            if (value == null)
            {
                return string.Empty;
            }

            return value.Replace("`", "``").Replace("\"", "`\"").Replace("\u201C", "`\u201C").Replace("\u201D", "`\u201D")
                .Replace("\u201E", "`\u201E").Replace("$", "`$");
        }

        private static string[] ReadAppVPublishingServersFromPolicy()
        {
            // This is the fixed registry path of the App-V policy key that holds the publishing
            // server list.
            const string root = ObrotroGroupPolicyKey + @"\" + DualAdminAppVPolicySubkey;

            string[] values;
            try
            {
                // The value is read as a multi-string array. Each entry is split on ';' and only
                // its second field is kept, so an entry A;B yields B.
                values = (string[])Registry.GetValue(root, DualAdminAppVPolicyValue, null);
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = values[i].Split(DualAdminAppVPolicyElementSeperator)[1];
                }
            }
            catch (System.Security.SecurityException e)
            {
                Logger.LogError("The user does not have the permissions required to read from the registry key", e);
                throw new ParameterParsingException("The user does not have the permissions required to read from the registry key.", e);
            }
            catch (IOException e)
            {
                Logger.LogError("The RegistryKey that contains the specified value has been marked for deletion", e);
                throw new ParameterParsingException("The RegistryKey that contains the specified value has been marked for deletion.", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logger.LogError("Invalid AppV policy entry", e);
                throw new ParameterParsingException("Invalid AppV policy entry.", e);
            }
            catch (ArgumentException e)
            {
                Logger.LogError(String.Format(CultureInfo.InvariantCulture, "{0} does not begin with a valid registry root", root), e);
                throw new ParameterParsingException(String.Format(CultureInfo.CurrentCulture, "{0} does not begin with a valid registry root", root), e);
            }
            return values;
        }

        public static IEnumerable<string> ReadAppLibraryPolicyFromRegistry(string policyValue, char policyElementSeparator, string identifier)
        {
            //This function will get values derived from policies. 
            //It will get the desired policy based on the identifer value.
            var root = ObrotroGroupPolicyKey + @"\" + ApplicationLibraryPolicySubkey;

            try
            {
                // Each multi-string entry is split on the separator. The first entry whose first
                // field starts with the identifier, ignoring case, is returned whole. For example,
                // the identifier G and an entry G;x;y give [G, x, y].
                var policies = (string[])Registry.GetValue(root, policyValue, null);
                if (policies != null)
                {
                    var p = policies.Select(tstr => tstr.Split(policyElementSeparator));
                    foreach (var values in p)
                    {
                        if (values.Length == 0) continue;

                        if (values[0].StartsWith(identifier, true, CultureInfo.CurrentCulture))
                        {
                            return values;
                        }
                    }
                }
            }
            catch (System.Security.SecurityException e)
            {
                Logger.LogError("The user does not have the permissions required to read from the registry key", e);
                throw new ParameterParsingException("The user does not have the permissions required to read from the registry key.", e);
            }
            catch (IOException e)
            {
                Logger.LogError("The RegistryKey that contains the specified value has been marked for deletion", e);
                throw new ParameterParsingException("The RegistryKey that contains the specified value has been marked for deletion.", e);
            }
            catch (ArgumentOutOfRangeException e)
            {
                Logger.LogError("Invalid AppV policy entry", e);
                throw new ParameterParsingException("Invalid AppV policy entry.", e);
            }
            catch (ArgumentException e)
            {
                Logger.LogError(String.Format(CultureInfo.InvariantCulture, "{0} does not begin with a valid registry root", root), e);
                throw new ParameterParsingException(String.Format(CultureInfo.CurrentCulture, "{0} does not begin with a valid registry root", root), e);
            }
            // A missing value or no matching entry gives an empty sequence, which Initialise takes
            // as a signal to try the next policy list.
            return Enumerable.Empty<string>();
        }

        private static IEnumerable<string> ConvertHashedCmdLineToStartDetails(LaunchingDetails launchingDetails, string hashedCommandLine)
        {
            Logger.LogEntry();
            try
            {
                //initialise command line to the NoHash Parameters (appId, appVPublishing Server, PackageGuid, Is in Target)
                var cmdLineStartDetails = new List<string>();
                try
                {
                    //get the paramters

                    var hashedParams = new string[DualAdminHashedParameterCount];

                    var packageGuid = string.Empty;

                    // 32 + 10 is 42, which is not a multiple of 4, so the size is padded up by 2
                    // to 44. The two hashed fields are then characters 0 to 43 and 44 to 87.
                    const int hashLenth = 32 + 10;
                    int size = hashLenth;
                    if ((size % 4) != 0)
                    {
                        size = size + (4 - (size % 4));  //adding padding to the hashLength - base64 encoding.
                    }

                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Hashed Parameter Count: {0}", DualAdminHashedParameterCount));

                    for (var i = 0; i < DualAdminHashedParameterCount; i++)
                    {
                        hashedParams[i] = hashedCommandLine.Substring(i * size, size);
                    }

                    //get the rest of the parameters after 2 hashed values
                    var cmdLineParams = hashedCommandLine.Substring(size * 2).Split(new[] { DualAdminPlainTextParemeterSeparator }, DualAdminPlainTextParameterCount);

                    // The configured publishing servers are the candidates for the second hashed
                    // field. A registry read failure surfaces as ParameterParsingException.
                    var serverNames = ReadAppVPublishingServersFromPolicy();

                    packageGuid = hashedParams[0];
                    var identifier = hashedParams[1];
                    // The second hashed field is matched against the configured servers. No match
                    // aborts with HashMatchFailedException, which the catch below logs and
                    // rethrows.
                    var hashedValue = HashCalculator.FindMatch(identifier, serverNames, hashType);
                    if (hashedValue == null)
                    {
                        throw new HashMatchFailedException(@"Did not find any match for hashed AppId:");
                    }

                    // The resulting start details are, in order: the first hashed field, the
                    // matched server, and then the plain-text parts.
                    cmdLineStartDetails.Insert(0, packageGuid);
                    cmdLineStartDetails.Add(hashedValue);
                    cmdLineStartDetails.AddRange(cmdLineParams);

                }
                catch (Exception e)
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Exception while parsing arguments: {0}", e));
                    throw;
                }
                return cmdLineStartDetails;

            }
            finally
            {
                Logger.LogExit();
            }
        }
        #region Isolation Groups

        ///<summary>
        ///Get the isolation group policies and sync any that are valid for the machine
        ///and user in the current user context
        /// </summary>
        private static void SyncIsolationGroup(BackgroundWorker worker, LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();
            try
            {
                // Debug.Assert is compiled only into debug builds, so in release builds other
                // modes are not stopped here.
                Debug.Assert(launchingDetails.LaunchingMode == LaunchingMode.SingleAdmin, "Isolation groups ", "Isolation groups are only supported in single admin");
                string[] isolationGroupStartDetails = null;
                // SyncCompleted starts true, and only a package that fails to publish below sets
                // it to false.
                launchingDetails.SyncCompleted = true;
                if (!worker.CancellationPending)
                {
                    try
                    {
                        // The machine's connection groups are listed once. SyncIsolationGroup
                        // receives the list by reference so it can update it, and the same list is
                        // used for version selection and the final disabling.
                        var existingConnectionGroups = IsolationGroupHelper.GetExistingConnectionGroupsOnMachine().ToList();
                        // Registry isolation groups are kept when their raw policy text contains
                        // this application's library id, which is a plain substring test.
                        var forApplication = IsolationGroupHelper.GetIsolationGroupsFromRegistry().ToList()
                            .Where(iso => iso.RawPolicyString.Contains(launchingDetails.ApplicationWrapper.AppLibraryId)).ToList();

                        foreach (var isolationGroupfromRegistry in forApplication)
                        {
                            // The group's first package is passed to the sync. First throws
                            // InvalidOperationException when a registry group has no packages.
                            var package = isolationGroupfromRegistry.Packages.First();

                            IsolationGroupHelper.SyncIsolationGroup(
                                isolationGroupfromRegistry, package, ref existingConnectionGroups);

                            //get connection group version Id
                            IsolationGroup ConnectionGroupForLaunch = null;
                            // Connection groups on the machine with the same GroupId are versions
                            // of one isolation group. With several, the highest Priority wins, and
                            // on a tie the one seen first is kept because the comparison is
                            // strictly greater.
                            var connectionGroupsWithSameId = existingConnectionGroups.Where((cg) =>
                                                                                                cg.GroupId ==
                                                                                                isolationGroupfromRegistry.GroupId);
                            // When no machine connection group matches, this isolation group is
                            // logged and skipped, and processing moves on to the next one.
                            if (!connectionGroupsWithSameId.Any())
                            {
                                Logger.LogError(string.Format(CultureInfo.InvariantCulture, "No connection groups were found on the Machine that satisfy the isolation group named '{0}'", isolationGroupfromRegistry.Name), null);
                                continue;
                            }

                            if (connectionGroupsWithSameId.Count() > 1)
                            {
                                foreach (var cg in connectionGroupsWithSameId)
                                {
                                    if (ConnectionGroupForLaunch == null)
                                    {
                                        ConnectionGroupForLaunch = cg;
                                    }
                                    else if (cg.Priority > ConnectionGroupForLaunch.Priority)
                                    {
                                        ConnectionGroupForLaunch = cg;
                                    }
                                }
                            }
                            else
                            {
                                ConnectionGroupForLaunch = connectionGroupsWithSameId.First();
                            }

                            // a connection group can have more than one appV package in it.that has to be checked and synced too
                            foreach (var appVPackage in ConnectionGroupForLaunch.Packages)
                            {
                                // A package's start details are either a full ';'-separated list
                                // or a single application GUID. A single non-empty field is
                                // expanded into the full list first, and an empty one skips the
                                // package.
                                isolationGroupStartDetails = appVPackage.StartDetailsPolicy.Split(';');

                                if(isolationGroupStartDetails.Length == 0)
                                {
                                    continue;
                                }
                                if (isolationGroupStartDetails.Length == 1)
                                {
                                    if (string.IsNullOrEmpty(isolationGroupStartDetails[0]))
                                    {
                                        continue;
                                    }
                                    isolationGroupStartDetails = SingleAdminHelper.ExpandAppGuidToApplicationStartDetails(isolationGroupStartDetails[0]).Split(';');
                                }
                               
                                // The App-V application built from the start details is used here
                                // only for the identifiers in the log lines. The publish below
                                // uses the package object itself.
                                var appV = SingleAdminHelper.MakeAppVApplication(isolationGroupStartDetails);

                                // A package already published for the user is skipped. The version
                                // id the check returns is not copied back to the package.
                                string versionGuid = appVPackage.VersionGuid;
                                if (PowerShellHelper.IsPublishedForUser(appVPackage.PackageGuid, ref versionGuid, RunScript))
                                {
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Package ({0}) already published (IDs {1}:{2}). skipping.", appV.ApplicationIdentifier, appV.PackageGuid, appV.VersionGuid));
                                    continue;
                                }

                                // One package that cannot be published stops work on this group:
                                // SyncCompleted becomes false and the group's remaining packages
                                // are not tried.
                                if (!TryEnsurePublishAppVPackage(worker, appVPackage))
                                {
                                    launchingDetails.SyncCompleted = false;
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Failed to publish app v package, '{0}' in isolation group", appV.SourcePath));
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Could not enable isolation group (Name={0}, GroupId={1}, VersionId={2},packageCount={3}) because one if its packages could not be published/enabled to the user"
                                        , ConnectionGroupForLaunch.Name, ConnectionGroupForLaunch.GroupId, ConnectionGroupForLaunch.VersionId,ConnectionGroupForLaunch.Packages.Count));
                                    break;
                                }
                                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Completed publishing package : {0} (IDs: {1}:{2})", appV.ApplicationIdentifier, appV.PackageGuid, appV.VersionGuid));
                            }

                            //the connection group chosen will always be the one with the highest version id.
                            //we want to set it as the preferred connection group to be used in subsequent logons. 
                            //we can asssure that this connection group is selected at LaunchSinglAdmin time by calling enable connection group on it.

                            if (!launchingDetails.SyncCompleted) continue;

                            // Enabling the chosen version makes it the one used at launch.
                            // Success, or a group that was already enabled, moves on to the next
                            // isolation group.
                            if (TryEnableConnectionGroup(ConnectionGroupForLaunch))
                            {
                                continue;
                            }
                            // The detailed logging below runs only when enabling failed and
                            // several versions share the GroupId.
                            Logger.LogMessage(
                                string.Format(CultureInfo.InvariantCulture, "Could not enable connection group ({0})", ConnectionGroupForLaunch.Name));
                            // only relevant to be interested if there were more than one connection groups with the same ID and we weren't able to enable any of them. 
                            // 1. users should see the value in the registry for the desired connection group version when filtering older vs new
                            // 2. the cg we attempted to enable has to have the highest version Id of them all   
                            // 3. if there is only one version of this connection group, then this is not relevant

                            if (connectionGroupsWithSameId.Count() == 1) continue;

                            // The chosen version and its packages are logged, so the log shows
                            // which newer version is waiting until the older ones can be disabled.
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Connection group {0},Id={1},VersionId={2}", ConnectionGroupForLaunch.Name, ConnectionGroupForLaunch.GroupId, ConnectionGroupForLaunch.VersionId));
                            foreach (AppVApplication groupPackage in ConnectionGroupForLaunch.Packages)
                            {
                                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Package {0},Id={1},VersionId={2},SourcePath={3}", groupPackage.ApplicationIdentifier, groupPackage.PackageGuid, groupPackage.VersionGuid, groupPackage.SourcePath));
                            }

                            Logger.LogMessage("This is the latest version of the connection group but it could not be enabled.");
                            Logger.LogMessage("This might indicate that it the previous version is still in use");
                            Logger.LogMessage("The older version will take precedence over this one until it can be disabled or removed.");

                            // This lists every other version with the same GroupId, each with its
                            // name, ids and package count, in one comma-separated log entry.
                            var older =
                                    string.Join(",", connectionGroupsWithSameId.Where((o) => o != ConnectionGroupForLaunch).Select((o) => string.Format(CultureInfo.InvariantCulture, "(Name={0}, GroupId={1}, VersionId={2}, PackageCount={3})", o.Name, o.GroupId, o.VersionId, o.Packages.Count)).ToArray());
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The older versions are: {0}", older));
                            Logger.LogMessage("This newer version will be used next time, provided the reasons why the previous version was not disabled are resolved (e.g. apps where in use at the time we wanted to disable it).");
                            Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The packages in the connection group are:"));
                        }

                        List<IsolationGroup> previousVersions;
                        // After all groups are handled, older versions across every machine
                        // connection group are disabled, not only those for this application.
                        if (!TryDisableAllOlderVersionsOfConnectionGroups(existingConnectionGroups, out previousVersions))
                        {
                            Logger.LogMessage("Some previous versions of existing isolation groups could not be disabled. They will have priority over any new versions until they are successfully disabled (not being used for example).");
                        }

                        // DisableRedundantIsolationGroupsOnVda is given both the machine list and
                        // the registry groups for this application.
                        IsolationGroupHelper.DisableRedundantIsolationGroupsOnVda(existingConnectionGroups, forApplication);


                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("Exception while processing isolation groups.", ex);
                        throw;
                    }
                }
                else
                {
                    Logger.LogMessage("Background operation canceled in UI");
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }
        private static bool TryDisableAllOlderVersionsOfConnectionGroups(List<IsolationGroup> isolationGroups, out List<IsolationGroup> previousVersions)
        {
            // The result stays true unless at least one older version fails to disable.
            bool result = true; 
            previousVersions = new List<IsolationGroup>();
            List<IsolationGroup> highestVersions = new List<IsolationGroup>();
            foreach (IsolationGroup isolationGroup in isolationGroups)
            {
                // Groups already sorted into highest or previous versions are skipped, so each
                // name is handled once even when it has several versions.
                if (highestVersions.Contains(isolationGroup) || previousVersions.Contains(isolationGroup))
                {
                     continue;
                }
                // Versions are grouped by Name using exact, case-sensitive comparison. GroupId is
                // not used for this grouping.
                var sameName = isolationGroups.Where((item) => item.Name.Equals(isolationGroup.Name)).ToList();
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "There are currently {0} other versions of the connection group named (Name={1}, Id={2}) on he VDA.", sameName.Count, isolationGroup.Name, isolationGroup.GroupId));
                // The highest version is the one whose VersionId, parsed as a Guid, compares
                // greatest through Guid.CompareTo. Every other group with the same name is queued
                // for disabling.
                var highestVersion = sameName.Aggregate((acc, item) => new Guid(item.VersionId).CompareTo(new Guid(acc.VersionId)) > 0 ? item : acc);
                if (!highestVersions.Contains(highestVersion))
                {
                    highestVersions.Add(highestVersion);
                }
                previousVersions.AddRange(sameName.Where(version => version != highestVersion));
            }


            // Before each old version is disabled, leftover virtual processes of its packages are
            // ended. A failed disable makes the method return false, but the loop still tries the
            // remaining versions.
            foreach (var old in previousVersions)
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Attempting to disable old version of connection group (Name= {0}, Id={1}, VersionId={2})...", old.Name, old.GroupId, old.VersionId));
                foreach (var p in old.Packages)
                {
                    KillOrphanedRunningVirtualProcesses(p);
                }
                if (!IsolationGroupHelper.TryDisableConnectionGroup(old))
                {
                    result = false;
                }
            }
            return result;
        }
        private static bool TryEnableConnectionGroup(IsolationGroup connectionGroup)
        {
            try
            {
                // The metadata flags are text values compared with True, ignoring case, and a
                // missing value reads as false.
                var inUsebyCurrentUser = ((AppVEntity)connectionGroup).GetMetaValue("InUseByCurrentUser");
                var inUsedByCurrentUser = inUsebyCurrentUser != null && inUsebyCurrentUser.Equals(bool.TrueString, StringComparison.CurrentCultureIgnoreCase);

                var inUseIsEnabledToUser = ((AppVEntity)connectionGroup).GetMetaValue("IsEnabledToUser");
                var isEnabledToUser = inUseIsEnabledToUser != null && inUseIsEnabledToUser.Equals(bool.TrueString, StringComparison.CurrentCultureIgnoreCase);

                var inUseIsEnabledGlobally = ((AppVEntity)connectionGroup).GetMetaValue("IsEnabledGlobally");
                var isEnabledGlobally = inUseIsEnabledGlobally != null && inUseIsEnabledGlobally.Equals(bool.TrueString, StringComparison.CurrentCultureIgnoreCase);

                // A group already in use by the user, enabled for the user or enabled globally
                // needs no action and counts as success. Otherwise the enable call is delegated
                // with the group and version ids.
                if (inUsedByCurrentUser || isEnabledToUser || isEnabledGlobally)
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Connection group '{0}' is already enabled, not performing enablement function", connectionGroup.VdaName));
                    return true;
                }
                return IsolationGroupHelper.TryEnableConnectionGroup(connectionGroup.GroupId, connectionGroup.VersionId);
            }
            catch (Exception ex)
            {
                // The command may fail if the package is not published, which is okay
                // Exception is intentionally suppressed.
                Logger.LogMessage(
                    string.Format(CultureInfo.InvariantCulture, "Failed to enable connection group {0} because {1} ({2})",
                        connectionGroup.VdaName, ex.Message, ex.StackTrace));
            }
            return false;
        }
        #endregion Isolation Groups

        /// <summary>
        /// This function maps the requested application name to an application id, searching the manifest applications first and then the shortcuts.
        /// </summary>
        /// <param name="launchingDetails">@param id [Out] launchingDetails</param>
        /// <returns></returns>
        private static void GetApplicationIdMappings(LaunchingDetails launchingDetails)
        {
            //apps are launched from Applib.
            var appIdNamePairs = launchingDetails.ApplicationIdsAndNames;
            var appName = launchingDetails.ApplicationWrapper.ApplicationIdentifier;

            Logger.LogMessage("Searching applications");

            //check if application id passed is an applibrary name.
            var appLibId = appIdNamePairs.FirstOrDefault((a) => appName.Equals(SingleAdminHelper.EscapeBrokerAppName(a.Value), StringComparison.CurrentCulture));
            if (appLibId.Key != null)
            {
                launchingDetails.ApplicationWrapper.ApplicationIdentifier = appLibId.Key;
                launchingDetails.ApplicationWrapper.IsInTarget = IsInTarget(launchingDetails);
                Logger.LogMessage($"Found match in manifest file applications: {appName}");
                return;
            }

            Logger.LogMessage("Searching shortcuts");
            var windowsFilename = launchingDetails.ManifestPath;
            var shortcuts = new List<Shortcut>();
            if (!File.Exists(windowsFilename))
            {
                return;
            }
            using (var fileStream = File.OpenRead(windowsFilename))
            {

                var manifest = new AppVPackageManifest(fileStream);
                shortcuts = manifest.GetShortcuts().ToList();
            }
            //launching core app might be the icon path name.   ProcessLauncher will convert the icon path name to url encode// GetFileName will convert the url decode to actual path name for further processing. 
            foreach (var shortcut in shortcuts)
            {
                var iconName = Regex.Match(shortcut.File, @"^.*\\(?<name>.*)$").Groups["name"].Value;
                if (appName.Equals(SingleAdminHelper.EscapeBrokerAppName(iconName), StringComparison.CurrentCulture))
                {
                    launchingDetails.Shortcut = shortcut;
                    launchingDetails.ApplicationWrapper.ApplicationIdentifier = launchingDetails.Shortcut.ApplicationId;
                    launchingDetails.ApplicationWrapper.IsInTarget = IsInTarget(launchingDetails);
                    Logger.LogMessage($"Found match in manifest file shortcuts: {appName}");
                    return;
                }
            }

            Logger.LogMessage($"No suitable record was found either in the manifest applications or shortcuts to match the requested application name: {appName}");
        }


        private static IEnumerable<string> ConvertNoHashCmdLineToStartDetails(LaunchingDetails launchingDetails, IEnumerable<string> cmdLine)
        {
            Logger.LogEntry();
            try
            {
                // There are five output slots, in the order APPID, PUBSERVER, PACKAGEGUID,
                // ISINTARGET, APPNAME. This order becomes the dual admin start details.
                var cmdLineStartDetails = new string[5];
                //initialise command line to the NoHash Parameters (appId, appVPublishing Server, PackageGuid, Is in Target)

                //cross-check the number of params in the command line
                if (cmdLine.Count() < 6)

                {
                    throw new ArgumentException("Invalid Command Line received. Necessary to have 5 mandatory arguments in the Command Line");
                }

                // The first five arguments are checked for null before any prefix test, so a null
                // among them gives ArgumentException rather than NullReferenceException.
                if ((cmdLine.First() == null || cmdLine.ElementAt(1) == null || cmdLine.ElementAt(2) == null || cmdLine.ElementAt(3) == null || cmdLine.ElementAt(4) == null))
                {
                    Logger.LogMessage("One of the mandatory parameters passed is NULL");
                    throw new ArgumentException("NULL parameter received", "cmdLine");
                }

                // The switches must appear in exactly this order and are matched by prefix,
                // ignoring case. For example, /NOHASH /APPID:a /PUBSERVER:s /PACKAGEGUID:g
                // /ISINTARGET:1 /APPNAME:n gives [a, s, g, 1, n].
                if (cmdLine.ElementAt(0).StartsWith("/NOHASH", StringComparison.OrdinalIgnoreCase) &&
                    cmdLine.ElementAt(1).StartsWith("/APPID:", StringComparison.OrdinalIgnoreCase) &&
                    cmdLine.ElementAt(2).StartsWith("/PUBSERVER:", StringComparison.OrdinalIgnoreCase) &&
                    cmdLine.ElementAt(3).StartsWith("/PACKAGEGUID:", StringComparison.OrdinalIgnoreCase) &&
                    cmdLine.ElementAt(4).StartsWith("/ISINTARGET:", StringComparison.OrdinalIgnoreCase) &&
                    cmdLine.ElementAt(5).StartsWith("/APPNAME:", StringComparison.OrdinalIgnoreCase))
                {
                    // Each value is what follows its switch prefix. Text after the sixth argument
                    // is ignored.
                    cmdLineStartDetails[0] = cmdLine.ElementAt(1).Substring("/APPID:".Length);
                    cmdLineStartDetails[1] = cmdLine.ElementAt(2).Substring("/PUBSERVER:".Length);
                    cmdLineStartDetails[2] = cmdLine.ElementAt(3).Substring("/PACKAGEGUID:".Length);
                    cmdLineStartDetails[3] = cmdLine.ElementAt(4).Substring("/ISINTARGET:".Length);
                    cmdLineStartDetails[4] = cmdLine.ElementAt(5).Substring("/APPNAME:".Length);

                    // A switch given with no value, such as /APPID:, fails with
                    // InvalidLauncherParameterException after all five values are logged.
                    if (cmdLineStartDetails.ElementAt(0).Length == 0 || cmdLineStartDetails.ElementAt(1).Length == 0 ||
                        cmdLineStartDetails.ElementAt(2).Length == 0 || cmdLineStartDetails.ElementAt(3).Length == 0 ||
                        cmdLineStartDetails.ElementAt(4).Length == 0)
                    {
                        var logState = new Dictionary<string, object>
                            {
                                {"/APPID:", cmdLineStartDetails.ElementAt(0)},
                                {"/PUBSERVER:", cmdLineStartDetails.ElementAt(1)},
                                {"/PACKAGEGUID:", cmdLineStartDetails.ElementAt(2)},
                                {"/ISINTARGET:", cmdLineStartDetails.ElementAt(3)},
                                {"/APPNAME:", cmdLineStartDetails.ElementAt(4)}
                            };

                        Logger.LogMessage("RECEIVED EMPTY STRING IN ONE OF THE SWITCH PARAMETERS", true, logState);
                        throw new InvalidLauncherParameterException("RECEIVED EMPTY STRING IN ONE OF THE SWITCH PARAMETERS");
                    }

                    var appId = cmdLineStartDetails.ElementAt(0);
                    var appVPublishingServer = cmdLineStartDetails.ElementAt(1);
                    var packageGuid = cmdLineStartDetails.ElementAt(2);
                    // ISINTARGET counts as true only for the exact text 1; any other value, such
                    // as true, reads as false.
                    var isInTarget = cmdLineStartDetails.ElementAt(3) == "1";

                    if (launchingDetails != null)
                    {
                    launchingDetails.ApplicationWrapper.ApplicationIdentifier = appId;
                    launchingDetails.PublishingServerAddress = appVPublishingServer;
                    launchingDetails.ApplicationWrapper.PackageGuid = packageGuid;
                    launchingDetails.ApplicationWrapper.IsInTarget = isInTarget;
                    }
                }
                else
                {
                    // A wrong switch or a wrong order fails here, even when six arguments are
                    // present.
                    throw new InvalidLauncherParameterException("RECEIVED INCORRECT SWITCHES FORMAT");
                }
                return cmdLineStartDetails;

            }
            finally
            {
                Logger.LogExit();
            }
        }

        public static string ConvertToWindowsPath(string virtualPath, bool inTarget, string installPath)
        {
            // Convert App-V virtual paths to windows paths

            Logger.LogEntry();
            // UNC paths should pass through without modification.
            Uri testPathUri;
            // A path that parses as an absolute UNC URI, such as \\host\share\tool.exe, is
            // returned unchanged before any token handling.
            if (Uri.TryCreate(virtualPath, UriKind.RelativeOrAbsolute, out testPathUri))
            {
                try
                {
                    if (testPathUri.IsAbsoluteUri && testPathUri.IsUnc)
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "Unc path detected, passing it through as is: '{0}'", virtualPath));
                        return virtualPath;
                    }
                }
                catch (InvalidOperationException)
                {
                    // Do nothing.
                }
            }

            try
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "virtualPath = {0}", virtualPath));
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "inTarget = {0}", inTarget));
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "installPath = {0}", installPath));

                var convertedPath = new StringBuilder();

                // The starting prefix is installPath\Root when inTarget is true and an install
                // path exists, and just Root otherwise.
                if (inTarget && !string.IsNullOrEmpty(installPath))
                {
                    convertedPath.Append(installPath);
                    convertedPath.Append('\\');
                }

                convertedPath.Append(@"Root");

                // The path must start with a bracketed token such as [{ProgramFilesX86}]. Group 2
                // is the name inside the braces and group 3 is the rest of the path.
                var regex = new Regex(@"^(\[{([^}]*)}\])(.*)");
                var match = regex.Match(virtualPath);

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "match.Success = {0}", match.Success));

                if (match.Success)
                {
                    // Outside the target, a known token is replaced by the matching real folder
                    // from GetSystemPath and the Root prefix is dropped. An unlisted token leaves
                    // the builder empty, so the result is just installPath.
                    if (!inTarget)
                    {
                        convertedPath.Length = 0;

                        if (match.Groups[2].Value.Equals(@"Programs", StringComparison.OrdinalIgnoreCase)
                            || match.Groups[2].Value.Equals(@"Common Programs", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_PROGRAMS));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"Start Menu", StringComparison.OrdinalIgnoreCase)
                                || match.Groups[2].Value.Equals(@"Common Start Menu", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_STARTMENU));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"Startup", StringComparison.OrdinalIgnoreCase)
                                || match.Groups[2].Value.Equals(@"Common Startup", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_STARTUP));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"ThisPCDesktopFolder", StringComparison.OrdinalIgnoreCase)
                                || match.Groups[2].Value.Equals(@"Common Desktop", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_DESKTOPDIRECTORY));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"Desktop", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_DESKTOP));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"SendTo", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_SENDTO));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"User Pinned", StringComparison.OrdinalIgnoreCase))
                        {
                            // User Pinned maps below the roaming AppData folder to
                            // Microsoft\Internet Explorer\Quick Launch\User Pinned. Quick Launch
                            // maps to the TaskBar folder under that same path.
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_APPDATA) + @"\Microsoft\Internet Explorer\Quick Launch\User Pinned");
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"Quick Launch", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_APPDATA) + @"\Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar");
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"Links", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_PROFILE) + @"\Links");
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"AppData", StringComparison.OrdinalIgnoreCase)
                                || match.Groups[2].Value.Equals(@"Local AppData", StringComparison.OrdinalIgnoreCase))
                        {
                            // AppData and Local AppData share a branch. The token name chooses
                            // between the roaming and the local AppData folder.
                            convertedPath.Append(NativeMethods.GetSystemPath((int)(match.Groups[2].Value.Equals(@"Local AppData", StringComparison.OrdinalIgnoreCase) ? SpecialFolderCSIDL.CSIDL_LOCAL_APPDATA : SpecialFolderCSIDL.CSIDL_APPDATA)));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"ProgramFilesX86", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_PROGRAM_FILESX86));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"ProgramFiles", StringComparison.OrdinalIgnoreCase)
                                || match.Groups[2].Value.Equals(@"ProgramFilesX64", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_PROGRAM_FILES));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"System", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_SYSTEM));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"SystemX86", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_SYSTEMX86));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"ProgramFilesCommon", StringComparison.OrdinalIgnoreCase)
                                || match.Groups[2].Value.Equals(@"ProgramFilesCommonX64", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_PROGRAM_FILES_COMMON));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                        else if (match.Groups[2].Value.Equals(@"ProgramFilesCommonX86", StringComparison.OrdinalIgnoreCase))
                        {
                            convertedPath.Append(NativeMethods.GetSystemPath((int)SpecialFolderCSIDL.CSIDL_PROGRAM_FILES_COMMONX86));
                            convertedPath.Append(match.Groups[3].Value);
                        }
                    }
                    else if (match.Groups[2].Value.Equals(@"AppVPackageRoot", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.LogMessage(@" - entered into AppVPackageRoot section", logToConcurrentDestination: false);
                        // Inside the target, AppVPackageRoot is the package root itself. With
                        // install path I, [{AppVPackageRoot}]\bin\app.exe becomes
                        // I\Root\bin\app.exe.
                        convertedPath.Append(match.Groups[3].Value);
                    }
                    else
                    {
                        // Any other token inside the target is placed under the package VFS
                        // folder. With install path I, [{ProgramFilesX86}]\App\a.exe becomes
                        // I\Root\Vfs\ProgramFilesX86\App\a.exe.
                        Logger.LogMessage(@"adding 'Root\Vfs' to the path", logToConcurrentDestination: false);
                        convertedPath.Append("\\Vfs\\");
                        convertedPath.Append(match.Groups[2].Value);
                        convertedPath.Append(match.Groups[3].Value);
                    }

                    // Path.Combine returns its second argument as it is when that argument is
                    // already rooted. An install path or system folder prefixed above is therefore
                    // not added a second time.
                    var pathResult = Path.Combine(installPath, convertedPath.ToString());
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Caluculated windows path is: '{0}'", pathResult), logToConcurrentDestination: false);
                    return pathResult;
                }

                // A path without a leading token, such as a plain relative or absolute file path,
                // is returned unchanged.
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, @"Caluculated windows path is: '{0}'", virtualPath), logToConcurrentDestination: false);
                return virtualPath;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        public static string ExpandVirtualCmdLine(string virtualCmdLine, string installPath)
        {
            Logger.LogEntry();
            try
            {
                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "virtualPath = {0}", virtualCmdLine));

                // Group 1 is the text before the token, group 2 the bracketed token itself and
                // group 4 the rest. Because the first (.*) is greedy, only the last token in the
                // line is expanded.
                var regex = new Regex(@"^(.*)(\[{([^}]*)}\])(.*)");
                var match = regex.Match(virtualCmdLine);

                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "match.Success = {0}", match.Success));

                if (match.Success)
                {
                    // The inside-package form is tried first and kept if that directory exists.
                    // Otherwise the outside form is used without checking it. For example, /cfg
                    // [{AppVPackageRoot}] becomes /cfg I\Root when that directory exists.
                    var windowsPath = ConvertToWindowsPath(match.Groups[2].Value, true, installPath);
                    if (!Directory.Exists(windowsPath))
                    {
                        windowsPath = ConvertToWindowsPath(match.Groups[2].Value, false, installPath);
                    }
                    return string.Format("{0}{1}{2}", match.Groups[1].Value, windowsPath, match.Groups[4].Value);
                }

                return virtualCmdLine;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        private static void populateCmdLineArgs(LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();

            try
            {
                var cmdLineArgs = string.Empty;
                // Shortcut launches return here without changing CmdLineParameters.
                if (launchingDetails.IsShortcut)
                {
                    return;
                }

                // Retrieve the cmd line args from the manifest file			
                if (launchingDetails.LaunchingMode == LaunchingMode.Msix || launchingDetails.LaunchingMode == LaunchingMode.AppAttach)
                {
                    //While constructing the arguments, uwalauncher skips the whitespace.
                    launchingDetails.ApplicationWrapper.CmdLineParameters = string.Format(CultureInfo.InvariantCulture, "{0}!{1}",
                                                 ((MsixApplication) launchingDetails.ApplicationWrapper.SingleAdminApplication).PackageFamilyName,
                                                 launchingDetails.ApplicationWrapper.SingleAdminApplication.ApplicationIdentifier);

                    return;
                }

                // For App-V modes, the deployment configuration is read first. An invalid file is
                // logged and ignored, which leaves the arguments empty for the manifest fallback
                // below.
                if (launchingDetails.LaunchingMode == LaunchingMode.SingleAdmin || launchingDetails.LaunchingMode == LaunchingMode.DualAdmin)
                {
                    // attempt to get these paramemters from the deploymentconfiguration.xml file.
                    if (File.Exists(launchingDetails.DeploymentConfigurationPath))
                    {
                        // Get the manifest file			
                        try
                        {
                            using (FileStream fileStream = File.OpenRead(launchingDetails.DeploymentConfigurationPath))
                            {
                                var deploymentConfig = new PkgDeploymentConfig(fileStream);
                                cmdLineArgs = deploymentConfig.GetCmdLineArgs(launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                                Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The raw cmd line args (from the deployment configuration) for the application are: {0}", cmdLineArgs));
                            }
                        }
                        catch (InvalidConfigFileException)
                        {
                            Logger.LogMessage("The deployment config is not valid. It won't be specifying any cmd line args.");
                        }
                    }
                    else
                    {
                        Logger.LogMessage(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "The file {0} does not exist or unable to access it.", launchingDetails.DeploymentConfigurationPath)));
                    }
                }

                // if not, get them from the manifest file						
                if (string.IsNullOrEmpty(cmdLineArgs))
                {
                    // Get the manifest file			
                    if (File.Exists(launchingDetails.ManifestPath))
                    {
                        using (FileStream fileStream = File.OpenRead(launchingDetails.ManifestPath))
                        {
                            try
                            {
                                if (launchingDetails.LaunchingMode == LaunchingMode.SingleAdmin || launchingDetails.LaunchingMode == LaunchingMode.DualAdmin)
                                {
                                    var manifest = new AppVPackageManifest(fileStream);
                                    cmdLineArgs = manifest.GetCmdLineArgs(launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The raw cmd line args (from the manifest) for the application are: {0}", cmdLineArgs));
                                }
                                else //AppAttach is capable of supporting both APPV and MSIX workloads.
                                {
                                    var manifest = new AppxPackageManifest(fileStream);
                                    cmdLineArgs = manifest.GetCmdLineArgs(launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The raw cmd line args (from the manifest) for the application are: {0}", cmdLineArgs));
                                }
                            }
                            catch (ManifestException ex)
                            {
                                Logger.LogError("The manifest file could not be read.", ex);
                            }
                        }
                    }
                    else
                    {
                        Logger.LogMessage(SingleAdminHelper.AsError(string.Format(CultureInfo.InvariantCulture, "The file {0} does not exist or unable to access it.", launchingDetails.ManifestPath)), true);
                    }
                }

                // Expand the virtual cmd line args if required

                if (!string.IsNullOrEmpty(cmdLineArgs))
                {
                    //expand the virtual command line.
                    cmdLineArgs = ExpandVirtualCmdLine(cmdLineArgs, launchingDetails.ApplicationWrapper.PackageInstallRoot);
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The resolved cmd line args for the application are: {0}", cmdLineArgs));
                }

                // This is always assigned, so when no source gives arguments, CmdLineParameters
                // ends up empty rather than keeping an older value.
                launchingDetails.ApplicationWrapper.CmdLineParameters = cmdLineArgs;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        /// Determines if a application is in Target based on the manifest file
        /// </summary>
        /// <param name="launchingDetails"></param>
        /// <returns></returns>
        private static bool IsInTarget(LaunchingDetails launchingDetails)
        {
            Logger.LogEntry();

            try
            {
                if (launchingDetails.LaunchingMode == LaunchingMode.Msix || launchingDetails.LaunchingMode == LaunchingMode.AppAttach)
                {
                    return true;
                }

                var manifestApplicationId = launchingDetails.ApplicationWrapper.ApplicationIdentifier;

                var manifest = launchingDetails.ApplicationWrapper.PackageManifest as AppVPackageManifest;
                return manifest.GetTargetInPackage(manifestApplicationId);
            }
            catch (NullReferenceException ex)
            {
                var logState = new Dictionary<string, object>
                    {
                        {"FullExecutablePath", launchingDetails.ApplicationWrapper.FullExecutablePath},
                        {"PackageGuid", launchingDetails.ApplicationWrapper.PackageGuid},
                        {"ApplicationIdentifier", launchingDetails.ApplicationWrapper.ApplicationIdentifier}
                    };

                Logger.LogError(@"Caught NullReferenceException while calling GetApplicationIds", ex, string.Empty, logState);
                throw;
            }
            catch (XmlException ex)
            {
                var logState = new Dictionary<string, object>
                    {
                        {"FullExecutablePath", launchingDetails.ApplicationWrapper.FullExecutablePath},
                        {"PackageGuid", launchingDetails.ApplicationWrapper.PackageGuid},
                        {"ApplicationIdentifier", launchingDetails.ApplicationWrapper.ApplicationIdentifier}
                    };
                Logger.LogError(@"Caught XmlException while calling GetApplicationIds", ex, string.Empty, logState);
                throw;
            }
            finally
            {
                Logger.LogExit();
            }
        }

        /// <summary>
        ///This Function Retrieves the exeLocation path of the App
        /// </summary>
        /// <param name="launchingDetails"> </param>
        private static void PopulateWorkingDirectory(LaunchingDetails launchingDetails)
        {
            // First attempt to get the working directory form the shortcut
            // This is the best location to get the working directory

            Logger.LogEntry();
            try
            {
                string workingDirectory = null;

                // The working directory is taken from the first source that gives a non-empty
                // value, in this order: the shortcut, then the deployment configuration, then the
                // manifest.
                if (launchingDetails.IsShortcut)
                {
                    // Get the working directory from the shortcut
                    workingDirectory = launchingDetails.Shortcut.WorkingDirectory;
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The application's WorkingDirectory was found from the shortcut data {0}", workingDirectory));
                }

                // If we could not get the working directory from the shortcut
                // next check in the config xml, then the manifest.
                if (string.IsNullOrEmpty(workingDirectory))
                {
                    // A deployment configuration that is missing or invalid is logged, and the
                    // search continues with the manifest.
                    if (File.Exists(launchingDetails.DeploymentConfigurationPath))
                    {
                        using (FileStream fileStream = File.OpenRead(launchingDetails.DeploymentConfigurationPath))
                        {
                            try
                            {
                                var deploymentConfig = new PkgDeploymentConfig(fileStream);
                                workingDirectory = deploymentConfig.GetWorkingDirectory(launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                                if (!string.IsNullOrEmpty(workingDirectory))
                                {
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The application's WorkingDirectory was found from the deployment config file: {0}", workingDirectory));
                                }
                            }
                            catch (InvalidConfigFileException)
                            {
                                Logger.LogMessage("The deployment config file was not valid. It won't be specifty a working directory.");
                            }
                        }
                    }
                    else
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The deployment config file {0} does not exist or unable to access it.", launchingDetails.DeploymentConfigurationPath));
                    }
                }

                // If we could not get the working directory from the shortcut or deployment nextt get it from the manifest file
                if (string.IsNullOrEmpty(workingDirectory))
                {
                    // An unreadable manifest is logged as an error rather than thrown, because a
                    // working directory is optional.
                    if (File.Exists(launchingDetails.ManifestPath))
                    {
                        using (FileStream fileStream =
                            File.OpenRead(launchingDetails.ManifestPath))
                        {
                            try
                            {
                                workingDirectory =
                                    new AppVPackageManifest(fileStream).GetWorkingDirectory(launchingDetails.ApplicationWrapper.ApplicationIdentifier);
                                if (!string.IsNullOrEmpty(workingDirectory))
                                {
                                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The application's WorkingDirectory was found from the manifest file: {0}", workingDirectory));
                                }
                            }
                            catch (ManifestException ex)
                            {
                                Logger.LogError("The manifest file could not be read.", ex);
                            }
                        }
                    }
                    else
                    {
                        Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The manifest file {0} does not exist or unable to access it.", launchingDetails.ManifestPath), true);
                    }
                }

                // If we could not get the working directory, no worries, 
                // it is optional. But if we did get it, we need to account 
                // for the various file system virtualization concepts and 
                // convert to a windows path.
                if (!string.IsNullOrEmpty(workingDirectory))
                {
                    // The value found is converted first as a path inside the package and then as
                    // one outside it. The first that exists as a directory is stored; otherwise
                    // WorkingDirectory is left as it was.
                    var resolvedWorkingDirectory = ConvertToWindowsPath(workingDirectory, true, launchingDetails.ApplicationWrapper.PackageInstallRoot);
                    if (Directory.Exists(resolvedWorkingDirectory))
                    {
                        Logger.LogMessage(@"The application's WorkingDirectory was found inside the package VFS.");
                        launchingDetails.ApplicationWrapper.WorkingDirectory = resolvedWorkingDirectory;
                    }
                    else
                    {
                        resolvedWorkingDirectory = ConvertToWindowsPath(workingDirectory, false, launchingDetails.ApplicationWrapper.PackageInstallRoot);

                        if (Directory.Exists(resolvedWorkingDirectory))
                        {
                            Logger.LogMessage(@"The application's WorkingDirectory was found outside the package VFS.");
                            launchingDetails.ApplicationWrapper.WorkingDirectory = resolvedWorkingDirectory;
                        }
                    }
                }

                // We still couldn't resolve to an existig working directory, just
                // default to the same folder where the executable resides.
                if (string.IsNullOrEmpty(launchingDetails.ApplicationWrapper.WorkingDirectory))
                {
                    // The fallback applies only to inside-target applications. Their executable's
                    // folder is used, so C:\P\Root\bin\app.exe gives C:\P\Root\bin. Launch later
                    // clears a value that does not exist.
                    if (launchingDetails.ApplicationWrapper.IsInTarget)
                    {
                        Logger.LogMessage(@"No suitable WorkingDirectory was resolved for the application. Defaulting the executable's directory.");
                        launchingDetails.ApplicationWrapper.WorkingDirectory = Path.GetDirectoryName(launchingDetails.ApplicationWrapper.FullExecutablePath);
                    }
                    else
                    {
                        Logger.LogMessage(@"No suitable WorkingDirectory was resolved for the application.");
                    }
                }
                else
                {
                    Logger.LogMessage(string.Format(CultureInfo.InvariantCulture, "The application's WorkingDirectory was set to {0}.", launchingDetails.ApplicationWrapper.WorkingDirectory));
                }
            }
            finally
            {
                Logger.LogExit();
            }
        }

        #endregion Helper Methods
    }

}
