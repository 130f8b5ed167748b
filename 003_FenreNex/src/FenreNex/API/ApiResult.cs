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
}
