/*
 * Holds the server addresses and relative endpoint paths the client uses. The absolute URLs are
 * computed, not fixed: the static constructor fills them once from App.Config, and ResetApiConfig
 * can be called again later to rebuild them after the configuration changes. The relative paths
 * are constants. The signing constants sit beside them.
 */
namespace FenreNex.API
{
    /// <summary>
    /// The derived URL properties have private setters, so ResetApiConfig is the only place that
    /// changes them.
    /// </summary>
    static class ApiConfig
    {
        #region 域名、接口定义
        /// <summary>
        /// 基本域名
        /// </summary>
        public static string HOME_URL { get; private set; }

        /// <summary>
        /// API基本域名，网站域名+csclient
        /// </summary>
        public static string BASE_URL { get; private set; }

        /// <summary>
        /// 模板基础路径
        /// </summary>
        public static string API_LOAD_PAPER_TEMPLATE { get; private set; }

        /// <summary>
        /// 获取新版本的路径
        /// </summary>
        public static string VERSION_JSON_URL { get; private set; }

        /// <summary>
        /// 跳转到网站界面接口
        /// </summary>
        public static string GOTO_URL { get; private set; }

        /// <summary>
        /// 在网站上完成登录
        /// </summary>
        public const string SESSION_URL = "/login/web.html?session=";

        #endregion

        // 签名用的key
        public const string AUTH_KEY = "<AUTH_KEY>";
        // 签名参数的key
        public const string SIGN = "sign";

        /// <summary>
        /// API接口相对路径：教师扫描帐号激活接口
        /// </summary>
        public const string API_LOGIN = "/login.html";

        /// <summary>
        /// API接口相对路径：获取时间戳接口
        /// </summary>
        public const string API_TIMESTAMP = "/login/timestamp.html";

        /// <summary>
        /// API接口相对路径：获取扫描新试卷后端返回的考试结构
        /// </summary>
        public const string API_TEST_MINE = "/test/mine.html";

        /// <summary>
        /// API接口相对路径：获取扫描班级试卷后端返回的班级信息
        /// </summary>
        public const string API_TEST_SCANNER = "/test/exam-info.html";
        /// <summary>
        /// API接口相对路径：获取扫描班级试卷后端返回的学生信息
        /// </summary>
        public const string API_TEST_STUDENTS = "/test/students.html";
        /// <summary>
        /// API接口相对路径：获取扫描班级试卷后端返回的联考信息
        /// </summary>
        public const string API_TEST_LIANKAO_SCHOOLS = "/test/liankao-schools.html";
        /// <summary>
        /// API接口相对路径：获取扫描班级试卷后端返回的联考学生信息
        /// </summary>
        public const string API_TEST_LIANKAO_STUDENTS = "/test/liankao-students.html";

        /// <summary>
        /// API接口相对路径：学生扫描新版本试卷接口
        /// </summary>
        public const string API_TEST_GET = "/test/get.html";

        /// <summary>
        /// API接口相对路径：学生扫描试卷会话接口
        /// </summary>
        public const string API_SESSION = "/api/session.html";

        /// <summary>
        /// API接口相对路径：扫描得到的图片上传接口
        /// </summary>
        public const string API_EXAMPAPER_UPLOAD = "/exampaper/upload.html";
        /// <summary>
        /// API接口相对路径：重考模拟练习上传相对路径
        /// </summary>
        public const string API_EXAMPAPER_UPLOAD2 = "/exampaper/upload.html";

        /// <summary>
        /// API接口相对路径：当原试卷扫描次后重新拉流水号试卷时，需要删除原试卷接口
        /// </summary>
        public const string API_EXAMPAPER_DELETE = "/exampaper/delete.html";
        /// <summary>
        /// API接口相对路径：考生扫描时的新流水号试卷无效后删除原试卷接口
        /// </summary>
        public const string API_EXAMPAPER_DELETE2 = "/exampaper/delete2.html";

        /// <summary>
        /// 题目信息接口
        /// </summary>
        public const string API_TEST_ITEM_INFOS = "/test/item-infos.html";

        /// <summary>
        /// Runs before any member of the class is first used, so HOME_URL and the derived URLs are
        /// filled before anyone reads them.
        /// </summary>
        static ApiConfig()
        {
            ResetApiConfig();
        }

        /// <summary>
        /// Public so the admin settings dialog can rebuild every derived URL after it changes
        /// App.Config. Re-reading the properties afterwards picks up the new host.
        /// </summary>
        public static void ResetApiConfig()
        {
            // Only a debug build that is not beta uses the configured homeUrl. Beta builds and
            // non-debug builds both use the fixed host.
            if (App.Config.debug && !App.Config.isBeta)
                HOME_URL = App.Config.homeUrl;
            else
                HOME_URL = "https://teacher.example";

            BASE_URL = HOME_URL + "/csclient";
            API_LOAD_PAPER_TEMPLATE = HOME_URL + "/uploads/paper-template/";
            GOTO_URL = BASE_URL + SESSION_URL;

            // A beta build always fetches the fixed beta version file, whatever HOME_URL is. Other
            // builds read version2.json under the current BASE_URL.
            if (App.Config.isBeta)
                VERSION_JSON_URL = "https://teacher.example/csclient/beta/version2.json";
            else
                VERSION_JSON_URL = BASE_URL + "/version2.json";
        }
    }
}
