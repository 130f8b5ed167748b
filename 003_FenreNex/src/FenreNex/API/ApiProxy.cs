/*
 * Sends signed HTTP POST requests to the exam API and turns each JSON reply into an
 * ApiResultEventArgs that carries either a typed result or error info. The small proxy subclasses
 * fill their argument dictionary and post from the constructor, and static helpers such as Login
 * build a dictionary directly; both funnel into Execute. Execute runs the request on the calling
 * thread when the callback is null and otherwise on a background scheduler, handing the result to
 * the callback. The private Post picks a form-urlencoded or multipart body and signs the URL with
 * a timestamp. It stores the serverTime of each successful reply in static state that signs later
 * requests, while the two Get overloads download a URL as text without signing.
 */
using System;
using System.Collections.Generic;

using System.Net;

using EvmeRen.Util;



using System.Security.Cryptography;
using System.Reactive.Linq;
using System.IO;
using System.Reactive;
using System.Reactive.Threading.Tasks;

namespace FenreNex.API
{
    /// <summary>
    /// Requests a session for a teacher; unlike the other proxies it posts from the constructor
    /// only when a callback is given, leaving the null-callback case to SyncPost.
    /// </summary>
    public class ApiProxySession : ApiProxy
    {
        public ApiProxySession(string teacherID, Action<ApiResultEventArgs> callback) :
            base(ApiConfig.API_SESSION, 1, callback)
        {
            arguments.Add("teacherID", teacherID);

            if (callback != null)
            {
                this.Post<ApiResultSession>();
            }
        }

        /// <summary>
        /// Returns the session result only when the proxy was built with a null callback, because
        /// Execute then runs synchronously; with a callback it starts another background request
        /// and returns null. The reply is deserialized as ApiResultSession.
        /// </summary>
        public ApiResultEventArgs SyncPost<ResultType>()
        {
            return this.Post<ApiResultSession>();
        }
    }

    /// <summary>
    /// Each proxy below fills arguments and posts from its constructor: with a callback the request
    /// runs in the background, and with a null callback it runs synchronously during construction,
    /// where the returned result has nowhere to go.
    /// </summary>
    public class ApiProxyTestLiankaoSchools : ApiProxy
    {
        public ApiProxyTestLiankaoSchools(string teacherID, string testID, Action<ApiResultEventArgs> callback) :
            base(ApiConfig.API_TEST_LIANKAO_SCHOOLS, 2, callback)
        {
            arguments.Add("teacherID", teacherID);
            arguments.Add("testID", testID);

            this.Post<SchoolList>();
        }
    }

    public class ApiProxyTestLiankaoStudents : ApiProxy
    {
        public ApiProxyTestLiankaoStudents(string teacherID, string testID, string schoolID, Action<ApiResultEventArgs> callback) :
            base(ApiConfig.API_TEST_LIANKAO_STUDENTS, 3, callback)
        {
            arguments.Add("teacherID", teacherID);
            arguments.Add("testID", testID);

            arguments.Add("schoolID", schoolID);

            this.Post<StudentInfoList>();
        }
    }

    public class ApiProxyTestStudents : ApiProxy
    {
        public ApiProxyTestStudents(string teacherID, string testID, Action<ApiResultEventArgs> callback) :
            base(ApiConfig.API_TEST_STUDENTS, 2, callback)
        {
            arguments.Add("teacherID", teacherID);
            arguments.Add("testID", testID);

            this.Post<StudentInfoList>();
        }
    }

    public class ApiProxyTestGet : ApiProxy
    {
        public ApiProxyTestGet(string teacherID, string testID, Action<ApiResultEventArgs> callback) :
            base(ApiConfig.API_TEST_GET, 2, callback)
        {
            arguments.Add("teacherID", teacherID);
            arguments.Add("testID", testID);

            this.Post<TestInfo>();
        }
    }

