/*
 * Hosts the settings view: it makes a SetttingViewModel its data context, hooks the close button
 * and top grid to the shared WindowHelper handlers once loaded, and saves the configuration when
 * the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FenreNex.Resource.Controls;
using static FenreNex.Resource.Controls.WindowHelper;

namespace FenreNex.Main
{
    /// <summary>
    /// AdminSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AdminSettingWindow : WindowBase
    {
        public SetttingViewModel ViewModel;
        public AdminSettingWindow()
        {
            InitializeComponent();
            ViewModel = new SetttingViewModel();
            DataContext = ViewModel;
            Closed += AdminSettingWindow_Closed;
            Loaded += (o, e) =>
            {
                InitializeWindowResizer((int)Height, (int)Width);
                systemSetting();
            };
        }

        private void AdminSettingWindow_Closed(object sender, EventArgs e)
        {
            // Saving on Closed stores every edit made through the bound properties in one write,
            // whichever way the window was closed.
            ViewModel.SaveData();
        }

        private void systemSetting()
        {
            btnClose.Click += (o,ex)=> CloseHandle.Invoke(o,ex);
            topGrid.MouseLeftButtonDown += (o, ex) => MouseClickHandle.Invoke(o, ex);
        }
    }
}
