/*
 * Backs a device picker dialog. It wraps the given devices in an observable collection, preselects
 * the first one, and loads the show-UI and sync-scan flags from App.Config. Both commands end in
 * selectedDevice, which writes the flags back and invokes CloseAction only when a device is
 * selected.
 */
using System;
using System.Collections.ObjectModel;
using EvmeRen.MVVM;
using FenreNex.Resource.Controls;
using EvmeRen.WPFUtil;

namespace FenreNex.Devices
{
    public class SelectDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the owning window and invoked once a selection is confirmed, so the dialog can
        /// close.
        /// </summary>
        public Action CloseAction;
        bool isShowConfigWindow = false;
        bool isSyncScan = false;
        public bool IsSyncScan
        {
            get { return isSyncScan; }
            set { isSyncScan = value; RaisePropertyChanged("IsSyncScan"); }
        }
        public bool IsShowConfigWindow
        {
            get { return isShowConfigWindow; }
            set { isShowConfigWindow = value; RaisePropertyChanged("IsShowConfigWindow"); }
        }
        public DeviceInfo SelectedDevice { get; set; }
        public ObservableCollection<DeviceInfo> DeviceInfos { get; set; }

        public RelayCommand<object> ButtonCommand { get; set; }
        public RelayCommand<object> DeviceSelectedCommand { get; set; }

        public SelectDeviceViewModel(DeviceInfo[] deviceInfos)
        {
            DeviceInfos = deviceInfos.ConvertToObservableCollection<DeviceInfo>();
            // With an empty device array, SelectedDevice stays null until the user picks one.
            setDefaultSelectedItem();
            ButtonCommand = new RelayCommand<object>(o => btnFunc(o));
            DeviceSelectedCommand = new RelayCommand<object>(o => deviceSelectedFunc(o));
            IsShowConfigWindow = App.Config.twainShowUI;
            IsSyncScan = App.Config.syncScan;
        }
        private void setDefaultSelectedItem()
        {
            if (DeviceInfos.Count > 0)
                SelectedDevice = DeviceInfos[0];
        }
        private void deviceSelectedFunc(object obj)
        {
            selectedDevice();
        }
        private void selectedDevice()
        {
            // App.Config is written only here, not in the property setters, so the flags are saved
            // only when a device is confirmed.
            if (SelectedDevice != null)
            {
                App.Config.twainShowUI = isShowConfigWindow;
                App.Config.syncScan = isSyncScan;
                CloseAction?.Invoke();
            }
        }
        private void btnFunc(object obj)
        {
            // Only the button warns about a missing selection; the selection command silently does
            // nothing in that case.
            if (SelectedDevice == null)
            {
                MessageBoxX.Warning("请选择扫描设备");
                return;
            }

            selectedDevice();
        }
    }
}
