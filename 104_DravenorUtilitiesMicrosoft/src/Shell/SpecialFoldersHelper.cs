using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dravenor.Utilities.Microsoft.Windows.Shell
{
    /// <summary>
    /// Reads, creates and redirects the special folders named by <see cref="FolderIdentifiers"/>.
    /// On Windows the shell's known folder API is used, so a redirected folder reports its new
    /// path. Elsewhere the folder's value under User Shell Folders is read and written, with the
    /// framework's folder (or its default below it) when no value is set. Codes are HRESULTs: 0 is success.
    /// </summary>
    public static class SpecialFoldersHelper
    {
        private const string UserShellFoldersKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
        private const uint KF_FLAG_CREATE = 0x00008000;
        private const uint KF_REDIRECT_COPY_CONTENTS = 0x00000200;
        private const uint KF_REDIRECT_DEL_SOURCE_CONTENTS = 0x00000400;
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        /// <summary>Value name under User Shell Folders, framework folder, default path below it.</summary>
        private static readonly Dictionary<Guid, Tuple<string, Environment.SpecialFolder, string>> Folders =
            new Dictionary<Guid, Tuple<string, Environment.SpecialFolder, string>>
            {
                { FolderIdentifiers.RoamingAppData, Tuple.Create("AppData", Environment.SpecialFolder.ApplicationData, (string)null) },
                { FolderIdentifiers.LocalAppData, Tuple.Create("Local AppData", Environment.SpecialFolder.LocalApplicationData, (string)null) },
                { FolderIdentifiers.Documents, Tuple.Create("Personal", Environment.SpecialFolder.Personal, (string)null) },
                { FolderIdentifiers.Desktop, Tuple.Create("Desktop", Environment.SpecialFolder.DesktopDirectory, (string)null) },
                { FolderIdentifiers.Favorites, Tuple.Create("Favorites", Environment.SpecialFolder.UserProfile, "Favorites") },
                { FolderIdentifiers.Music, Tuple.Create("My Music", Environment.SpecialFolder.MyMusic, (string)null) },
                { FolderIdentifiers.Pictures, Tuple.Create("My Pictures", Environment.SpecialFolder.MyPictures, (string)null) },
                { FolderIdentifiers.Videos, Tuple.Create("My Video", Environment.SpecialFolder.MyVideos, (string)null) },
                { FolderIdentifiers.Templates, Tuple.Create("Templates", Environment.SpecialFolder.ApplicationData, @"Microsoft\Windows\Templates") },
                { FolderIdentifiers.StartMenu, Tuple.Create("Start Menu", Environment.SpecialFolder.ApplicationData, @"Microsoft\Windows\Start Menu") },
                { FolderIdentifiers.Programs, Tuple.Create("Programs", Environment.SpecialFolder.ApplicationData, @"Microsoft\Windows\Start Menu\Programs") },
                { FolderIdentifiers.Startup, Tuple.Create("Startup", Environment.SpecialFolder.ApplicationData, @"Microsoft\Windows\Start Menu\Programs\Startup") },
                { FolderIdentifiers.CommonPrograms, Tuple.Create("Common Programs", Environment.SpecialFolder.CommonApplicationData, @"Microsoft\Windows\Start Menu\Programs") },
                { FolderIdentifiers.Downloads, Tuple.Create("{374DE290-123F-4565-9164-39C4925E467B}", Environment.SpecialFolder.UserProfile, "Downloads") },
                { FolderIdentifiers.Links, Tuple.Create("{BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968}", Environment.SpecialFolder.UserProfile, "Links") },
                { FolderIdentifiers.Contacts, Tuple.Create("{56784854-C6CB-462B-8169-88E350ACB882}", Environment.SpecialFolder.UserProfile, "Contacts") },
                { FolderIdentifiers.SavedSearches, Tuple.Create("{7D1D3A04-DEBB-4115-95CF-2F29DA2920DA}", Environment.SpecialFolder.UserProfile, "Searches") },
            };

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        [ComImport, Guid("4df0c730-df9d-4ae3-9153-aa6b82e9795a")]
        private class KnownFolderManager
        {
        }

        [ComImport, Guid("8BE2D872-86AA-4d47-B776-32CCA40C7018"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IKnownFolderManager
        {
            void FolderIdFromCsidl(int nCsidl, out Guid pfid);
            void FolderIdToCsidl(ref Guid rfid, out int pnCsidl);
            void GetFolderIds(out IntPtr ppKFId, ref uint pCount);
            void GetFolder(ref Guid rfid, out IntPtr ppkf);
            void GetFolderByName([MarshalAs(UnmanagedType.LPWStr)] string pszCanonicalName, out IntPtr ppkf);
            void RegisterFolder(ref Guid rfid, IntPtr pKFD);
            void UnregisterFolder(ref Guid rfid);
            void FindFolderFromPath([MarshalAs(UnmanagedType.LPWStr)] string pszPath, int mode, out IntPtr ppkf);
            void FindFolderFromIDList(IntPtr pidl, out IntPtr ppkf);
            [PreserveSig]
            int Redirect(ref Guid rfid, IntPtr hwnd, uint flags, [MarshalAs(UnmanagedType.LPWStr)] string pszTargetPath,
                uint cFolders, [MarshalAs(UnmanagedType.LPArray)] Guid[] pExclusion, out IntPtr ppszError);
        }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Current path of the folder, or an empty string when it can't be resolved.
        /// </summary>
        public static string GetSpecialFolderPath(Guid folderId)
        {
            if (IsWindows)
            {
                IntPtr path;
                if (SHGetKnownFolderPath(folderId, 0, IntPtr.Zero, out path) != 0) return string.Empty;
                try
                {
                    return Marshal.PtrToStringUni(path);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(path);
                }
            }

            Tuple<string, Environment.SpecialFolder, string> folder;
            if (!Folders.TryGetValue(folderId, out folder)) return string.Empty;
            using (RegistryKey key = ShellFoldersRoot(folderId).OpenSubKey(UserShellFoldersKey))
            {
                string value = key?.GetValue(folder.Item1) as string;
                if (!string.IsNullOrEmpty(value)) return Environment.ExpandEnvironmentVariables(value);
            }
            string root = Environment.GetFolderPath(folder.Item2);
            if (string.IsNullOrEmpty(root) || folder.Item3 == null) return root;
            return folder.Item3.Split('\\').Aggregate(root, Path.Combine);
        }

        /// <summary>
        /// Creates the folder at its current path; returns 0 or the failure's HRESULT.
        /// </summary>
        public static int CreateSpecialFolderPath(Guid folderId)
        {
            if (IsWindows)
            {
                IntPtr path;
                int hr = SHGetKnownFolderPath(folderId, KF_FLAG_CREATE, IntPtr.Zero, out path);
                if (path != IntPtr.Zero) Marshal.FreeCoTaskMem(path);
                return hr;
            }
            try
            {
                string path = GetSpecialFolderPath(folderId);
                if (string.IsNullOrEmpty(path)) return E_INVALIDARG;
                Directory.CreateDirectory(path);
                return 0;
            }
            catch (Exception ex)
            {
                return ex.HResult;
            }
        }

        /// <summary>
        /// True when the folder's current path is on a local drive (not a UNC path or a mapped
        /// network drive).
        /// </summary>
        public static bool IsUserSpecialFolderLocal(Guid folderId)
        {
            string path = GetSpecialFolderPath(folderId);
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\") || path.StartsWith("//")) return false;
            try
            {
                return new DriveInfo(Path.GetPathRoot(path)).DriveType != DriveType.Network;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Points the folder at location. With deleteLocal the shell moves the folder's content
        /// there (copy, then delete the source); otherwise only the path changes. Returns 0 or
        /// the failure's HRESULT.
        /// </summary>
        public static int RedirectSpecialFolder(Guid folderId, string location, bool deleteLocal)
        {
            if (IsWindows)
            {
                var manager = (IKnownFolderManager)new KnownFolderManager();
                try
                {
                    IntPtr error;
                    uint flags = deleteLocal ? KF_REDIRECT_COPY_CONTENTS | KF_REDIRECT_DEL_SOURCE_CONTENTS : 0;
                    int hr = manager.Redirect(ref folderId, IntPtr.Zero, flags, location, 0, null, out error);
                    if (error != IntPtr.Zero) Marshal.FreeCoTaskMem(error);
                    return hr;
                }
                finally
                {
                    Marshal.ReleaseComObject(manager);
                }
            }

            Tuple<string, Environment.SpecialFolder, string> folder;
            if (!Folders.TryGetValue(folderId, out folder)) return E_INVALIDARG;
            try
            {
                using (RegistryKey key = ShellFoldersRoot(folderId).CreateSubKey(UserShellFoldersKey))
                {
                    key.SetValue(folder.Item1, location, RegistryValueKind.ExpandString);
                }
                return 0;
            }
            catch (Exception ex)
            {
                return ex.HResult;
            }
        }

        private static RegistryKey ShellFoldersRoot(Guid folderId) =>
            folderId == FolderIdentifiers.CommonPrograms ? Registry.LocalMachine : Registry.CurrentUser;
    }
}
