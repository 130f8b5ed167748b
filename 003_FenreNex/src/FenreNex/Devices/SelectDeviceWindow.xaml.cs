/*
 * Dialog that presents SelectDeviceViewModel for the given devices. It returns with DialogResult
 * true when the view model confirms a selection, and it wires the close and drag handlers once
 * Loaded fires.
 */
using System.Windows;
using FenreNex.Resource.Controls;

namespace FenreNex.Devices
{
    /// <summary>
    /// Interaction logic for SelectDeviceWindow.xaml
    /// </summary>
    public partial class SelectDeviceWindow : WindowBase
    {
        public SelectDeviceViewModel ViewModel;

        public SelectDeviceWindow(DeviceInfo[] deviceInfos)
        {
            InitializeComponent();
            ViewModel = new SelectDeviceViewModel(deviceInfos);
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            ViewModel.CloseAction = () => this.DialogResult = true;
            DataContext = ViewModel;
            Loaded += (o,e) => systemSetting();
        }

        private void systemSetting()
        {
            btnClose.Click += (o, ex) => CloseHandle(o, ex);
            topGrid.MouseLeftButtonDown += (o, ex) =>
            {
                // Only single clicks are passed to MouseClickHandle, so double clicks are ignored.
                if (ex.ClickCount == 1)
                    MouseClickHandle(o, ex);
            };
            IsResizeRectangleVisible(false);
        }
    }
}