    public class ApiProxyTestItemInfos : ApiProxy
    {
        public ApiProxyTestItemInfos(string paperId, Action<ApiResultEventArgs> callback) :
            base(ApiConfig.API_TEST_ITEM_INFOS, 1, callback)
        {
            // The key is spelled paperId here, unlike the ID-suffixed keys of the other proxies.
            arguments.Add("paperId", paperId);

            this.Post<ItemInfoList>();
        }
    }


    /// <summary>
    /// Base for the constructor-driven proxies and host of the static request pipeline; instance
    /// state only holds the endpoint, arguments and callback for one request.
    /// </summary>
    public abstract class ApiProxy
    {
        // 请求参数
        protected string api;
        /// <summary>
        /// Keys become form fields or query parameters; Dictionary.Add throws on a repeated key, so
        /// each subclass adds each name once.
        /// </summary>
        protected Dictionary<string, string> arguments;
        protected string[] files;

        // 请求返回
        protected ApiResultEventHandler handler;

        /// <summary>
        /// Null selects synchronous execution in Execute; otherwise this receives the result from
        /// the scheduler that ran the request.
        /// </summary>
        protected Action<ApiResultEventArgs> callback;

        protected ApiProxy(string api, int argumentCount, Action<ApiResultEventArgs> callback)
        {
            this.api = api;
            // argumentCount is only the initial capacity; adding more keys still works.
            this.arguments = new Dictionary<string, string>(argumentCount);
            this.callback = callback;
        }

        protected ApiResultEventArgs Post<ResultType>()
        {
            // Instance requests never send files, so they always take the form-urlencoded path.
            return ApiProxy.Execute<ResultType>(api, this.arguments, null, callback); 
        }

        // 记录服务器时间戳...
        private static long lastServerTime = 0;

        /// <summary>
        /// 返回'时间戳'，如果服务器有返回serverTime使用服务器时间，否则使用本地时间
        /// </summary>
        private static string GetTimeStamp()
        {
            // Zero means no successful reply has been seen yet, so local Unix seconds are used;
            // for example, 90.7 seconds after the epoch, Convert.ToInt64 rounds to 91.
            if (lastServerTime == 0)
            {
                return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
            }
            else
            {
                // After any successful reply the stamp is that reply's serverTime as sent, not
                // advanced by elapsed local time, so consecutive requests can carry the same
                // stamp.
                return lastServerTime.ToString();
            }
        }

        /// <summary>
        /// 签名 时间戳-md5
        /// </summary>
        private static string MakeSign()
        {
            // The same stamp goes into the hash and into the returned text, so the receiver can
            // recompute the hash from the visible stamp.
            var timeStamp = GetTimeStamp();

            var s = timeStamp + "<SIGN_SECRET>";

            var provider = new MD5CryptoServiceProvider();
            // Encoding.Default is platform-dependent, unlike the UTF-8 used for request bodies.
            var hashs = provider.ComputeHash(System.Text.Encoding.Default.GetBytes(s));
            // BitConverter yields dash-separated uppercase pairs; removing dashes and lowercasing
            // gives 32 hex digits, so a stamp of 91 produces "91-" followed by those digits.
            var sHash = BitConverter.ToString(hashs).Replace("-", "").ToLower();
            return timeStamp + "-" + sHash;
        }

        private static string MakeURL(string api)
        {
            // The sign is appended with '?', so api is expected to carry no query of its own;
            // MakePostRequestWithFiles appends further parameters after it.
            return ApiConfig.BASE_URL + api + "?sign=" + ApiProxy.MakeSign();
        }

        private static HttpWebRequest MakePostRequest(string api, Dictionary<string, string> arguments)
        {
            var sUrl = MakeURL(api);

            Console.WriteLine(sUrl);

            HttpWebRequest request = WebRequest.Create(sUrl) as HttpWebRequest;
            // Read/write operations time out after 10 s and the whole request after 15 s; the
            // multipart path sets neither, so the defaults apply there.
            request.ReadWriteTimeout = 10000;
            request.Timeout = 15000;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // With no arguments nothing is written and no ContentLength is set, so the POST goes
            // out with an empty body.
            if (arguments != null && arguments.Count > 0)
            {

                var request_body = HttpUtil.MakeUrlEncodedBody(arguments);

                // Bodies containing the password field are not echoed to the console.
                if (!arguments.ContainsKey("userpwd"))
                    Console.WriteLine(request_body);

                // ContentLength must be the UTF-8 byte count, not the string length, or non-ASCII
                // values would make the declared length wrong.
                byte[] formData = System.Text.UTF8Encoding.UTF8.GetBytes(request_body);

                request.ContentLength = formData.Length;

                // 发送请求...
                using (var requestStream = request.GetRequestStream())
                    requestStream.Write(formData, 0, formData.Length);
            }
            return request;
        }


