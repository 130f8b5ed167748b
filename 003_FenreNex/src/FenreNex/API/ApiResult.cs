using System;

namespace FenreNex.API
{
    /// <summary>
    /// Parameter names used in API requests; they must match the server's names exactly.
    /// </summary>
    internal static class ApiParamNames
    {
        public const string testID = "testID";
        public const string teacherID = "teacherID";
        public const string schoolID = "schoolID";
        public const string studentNumber = "studentNumber";
        public const string studentId = "studentId";
        public const string accountNumber = "accountNumber";
    }

    public delegate void ApiResultEventHandler(object sender, ApiResultEventArgs e);

    /// <summary>
    /// Reply of an API call: the raw JSON and the parsed Result, or ErrorInfo when the call failed.
    /// </summary>
    public class ApiResultEventArgs : EventArgs
    {
        public string Json { get; set; }
        public object Result { get; set; }
        public ApiErrorInfo ErrorInfo { get; set; }
    }

    /// <summary>
    /// Reply of a plain GET: the body text, or the error message.
    /// </summary>
    public class AsyncHttpResponseEventArgs : EventArgs
    {
        public string Result { get; set; }
        public string ErrorMessage { get; set; }
    }
}
