using System.IO;

namespace EvmeRen.Util
{
    public static class FileUtil
    {
        /// <summary>
        /// 폴더가 없으면 만든다
        /// </summary>
        public static void CreateDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 두 파일의 내용이 바이트 단위로 같은지 비교한다
        /// </summary>
        public static bool SameContents(string filePath1, string filePath2)
        {
            return ArrayUtil.Equals(File.ReadAllBytes(filePath1), File.ReadAllBytes(filePath2));
        }
    }
}
