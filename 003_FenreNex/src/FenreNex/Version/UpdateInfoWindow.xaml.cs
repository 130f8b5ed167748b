/*
 * Dialog that lists what a new version changes. The version text and one entry per description
 * line are set up before the window becomes its own DataContext. Start and Stop set DialogResult
 * to true or false for the caller.
 */
using FenreNex.Resource.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FenreNex.Version
{
    /// <summary>
    /// UpdateInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateInfoWindow : WindowBase
    {
        /// <summary>
        /// Plain properties with no change notification, so they must be set before DataContext.
        /// </summary>
        public string Version { get; set; }
        public List<UpdateInfo> Infos { get; set; }

        public class UpdateInfo
        {
            public string Info { get; set; }
            public UpdateInfo(string info)
            {
                Info = info;
            }
        }

        public UpdateInfoWindow(API.VersionInfo info)
        {
            InitializeComponent();

            Version = info.version;
            getInfos(info.describe);

            // Set after Version and Infos, so the bindings read the filled values.
            DataContext = this;

            Loaded += (o, e) => systemSetting();
        }

        private void systemSetting()
        {
            // Only single clicks go to MouseClickHandle; double clicks on the title area are
            // ignored.
            topGrid.MouseLeftButtonDown += (o, ex) => { if (ex.ClickCount == 1) MouseClickHandle(o, ex); };
        }

        private void getInfos(string describe)
        {
            Infos = new List<UpdateInfo>();

            // A null or empty description gives an empty list.
            if (!string.IsNullOrEmpty(describe))
            {
                // Splitting on '\n' and trimming removes a trailing '\r'. For example, "a\r\nb\n"
                // gives "a", "b" and "".
                string[] ds = describe.Split('\n');
                foreach (string s in ds)
                {
                    Infos.Add(new UpdateInfo(s.Trim()));
                }
            }
        }

        private void startUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns this value.
            DialogResult = true;
        }

        private void stopUpdate_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
