using System;
using System.IO;
using System.Reflection;
using System.Windows;
using EvmeRen.Util;
using FenreNex.Main;

namespace FenreNex
{
    /// <summary>
    /// The start: shows LoadingWindow, which checks the version and then opens MainNewWindow, or
    /// MainNewWindow at once when skipLoading is set.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 程序所在目录
        /// </summary>
        public static readonly string ProgramDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// 本地数据库 YJYSQLite.db 所在目录
        /// </summary>
        public static readonly string AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenreNex");

        /// <summary>
        /// 临时目录，MD5Verification 不校验其中的文件
        /// </summary>
        public static readonly string TempDir = Path.Combine(ProgramDir, "temp");

        public static readonly string OriginalImagesDir = Path.Combine(TempDir, "images");

        public static readonly string PaperTemplatesDir = Path.Combine(TempDir, "templates");

        public static readonly string ProductName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;

        public static readonly string ProductVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        private static AppConfig config;

        /// <summary>
        /// Loaded from AppConfig.json in the program folder on first use.
        /// </summary>
        public static AppConfig Config
        {
            get
            {
                if (config == null)
                    config = AppConfig.Load(Path.Combine(ProgramDir, "AppConfig.json"));
                return config;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            FileUtil.CreateDirectory(AppDataPath);
            if (Config.skipLoading)
                new MainNewWindow().Show();
            else
                new Version.LoadingWindow().Show();
        }
    }
}
