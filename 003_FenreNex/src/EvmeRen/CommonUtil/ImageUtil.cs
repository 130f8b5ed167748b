/*
 * Converts a GDI+ Bitmap into a WPF BitmapSource by way of a native GDI bitmap handle.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EvmeRen.CommonUtil
{
    public class ImageUtil
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource BitmapToBitmapSource(Bitmap bitmap)
        {
            // GetHbitmap allocates a new GDI object on each call, which DeleteObject below
            // releases after CreateBitmapSourceFromHBitmap has copied the pixels.
            var hBitmap = bitmap.GetHbitmap();
            var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());

            //need to delete the object
            DeleteObject(hBitmap);

            //return
            return bitmapSource;
        }
    }
}
