/*
 * Finds installed GDI+ image encoders by format GUID or by MIME type, returning null when none
 * matches, and uses the JPEG encoder to save images with a chosen quality and optional color
 * depth.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace EvmeRen.GdiPlus
{
    public static class ImageUtil
    {
        /// <summary>
        /// Compares each encoder's FormatID with the format's Guid and returns the first match.
        /// </summary>
        public static ImageCodecInfo GetImageEncoder(ImageFormat imageFormat)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                if (encoder.FormatID == imageFormat.Guid)
                {
                    return encoder;
                }
            }
            return null;
        }

        public static ImageCodecInfo GetImageEncoderByMimeType(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                // Equals is ordinal and case-sensitive, so "image/JPEG" misses the encoder
                // registered as "image/jpeg".
                if (encoder.MimeType.Equals(mimeType))
                {
                    return encoder;
                }
            }
            return null;
        }

        public static void SaveJpeg(Image image, string filename, int quality)
        {
            ImageCodecInfo encoder = GetImageEncoder(ImageFormat.Jpeg);
            using (EncoderParameters codecParams = new EncoderParameters(1))
            {
                // The (long) cast selects the Int64 EncoderParameter overload, which is the type
                // GDI+ expects for JPEG quality from 0 to 100.
                codecParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality); // image quality
                image.Save(filename, encoder, codecParams);
            }
        }

        public static void SaveJpeg(Image image, string filename, int quality, int colorDepth)
        {
            ImageCodecInfo encoder = GetImageEncoder(ImageFormat.Jpeg);
            // The count of 2 must equal the number of Param slots filled below.
            using (EncoderParameters codecParams = new EncoderParameters(2))
            {
                codecParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality); // image quality
                codecParams.Param[1] = new EncoderParameter(Encoder.ColorDepth, (long)colorDepth);
                image.Save(filename, encoder, codecParams);
            }
        }
    }
}
