/*
 * Gives the destination bitmap the same horizontal and vertical DPI as the source, leaving its
 * pixel data untouched.
 */
using System.Drawing;

namespace EvmeRen.GdiPlus
{
    public static class BitmapUtil
    {
        public static void CopyResolution(Bitmap srcBitmap, Bitmap dstBitmap)
        {
            float dpiX = srcBitmap.HorizontalResolution;
            float dpiY = srcBitmap.VerticalResolution;
            dstBitmap.SetResolution(dpiX, dpiY);
        }
    }
}
