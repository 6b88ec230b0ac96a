/*
 * Builds DevExpress buttons and tiles that show a user-assigned application's icon, and converts
 * Windows icons into the base64 PNG strings those icons are decoded from. Both builders share one
 * image path: decode IconStream, overlay a bundled bitmap when the app's State is 2, then force a
 * square size.
 */
using DevExpress.XtraEditors;
using Dravenor.Ui.Elements;
using Dravenor.Utilities.Microsoft.Windows.Icons_Helpers;
using Dravenor.Utilities.Utils;
using Dravenor.Vuem.Common.Libraries;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Dravenor.Vuem.Agent.Kiosk.Controller {
    public static class ApplicationButtonFactory {
        public static SimpleButton GetButtonFromApplication(VUEMUserAssignedApplication app) {
            var result = new SimpleButton() {
                Image = GetApplicationBitmap(app, 32),
                ToolTip = app.DisplayName,
                ImageLocation = ImageLocation.TopCenter,
                Text = "",
            };

            SetButtonSizes(result);

            return result;
        }

        public static TileItem GetTileItemFromApplication(VUEMUserAssignedApplication app, TileItemSize tileItemSize) {
            var result = new TileItem() {
                Image = GetApplicationBitmap(app, 48),
                Text = app.DisplayName,
                ItemSize = tileItemSize,
                ImageAlignment = TileItemContentAlignment.MiddleCenter,
                Checked = app.isAutoStart.IntToBool(),
            };

            return result;
        }

        private static Image GetApplicationBitmap(VUEMUserAssignedApplication app, int dimmension) {
            var result = new Base64Conversion().ImageFromBase64String(app.IconStream);
            // Overlay happens before resizing, so the marker is scaled together with the icon.
            if (IsRunning(app)) result = ImageTools.OverlayImage(result, Resources2.BitmapResource33());
            // Resizes only when a side differs, e.g. a decoded 48x48 icon becomes 32x32 for a
            // button, while a 48x48 tile icon passes through untouched.
            if (result.Size.Height != dimmension || result.Size.Width != dimmension) result = ImageTools.ResizeImage(result, dimmension, dimmension);
            return result;
        }

        private static bool IsRunning(VUEMUserAssignedApplication app) =>
            app.State == 2;

        private static void SetButtonSizes(SimpleButton button) {
            // A fixed 40x40 button leaves a small margin around its 32-pixel image.
            var size = new Size(40, 40);
            button.Size = size;
            button.MaximumSize = size;
        }

        public static string TryExtractIcon(string file) {
            try {
                // Any failure, such as an unreadable file, yields null rather than an exception.
                var bitmap = new IconsExtract().GetLargeIcon(file, 0).ToBitmap();
                return new Base64Conversion().ImageToBase64String(bitmap, ImageFormat.Png);
            } catch {
                return null;
            }
        }

        public static string GetIconStreamFromHandle(nint hHandle) {
            try {
                var bitmap = Bitmap.FromHicon(hHandle);
                return new Base64Conversion().ImageToBase64String(bitmap, ImageFormat.Png);
            } catch {
                return null;
            }
        }
    }
}
