using System.Web;

namespace EvmeRen.Util
{
    public static class MimeUtil
    {
        /// <summary>
        /// 확장자로 MIME 타입을 구한다 (.NET Framework 의 표를 쓴다, 모르는 확장자는 application/octet-stream)
        /// </summary>
        public static string GetMimeType(string path)
        {
            return MimeMapping.GetMimeMapping(path);
        }
    }
}
