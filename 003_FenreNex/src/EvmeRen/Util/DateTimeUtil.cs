using System;

namespace EvmeRen.Util
{
    public static class DateTimeUtil
    {
        /// <summary>
        /// 파일 이름 앞에 붙이는 시각 문자열, 예: 20230507140309123 (정렬하면 시간 순서)
        /// </summary>
        public static string GetTimeStampString()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }
    }
}
