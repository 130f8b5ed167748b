/*
 * Builds file names and local paths for scanned images. Generated names start with the string from
 * DateTimeUtil.GetTimeStampString and a dash, and paths join a name to App.OriginalImagesDir.
 */
using System;
using System.IO;
using EvmeRen.Util;

namespace FenreNex.Devices
{
    public static class DeviceUtil
    {
        /// <summary>
        /// 生成图片文件名
        /// </summary>
        /// <param name="imageNumber">当前扫描图片的索引值，从1开始</param>
        /// <param name="extName">扩展名</param>
        /// <returns></returns>
        public static string GenerateImageFileName(int imageNumber, string extName = "jpg")
        {
            // Image number 12 gives "<timestamp>-000012.jpg". The 000000 format pads to at least
            // six digits and does not cut longer numbers.
            return String.Format("{0}-{1:000000}.{2}", DateTimeUtil.GetTimeStampString(), imageNumber, extName);
        }

        /// <summary>
        /// 生成图片文件名称
        /// </summary>
        /// <param name="originalFileName"></param>
        /// <returns></returns>
        public static string GenerateImageFileName(string originalFileName)
        {
            // The original name, extension included, is kept whole after the timestamp and dash.
            return String.Format("{0}-{1}", DateTimeUtil.GetTimeStampString(), originalFileName);
        }

        /// <summary>
        /// 生成图片文件在本地的路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GenerateImageFilePath(string fileName)
        {
            string imageDir = App.OriginalImagesDir;
            // Path.Combine returns fileName unchanged if it is already a rooted path.
            return Path.Combine(imageDir, fileName);
        }
    }
}