        /// <summary>
        /// Builds a multipart body whose parts are only the files; arguments travel in the URL
        /// query instead. Every file is read fully into memory first so the exact ContentLength is
        /// known before the request stream opens.
        /// </summary>
        private static HttpWebRequest MakePostRequestWithFiles(string api, Dictionary<string, string> arguments, string[] files)
        {
            var sUrl = HttpUtil.AppendMoreQuery(MakeURL(api), arguments);
            Console.WriteLine(sUrl);

            HttpWebRequest request = WebRequest.Create(sUrl) as HttpWebRequest;

            request.Method = "POST";
            var boundary = HttpUtil.MakeBoundary();
            request.ContentType = "multipart/form-data; boundary=" + boundary;

            
            var files_data = new byte[files.Length][];
            int totleLength = 0;
            for(int i = 0; i < files.Length; ++i)
            {
                var file = files[i];
                // Parts are named file1, file2 and so on in array order; the original file name
                // goes into the part header.
                var name = "file" + (i + 1);
                var filename = Path.GetFileName(file);
                var content_type = MimeUtil.GetMimeType(file);
                var head_string = HttpUtil.MakeFileFormDataHead(boundary, name, filename, content_type);
                var head = System.Text.UTF8Encoding.UTF8.GetBytes(head_string);
                // ReadAllBytes throws for a missing file; Post turns that into error info before
                // anything is sent.
                var file_bytes = File.ReadAllBytes(file);

                var CRLF = System.Text.UTF8Encoding.UTF8.GetBytes("\r\n");

                var file_data_len = head.Length + file_bytes.Length;

                // Each part is header bytes, file bytes and a CRLF; a 100-byte header and a
                // 2000-byte file give a 2102-byte part.
                byte[] file_data = new byte[file_data_len + CRLF.Length];

                var head_offset = head.Length;
                var file_offset = file_bytes.Length;
                var crlf_offset = CRLF.Length;

                Array.Copy(head, 0, file_data, 0, head_offset);
                Array.Copy(file_bytes, 0, file_data, head_offset, file_offset);
                Array.Copy(CRLF, 0, file_data, head_offset + file_offset, crlf_offset);

                // 保存...
                files_data[i] = file_data;


                // The running total must match exactly what is written below, since ContentLength
                // is declared before writing.
                totleLength += file_data_len + CRLF.Length;
                Console.Write(head_string);
                // Only text/plain content is echoed; other files log their byte count.
                if (content_type == "text/plain")
                    Console.Write(System.Text.UTF8Encoding.UTF8.GetString(file_bytes));
                else
                    Console.Write("<{0} bytes>", file_bytes.Length);
                Console.Write("\r\n");
            }
            // The closing boundary line is counted in the total and written after all parts; with
            // an empty files array it is the whole body.
            var lastBoundaryLine = HttpUtil.MakeLastBoundaryLine(boundary);
            Console.Write(lastBoundaryLine);
            var lastBoundaryLineBytes = System.Text.UTF8Encoding.UTF8.GetBytes(lastBoundaryLine);
            totleLength += lastBoundaryLineBytes.Length;

            request.ContentLength = totleLength;

            using (var requestStream = request.GetRequestStream())
            {
                for(int i = 0; i < files.Length; ++i)
                {
                    var file_data = files_data[i];
                    requestStream.Write(file_data, 0, file_data.Length);
                }

                requestStream.Write(lastBoundaryLineBytes, 0, lastBoundaryLineBytes.Length);
            }

            return request;
        }

