using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Text;

namespace EvmeRen.Util
{
    public static class HttpUtil
    {
        /// <summary>
        /// key1=value1&amp;key2=value2 형식, 키와 값은 URL 인코딩한다
        /// </summary>
        public static string MakeUrlEncodedBody(Dictionary<string, string> arguments)
        {
            return string.Join("&", arguments.Select(a => Uri.EscapeDataString(a.Key) + "=" + Uri.EscapeDataString(a.Value)));
        }

        /// <summary>
        /// 이미 쿼리가 있는 url (?sign=...) 뒤에 인자를 &amp; 로 더 붙인다
        /// </summary>
        public static string AppendMoreQuery(string url, Dictionary<string, string> arguments)
        {
            return url + "&" + MakeUrlEncodedBody(arguments);
        }

        public static string MakeBoundary()
        {
            return "----------" + DateTime.Now.Ticks.ToString("x");
        }

        /// <summary>
        /// multipart/form-data 의 파일 파트 머리 (뒤에 파일 내용과 CRLF 가 온다)
        /// </summary>
        public static string MakeFileFormDataHead(string boundary, string name, string filename, string contentType)
        {
            return "--" + boundary + "\r\n" +
                "Content-Disposition: form-data; name=\"" + name + "\"; filename=\"" + filename + "\"\r\n" +
                "Content-Type: " + contentType + "\r\n\r\n";
        }

        public static string MakeLastBoundaryLine(string boundary)
        {
            return "--" + boundary + "--\r\n";
        }

        /// <summary>
        /// 요청을 보내고 응답 본문을 UTF-8 문자열 하나로 내보낸 뒤 끝난다. 실패하면 오류를 내보낸다
        /// </summary>
        public static IObservable<string> DownloadStringAsync(this HttpWebRequest request)
        {
            return Observable.FromAsync(() => request.GetResponseAsync()).Select(response =>
            {
                using (response)
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            });
        }
    }
}
