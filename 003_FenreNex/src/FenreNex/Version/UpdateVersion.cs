using System;
using System.Diagnostics;
using System.Net;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using EvmeRen.Util;
using FenreNex.API;

namespace FenreNex.Version
{
    /// <summary>
    /// Compares the version file on the server with this program's version, and offers the
    /// download when the server's is newer.
    /// </summary>
    public class UpdateVersion
    {
        public event EventHandler<VersionEventArgs> UpdateCompleteEvent;

        private readonly string tag;
        private readonly int minimumShowMs;

        public UpdateVersion(string tag, int minimumShowMs)
        {
            this.tag = tag;
            this.minimumShowMs = minimumShowMs;
        }

        /// <summary>
        /// Blocks until the check is done. With alwaysComplete false, returns false and raises no
        /// event when there is no newer version; otherwise UpdateCompleteEvent comes, not before
        /// minimumShowMs, with a message when the check failed.
        /// </summary>
        public bool CheckClientVersion(bool alwaysComplete)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            string message = string.Empty;
            bool hasNewVersion = false;
            try
            {
                HttpWebRequest request = WebRequest.Create(ApiConfig.VERSION_JSON_URL) as HttpWebRequest;
                VersionInfo info = JsonUtil.Deserialize<VersionInfo>(request.DownloadStringAsync().Wait());
                hasNewVersion = new System.Version(info.version) > new System.Version(App.ProductVersion);
                if (hasNewVersion)
                    showUpdateInfo(info);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} 检查版本失败: {1}", tag, e.Message);
                message = string.Format("检查版本失败,原因:{0}", e.Message);
            }

            if (!alwaysComplete && !hasNewVersion && string.IsNullOrEmpty(message))
                return false;

            int restMs = minimumShowMs - (int)stopwatch.ElapsedMilliseconds;
            if (restMs > 0)
                Thread.Sleep(restMs);
            UpdateCompleteEvent?.Invoke(this, new VersionEventArgs(message));
            return true;
        }

        private void showUpdateInfo(VersionInfo info)
        {
            bool accepted = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                accepted = new UpdateInfoWindow(info).ShowDialog() == true;
            });
            // 打开新版本的下载地址
            if (accepted)
                Process.Start(info.url);
        }
    }
}
