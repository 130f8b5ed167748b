using System.IO;
using System.Windows.Media.Imaging;

namespace CaptureNewLib {
    /// <summary>
    /// Helper methods of the capture library
    /// </summary>
    static class HelperMethods {
        /// <summary>
        /// Convert a GDI+ bitmap to a WPF bitmap source
        /// </summary>
        /// <param name="bitmap">Source bitmap</param>
        /// <returns>A bitmap source holding its own copy of the pixels</returns>
        internal static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap) {
            using (MemoryStream stream = new MemoryStream()) {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                // OnLoad decodes now, so the stream can be closed on return.
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }
    }
}
