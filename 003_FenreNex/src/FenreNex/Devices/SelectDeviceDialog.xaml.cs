/*
 * Window for picking one of the given devices, owned by the application's main window; its view
 * model ends the dialog through a callback.
 */
using System.Windows;
using System;
using MahApps.Metro.Controls;

namespace FenreNex.Devices
{
    /// <summary>
    /// SelectDeviceDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SelectDeviceDialog : MetroWindow
    {
        public SelectDeviceViewModel ViewModel;


        public SelectDeviceDialog(DeviceInfo[] deviceInfos)
        {
            Window main = Application.Current.MainWindow;
            this.Owner = main;
            InitializeComponent();
            this.ViewModel = new SelectDeviceViewModel(deviceInfos);
            // Setting DialogResult closes the window, which works only when it was shown with
            // ShowDialog.
            this.ViewModel.CloseAction = new Action(() => { this.DialogResult = true; });
            this.DataContext = ViewModel;
        }

    }
}