        /// <summary>
        /// Performs one blocking request and never returns null: success gives Json and Result, an
        /// ok=false reply gives Json and ErrorInfo parsed from the same text, and any exception
        /// gives only ErrorInfo.
        /// </summary>
        private static ApiResultEventArgs Post<ResultType>(string api, Dictionary<string, string> arguments, string[] files = null)
        {
            ApiResultEventArgs args = null;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream stream = null;
            StreamReader reader = null;
            try
            {
                // A null files array selects the urlencoded body; any non-null array, even an
                // empty one, selects multipart.
                if (files == null)
                    request = MakePostRequest(api, arguments);
                else
                    request = MakePostRequestWithFiles(api, arguments, files);

                response = request.GetResponse() as HttpWebResponse;
                stream = response.GetResponseStream();
                reader = new StreamReader(stream, System.Text.UTF8Encoding.UTF8);
                var json = reader.ReadToEnd();
                Console.WriteLine(json);

                args = new ApiResultEventArgs();
                args.Json = json;

                // Every reply is first read as ApiBaseInfo to test ok before the typed parse.
                var apiBaseInfo = JsonUtil.Deserialize<ApiBaseInfo>(json);
                if (!apiBaseInfo.ok)
                {
                    // On failure Result stays null and lastServerTime is left unchanged.
                    args.ErrorInfo = JsonUtil.Deserialize<ApiErrorInfo>(json);
                    Console.WriteLine(args.ErrorInfo.errorMsg);
                }
                else
                {
                    // 设置服务器时间...
                    lastServerTime = apiBaseInfo.serverTime;
                    // Result is parsed only after ok is confirmed; the serverTime stored just
                    // above is shared by every request, foreground or background, and signs the
                    // next one.
                    args.Result =  JsonUtil.Deserialize<ResultType>(json);
                }
                
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);  
                // A fresh args replaces any partial one, so Json from a reply that failed to
                // deserialize is dropped.
                args = new ApiResultEventArgs();
                args.ErrorInfo = new ApiErrorInfo();
                // errorId carries the exception's HResult; one specific HResult gets a fixed
                // message in place of the exception text.
                args.ErrorInfo.errorId = e.HResult;
                if (e.HResult == unchecked((int)0x80131509))
                    args.ErrorInfo.errorMsg = "当前网络状况异常"; 
                else
                    args.ErrorInfo.errorMsg = e.Message;
            }
            finally
            {
                // Each resource is closed only if it was created, so a failure at any stage cleans
                // up what exists.
                if (reader != null) { reader.Close(); reader.Dispose(); }
                if (stream != null) { stream.Close(); stream.Dispose(); }
                if (response != null) { response.Close(); }
            }
            return args;
        }

        /// <summary>
        /// Unsigned asynchronous GET of a URL used as given; the callback gets the response text,
        /// or null on error, so callers must treat null as failure.
        /// </summary>
        public static void Get(string url, Action<string> callback)
        {
            var handler = Observer.Create<string>(
                (x) => callback.Invoke(x),
                (ex) => {
                    Console.WriteLine(ex.Message);
                    callback.Invoke(null);
                });

            Console.WriteLine(url);

            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            var xx = request.DownloadStringAsync();
            xx.Subscribe(handler);
        }

        /// <summary>
        /// Same download, but success and failure are told apart by Result versus ErrorMessage
        /// instead of by null.
        /// </summary>
        public static void Get(string url, Action<AsyncHttpResponseEventArgs> callback)
        {
            var handler = Observer.Create<string>(
                (x) => callback.Invoke(new AsyncHttpResponseEventArgs() { Result = x }),
                (ex) => callback.Invoke(new AsyncHttpResponseEventArgs() { ErrorMessage = ex.Message }));

            Console.WriteLine(url);

            var request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            var xx = request.DownloadStringAsync();
            xx.Subscribe(handler);
        }

