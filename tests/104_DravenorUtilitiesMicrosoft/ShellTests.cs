/*
 * Checks the special-folder helpers against the live user profile, and the image helpers against
 * an in-memory icon. Known folder identifiers map to paths and unknown ones to an empty string. A
 * redirect given an environment variable reads back expanded, can be created on disk and is judged
 * local, while a UNC target is not. The redirect test removes its registry value and directory in
 * finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dravenor.Utilities.Microsoft.Windows.Icons_Helpers;
using Dravenor.Utilities.Microsoft.Windows.Shell;
using Microsoft.Win32;
using Xunit;

namespace Tests.DravenorUtilitiesMicrosoft104
{
    public class ShellTests
    {
        private const string UserShellFolders = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";

        [Fact]
        public void SpecialFoldersMapToTheirDefaults()
        {
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.RoamingAppData));
            Assert.Equal(Path.Combine(SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.StartMenu), "Programs"),
                SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Programs));
            // An identifier the helper does not know yields an empty string rather than an
            // exception.
            Assert.Equal(string.Empty, SpecialFoldersHelper.GetSpecialFolderPath(Guid.NewGuid()));
        }

        [Fact]
        public void RedirectedFolderIsReadBackCreatedAndJudgedLocal()
        {
            string target = Path.Combine(Path.GetTempPath(), "t104_" + Guid.NewGuid().ToString("N"));
            // The variable is set only for this process. The redirect is given %T104_ROOT%, and
            // GetSpecialFolderPath must expand it back to target.
            Environment.SetEnvironmentVariable("T104_ROOT", target);
            try
            {
                // RedirectSpecialFolder and CreateSpecialFolderPath report success as 0.
                Assert.Equal(0, SpecialFoldersHelper.RedirectSpecialFolder(FolderIdentifiers.Downloads, "%T104_ROOT%", false));
                Assert.Equal(target, SpecialFoldersHelper.GetSpecialFolderPath(FolderIdentifiers.Downloads));
                Assert.Equal(0, SpecialFoldersHelper.CreateSpecialFolderPath(FolderIdentifiers.Downloads));
                Assert.True(Directory.Exists(target));
                Assert.True(SpecialFoldersHelper.IsUserSpecialFolderLocal(FolderIdentifiers.Downloads));

                SpecialFoldersHelper.RedirectSpecialFolder(FolderIdentifiers.Downloads, @"\\fileserver\home\downloads", false);
                Assert.False(SpecialFoldersHelper.IsUserSpecialFolderLocal(FolderIdentifiers.Downloads));
            }
            finally
            {
                // key? covers a missing key, and the false argument keeps a missing value from
                // failing the cleanup.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UserShellFolders, true))
                    key?.DeleteValue("{374DE290-123F-4565-9164-39C4925E467B}", false);
                if (Directory.Exists(target)) Directory.Delete(target, true);
            }
        }

        [Fact]
        public void IconStreamRoundTripsAndTakesOverlayInItsCorner()
        {
            var icon = new Bitmap(32, 32);
            using (Graphics g = Graphics.FromImage(icon)) g.Clear(Color.Blue);
            var badge = new Bitmap(8, 8);
            using (Graphics g = Graphics.FromImage(badge)) g.Clear(Color.Red);

            var conversion = new Base64Conversion();
            Image read = conversion.ImageFromBase64String(conversion.ImageToBase64String(icon, ImageFormat.Png));
            var result = (Bitmap)ImageTools.ResizeImage(ImageTools.OverlayImage(read, badge), 64, 64);

            Assert.Equal(new Size(64, 64), result.Size);
            // The 2x resize puts pixel (60,60) at about (30,30) of the 32x32 overlaid image,
            // inside the bottom-right 8x8 corner where the red badge must sit. Pixel (4,4) maps to
            // (2,2), which is still blue.
            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(60, 60).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), result.GetPixel(4, 4).ToArgb());
        }
    }
}