        /// <summary>
        /// Central dispatch: a null callback makes the call synchronous and returns the result;
        /// otherwise Observable.Start runs Post on the default scheduler, the callback is invoked
        /// from there, and null is returned at once.
        /// </summary>
        private static ApiResultEventArgs Execute<ResultType>(string api, Dictionary<string, string> arguments, string[] filePathes, Action<ApiResultEventArgs> callback)
        {
            if (callback == null)
                return Post<ResultType>(api, arguments, filePathes);

            Func<ApiResultEventArgs> func = () => ApiProxy.Post<ResultType>(api, arguments, filePathes);
            var whenCompleted = Observable.Start(func);
            whenCompleted.Subscribe(
                    t => callback.Invoke(t),
                    ex => callback.Invoke(new ApiResultEventArgs() { ErrorInfo = new ApiErrorInfo() { errorMsg = ex.Message } })
                );

            return null;
        }
        

        /// <summary>
        /// Logs in through Execute; a null password omits userpwd entirely, and when present that
        /// key suppresses body logging.
        /// </summary>
        public static void Login(string username, string password, Action<ApiResultEventArgs> callback)
        {
            var arguments = new Dictionary<string, string>(2);
            arguments.Add("username", username);
            if (password != null) arguments.Add("userpwd", password);
            ApiProxy.Execute<AccountInfoBase>(ApiConfig.API_LOGIN, arguments, null, callback);
        }

        /// <summary>
        /// Uses the same endpoint as ApiProxyTestGet but parses the reply as TestList; it returns
        /// the result only when callback is null.
        /// </summary>
        public static ApiResultEventArgs UnionTest(string teacherID, string testID, Action<ApiResultEventArgs> callback = null)
        {
            var arguments = new Dictionary<string, string>(2);
            arguments.Add("teacherID", teacherID);
            arguments.Add("testID", testID);
            return ApiProxy.Execute<TestList>(ApiConfig.API_TEST_GET, arguments, null, callback);
        }

        public static void TestMine(string teacherID, Action<ApiResultEventArgs> callback)
        {
            var arguments = new Dictionary<string, string>(1);
            arguments.Add("teacherID", teacherID);
            ApiProxy.Execute<TestList>(ApiConfig.API_TEST_MINE, arguments, null, callback);
        }


        /// <summary>
        /// The caller's examIds string is sent under the testID key and parsed as MultTestInfo.
        /// </summary>
        public static void TestMineByExamIds(string examIds, Action<ApiResultEventArgs> callback)
        {
            var arguments = new Dictionary<string, string>(1);
            arguments.Add("testID", examIds);
            ApiProxy.Execute<MultTestInfo>(ApiConfig.API_TEST_SCANNER, arguments, null, callback);
        }

        /// <summary>
        /// With a non-null filePathes, testID and the other fields go into the URL query and the
        /// files into the multipart body; a null filePathes falls back to a urlencoded body.
        /// accountNumber is omitted when null.
        /// </summary>
        public static ApiResultEventArgs ExamPaperUpload2(string testID, string teacherID, string studentId, string[] filePathes, string accountNumber, Action<ApiResultEventArgs> callback = null)
        {
            var arguments = new Dictionary<string, string>();
            arguments.Add("testID", testID);
            arguments.Add("teacherID", teacherID);
            arguments.Add("studentId", studentId);
            if(accountNumber != null) arguments.Add("accountNumber", accountNumber);
            return ApiProxy.Execute<UpLoadInfoBase>(ApiConfig.API_EXAMPAPER_UPLOAD2, arguments, filePathes, callback);
        }

        public static ApiResultEventArgs ExamPaperDelete2(string testID, string teacherID, string[] studentIds, Action<ApiResultEventArgs> callback = null)
        {
            var arguments = new Dictionary<string, string>(3);
            arguments.Add("testID", testID);
            arguments.Add("teacherID", teacherID);
            // IDs are joined with ';', so {"5","9"} becomes "5;9" and an empty array an empty
            // value; a null array throws here, before Execute runs.
            arguments.Add("studentIds", String.Join(";", studentIds));
            return ApiProxy.Execute<ApiBaseInfo>(ApiConfig.API_EXAMPAPER_DELETE2, arguments, null, callback);
        }

    }
}
