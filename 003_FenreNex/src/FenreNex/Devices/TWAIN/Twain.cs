/*
 * Drives a TWAIN scanner through a hidden Dynamsoft DynamicDotNetTwain control and hands each
 * scanned page to the application as a JPEG file. The usual order is: GetDeviceInfos lists
 * sources, SelectDevice opens one and applies FixedConfig, then StartScan or ContinueScan runs a
 * batch. Each transferred page is saved under App.OriginalImagesDir and announced through
 * ImageEvent; the end of a batch disables the source and raises ScanEndEvent. TwainCapsManager
 * applies settings by property name or as raw capabilities and remembers the values it replaced,
 * which Dispose restores before closing the source.
 */
using Dynamsoft.DotNet.TWAIN;
using Dynamsoft.DotNet.TWAIN.Enums;
using Dynamsoft.DotNet.TWAIN.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using EvmeRen.CommonUtil;
using EvmeRen.Util;

namespace FenreNex.Devices.TWAIN
{
    public class Twain
    {
        #region 成员变量

        private const int SYNC_SCAN_XFER_COUNT = 2; // 同步扫描ADF每次同时传输张数
        /// <summary>
        /// Raised once per saved page with the JPEG path. The sender passed is null, so subscribers
        /// must take everything from the arguments.
        /// </summary>
        public EventHandler<ImageEventArgs> ImageEvent;
        public EventHandler ScanEndEvent;

        private DynamicDotNetTwain dynamicDotNetTwain;
        private TwainCapsManager twainCapsManager;
        /// <summary>
        /// Keys are DynamicDotNetTwain property names resolved by reflection. Each value must have
        /// the property's exact type, because the change is checked with Equals: 200.0f matches a
        /// float property, whereas an int 8 would not equal a short 8 and the check would report
        /// failure. XferCount -1 asks the source for all available pages in one batch.
        /// MaxImagesInBuffer 1 pairs with the RemoveAllImages call after each page.
        /// </summary>
        private readonly Dictionary<string, object> FixedConfig = new Dictionary<string, object>() {
            { "IfFeederEnabled", true },
            { "IfDuplexEnabled", true },
            { "Resolution", 200.0f },
            { "PixelType", TWICapPixelType.TWPT_GRAY }, 
            { "BitDepth", (short)8 },
            { "JPEGQuality", (short)75 },
            { "MaxImagesInBuffer", (short)1 },
            { "XferCount", (short)-1 },
        };
        /// <summary>
        /// Numbers pages in the saved file names; it starts at 1 and only ResetImageIndex sets it
        /// back.
        /// </summary>
        private int imageIndex = 1;
        #endregion

        #region 构造函数

        public Twain()
        {
            dynamicDotNetTwain = new DynamicDotNetTwain("YOUR-DYNAMSOFT-PRODUCT-KEY");
            dynamicDotNetTwain.Visibility = System.Windows.Visibility.Hidden;
            dynamicDotNetTwain.OpenSourceManager();
            dynamicDotNetTwain.OnPostTransfer += DynamicDotNetTwain_OnPostTransfer;
            dynamicDotNetTwain.OnPostAllTransfers += DynamicDotNetTwain_OnPostAllTransfers;
            dynamicDotNetTwain.OnTransferError += DynamicDotNetTwain_OnTransferError;
            dynamicDotNetTwain.OnTransferCancelled += DynamicDotNetTwain_OnTransferCancelled;
            dynamicDotNetTwain.OnSourceUIClose += DynamicDotNetTwain_OnSourceUIClose;
            twainCapsManager = new TwainCapsManager(dynamicDotNetTwain);
        }
        

        #endregion

        #region TwainEventHandler

        private void DynamicDotNetTwain_OnSourceUIClose(object sender, System.Windows.RoutedEventArgs e)
        {
            Console.WriteLine("DynamicDotNetTwain_OnSourceUIClose");
        }

        private void DynamicDotNetTwain_OnTransferCancelled(object sender, System.Windows.RoutedEventArgs e)
        {
            Console.WriteLine("DynamicDotNetTwain_OnTransferCancelled");
        }

        /// <summary>
        /// Only disables the source; ScanEndEvent is not raised on this path.
        /// </summary>
        private void DynamicDotNetTwain_OnTransferError(object sender, System.Windows.RoutedEventArgs e)
        {
            Console.WriteLine("DynamicDotNetTwain_OnTransferError");
            dynamicDotNetTwain.DisableSource();
        }

        /// <summary>
        /// StopScan also calls this directly, so it must not rely on its sender or arguments.
        /// </summary>
        private void DynamicDotNetTwain_OnPostAllTransfers(object sender, System.Windows.RoutedEventArgs e)
        {
            dynamicDotNetTwain.DisableSource();
            ScanEndEvent?.Invoke(this, null);
        }

        private void DynamicDotNetTwain_OnPostTransfer(object sender, System.Windows.RoutedEventArgs e)
        {
            // Example: with imageIndex 42 the name ends in -000042.jpg; the prefix comes from
            // DateTimeUtil.GetTimeStampString.
            string fileName = string.Format("{0}-{1:000000}.jpg", DateTimeUtil.GetTimeStampString(), imageIndex);
            string pn = Path.Combine(App.OriginalImagesDir, fileName);
            dynamicDotNetTwain.SaveAsJPEG(pn, 0);
            // Clearing the buffer after each save keeps at most one image in memory, so the next
            // page is always at buffer index 0.
            dynamicDotNetTwain.RemoveAllImages();
            imageIndex++;

            ImageEvent?.Invoke(null, new ImageEventArgs { FilePath = pn });
        }
        #endregion

        #region 功能函数

        /// <summary>
        /// Teardown order matters. Transfers are cancelled and the source disabled first. The caps
        /// are then rolled back while the source is still open to accept them. Only after that are
        /// the source and source manager closed and the control detached and disposed. Setting the
        /// field to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (dynamicDotNetTwain != null)
            {
                dynamicDotNetTwain.CancelAllPendingTransfers();
                dynamicDotNetTwain.DisableSource();
                twainCapsManager.Rollback();
                dynamicDotNetTwain.CloseSource();
                dynamicDotNetTwain.CloseSourceManager();
                ControlUtil.RemoveFromParent(dynamicDotNetTwain);
                dynamicDotNetTwain.Dispose();
                dynamicDotNetTwain = null;
            }
        }

        /// <summary>
        /// Disables and closes any current source first, so listing ends the previous selection and
        /// SelectDevice must be called again. Returns null, not an empty array, when no source is
        /// found. Each entry's index is its position in the source list, which SelectDevice takes
        /// back.
        /// </summary>
        public DeviceInfo[] GetDeviceInfos()
        {
            dynamicDotNetTwain.DisableSource();
            dynamicDotNetTwain.CloseSource();
            var count = dynamicDotNetTwain.SourceCount;
            if (count > 0)
            {
                DeviceInfo[] infos = new DeviceInfo[count];
                for (short i = 0; i < count; i++)
                {
                    DeviceInfo info = new DeviceInfo();
                    info.deviceType = DeviceType.Twain;
                    var name = dynamicDotNetTwain.SourceNameItems(i);
                    info.name = _CorrectName(name);
                    info.index = i;
                    infos[i] = info;
                }
                return infos;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// If the name contains the fixed fragment in oldName, only that fragment is replaced by
        /// the label below; other names pass through unchanged.
        /// </summary>
        private string _CorrectName(string name)
        {
            string oldName = "�ľ���";
            if (name.Contains(oldName))
            {
                return name.Replace(oldName, "阅卷仪");
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Returns false at the first failing step and leaves what was done so far in place. Caps
        /// applied before a failure are already in the backup, so Dispose still rolls them back.
        /// </summary>
        public bool SelectDevice(int index)
        {
            if (dynamicDotNetTwain == null)
            {
                return false;
            }

            if (!dynamicDotNetTwain.SelectSourceByIndex(index))
            {
                Console.WriteLine("TWAIN 选择数据源失败");
                return false;
            }
            if (!dynamicDotNetTwain.OpenSource())
            {
                Console.WriteLine("TWAIN 打开数据源失败");
                return false;
            }

            dynamicDotNetTwain.IfShowUI = App.Config.twainShowUI;
            dynamicDotNetTwain.IfModalUI = true;
                       
            if (!twainCapsManager.SetCaps(FixedConfig))
            {
                Console.WriteLine("TWAIN 设置固定配置失败");
                return false;
            }

            //同步扫描
            if (App.Config.syncScan)
            {
                // Set after SetCaps so it replaces the XferCount -1 from FixedConfig; in sync mode
                // each batch then carries two pages, and ContinueScan starts the next one.
                dynamicDotNetTwain.XferCount = SYNC_SCAN_XFER_COUNT;
            }

            Console.WriteLine("TWAIN Brightness = {0}", dynamicDotNetTwain.Brightness);
            Console.WriteLine("TWAIN Contrast = {0}", dynamicDotNetTwain.Contrast);
            return true;
        }

        /// <summary>
        /// Enabling the source starts acquisition; pages then arrive through OnPostTransfer, and
        /// the batch ends through OnPostAllTransfers. An exception from the control is turned into
        /// false.
        /// </summary>
        public bool StartScan()
        {

            try
            {
                dynamicDotNetTwain.EnableSource();
            }
            catch (Exception)
            {
                Console.WriteLine("dynamicDotNetTwain.EnableSource failed");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts the next batch in sync mode. When the scanner can report paper presence and the
        /// feeder is empty, it returns false without scanning; a scanner that cannot report it
        /// always goes on.
        /// </summary>
        public bool ContinueScan()
        {
            if (dynamicDotNetTwain.IfPaperDetectable)
            {
                if (!dynamicDotNetTwain.IfFeederLoaded)
                {
                    return false; // 不继续扫描, 等待页面处理完成
                }
            }

            dynamicDotNetTwain.XferCount = SYNC_SCAN_XFER_COUNT;
            // If the source does not keep the new value, the source is closed and reopened and the
            // value is set once more before scanning.
            if ( dynamicDotNetTwain.XferCount != SYNC_SCAN_XFER_COUNT )
            {
                dynamicDotNetTwain.CloseSource();
                dynamicDotNetTwain.OpenSource();
                dynamicDotNetTwain.XferCount = SYNC_SCAN_XFER_COUNT;
            }

            return StartScan();
        }

        /// <summary>
        /// Cancels what is still queued, then runs the normal end-of-batch handler, so the source
        /// is disabled and ScanEndEvent is raised right away.
        /// </summary>
        public void StopScan()
        {
            dynamicDotNetTwain.CancelAllPendingTransfers();
            DynamicDotNetTwain_OnPostAllTransfers(this, new System.Windows.RoutedEventArgs());
        }

        /// <summary>
        /// 重置图片序号
        /// </summary>
        public void ResetImageIndex()
        {
            imageIndex = 1;
        }
        #endregion
    }

    internal class TwainCapsManager
    {
        private DynamicDotNetTwain dynamicDotNetTwain; // TWAIN 对象
        /// <summary>
        /// Holds, per name, the value just before the most recent successful change. For common
        /// caps that is the raw property value; for custom ones it is a TwainCap snapshot, which
        /// lets Rollback send each back through the same path. Settings that needed no change are
        /// never entered.
        /// </summary>
        private Dictionary<string, object> _backup; // CAPS 备份

        public TwainCapsManager(DynamicDotNetTwain dynamicDotNetTwain)
        {
            this.dynamicDotNetTwain = dynamicDotNetTwain;
            this._backup = new Dictionary<string, object>();
        }

        public bool SetCaps(Dictionary<string, object> inputs)
        {
            return _SetCaps(inputs, _backup);
        }

        /// <summary>
        /// Passes no backup so restoring records nothing, and ignores failures so one setting that
        /// cannot be restored does not stop the rest.
        /// </summary>
        public void Rollback()
        {
            _SetCaps(_backup, null, true);
        }

        private bool _SetCaps(Dictionary<string, object> inputs, Dictionary<string, object> backup, bool ignoreFail = false)
        {
            var dtwain = dynamicDotNetTwain;
            foreach (var item in inputs)
            {
                var pname = item.Key;      // 属性名称
                var newValue = item.Value; // 期望的新值
                // Without ignoreFail the loop stops at the first failure; settings applied before
                // it stay applied and stay in the backup.
                if (!_SetCap(dtwain, pname, newValue, backup) && !ignoreFail)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool _SetCap(DynamicDotNetTwain dtwain, string pname, object newValue, Dictionary<string, object> backup)
        {
            // DynamiceDotNetTwain.CapGet 和 CapSet 只能获取和设置常见 Twain caps
            // 对于一些不常见的 caps, 需要通过 DynamicDotNetTwain.CustomGet 和 CustomSet 获取和设置
            // 使用 CustomSet 和 CustomGet 时, 通过约定好的自定义属性, 反射到 DynamicDotNetTwain.CapGet 或者 CapSet 进行处理
            System.Type type = dtwain.GetType();
            // A key that names a public property of the control goes the property route; any other
            // key needs a TwainCap value. Example: Resolution is set as a property, while a name
            // with no property and a plain number is rejected.
            System.Reflection.PropertyInfo pinfo = type.GetProperty(pname);
            if (pinfo == null)
            {
                if (!(newValue is TwainCap))
                {
                    return false; // 目前只支持自定义TWAIN属性
                }
                return _SetCustomCap(dtwain, newValue as TwainCap, pname, backup);
            }
            else
            {
                return _SetCommonCap(dtwain, pinfo, newValue, pname, backup);
            }
        }

        private static bool _SetCommonCap(object obj, System.Reflection.PropertyInfo pinfo, object newValue, string pname, Dictionary<string,object> backup = null)
        {
            // 检查当前值是否与期望值一致
            object curValue = pinfo.GetValue(obj, null);
            // Equal values skip the set entirely and add nothing to the backup, so Rollback leaves
            // that property alone.
            if (!newValue.Equals(curValue))
            {
                // 设置目标属性
                try
                {
                    pinfo.SetValue(obj, newValue, null);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return false; // 设置 TWAIN 属性值失败
                }

                // 检查 TWAIN 属性是否设置成功
                if (!newValue.Equals(pinfo.GetValue(obj, null)))
                {
                    Console.WriteLine("TWAIN 属性设置失败: {0}, {1} => {2}", pname, curValue, newValue);
                    return false; // 设置 TWAIN 属性值失败
                }

                // 属性设置成功, 记录属性旧值
                if (backup != null)
                {
                    if (backup.ContainsKey(pname))
                    {
                        backup.Remove(pname);
                    }
                    backup.Add(pname, curValue);
                }
            }

            Console.WriteLine("TWAIN {0} = {1}", pname, newValue);
            return true; // 操作成功
        }

        private static bool _SetCustomCap(DynamicDotNetTwain dtwain, TwainCap twainCap, string pname, Dictionary<string, object> backup)
        {
            // Selecting the capability first lets the read below and the CapSet call act on it.
            dtwain.Capability = (TWCapability)twainCap.Capability;
            TwainCap curCap = null;
            // The current state is read into a fresh TwainCap before CapType and the values are
            // overwritten, since the read takes them from the same control fields. During Rollback
            // the backup is null, so no read happens.
            if (backup != null)
            {
                curCap = new TwainCap();
                curCap.Capability = twainCap.Capability;
                if (!_GetCustomCap(dtwain, curCap))
                {
                    return false;
                }
            }

            dtwain.CapType = (TWCapType)twainCap.CapType;
            // ENUMERATION also needs the current index; ONEVALUE and any other type fall to the
            // single-value path.
            switch (dtwain.CapType)
            {
                case TWCapType.TCAP_ARRAY:
                    _SetCapItems(dtwain, twainCap);
                    break;
                case TWCapType.TCAP_ENUMERATION:
                    _SetCapItems(dtwain, twainCap);
                    dtwain.CapCurrentIndex = twainCap.CapCurrentIndex;
                    break;
                case TWCapType.TCAP_RANGE:
                    _SetCapRange(dtwain, twainCap);
                    break;
                default:
                    _SetCapValue(dtwain, twainCap);
                    break;
            }

            if (!dtwain.CapSet())
            {
                Console.WriteLine(dtwain.ErrorString);
                return false;
            }

            // 属性设置成功, 记录属性旧值
            if (backup != null)
            {
                if (backup.ContainsKey(pname))
                {
                    backup.Remove(pname);
                }
                backup.Add(pname, curCap);
            }

            return true;
        }

        private static bool _SetCapValue(DynamicDotNetTwain dtwain, TwainCap twainCap)
        {
            // A non-null string takes precedence over the numeric value.
            if (twainCap.CapValueString == null)
            {
                dtwain.CapValue = twainCap.CapValue;
            }
            else
            {
                dtwain.CapValueString = twainCap.CapValueString;
            }
            return true;
        }

        private static bool _SetCapRange(DynamicDotNetTwain dtwain, TwainCap twainCap)
        {
            dtwain.CapMinValue = twainCap.CapMinValue;
            dtwain.CapMaxValue = twainCap.CapMaxValue;
            dtwain.CapStepSize = twainCap.CapStepSize;
            dtwain.CapCurrentValue = twainCap.CapCurrentValue;
            return true;
        }

        private static bool _SetCapItems(DynamicDotNetTwain dtwain, TwainCap twainCap)
        {
            // Strings win over numbers when both are set. CapNumItems is set to the array length
            // before the items are written by index.
            if (twainCap.CapItemStrings != null)
            {
                int count = twainCap.CapItemStrings.Length;
                dtwain.CapNumItems = count;
                for (int i = 0; i < count; i++)
                {
                    dtwain.SetCapItemsString(i, twainCap.CapItemStrings[i]);
                }
                return true;
            }
            else if (twainCap.CapItems != null)
            {
                int count = twainCap.CapItems.Length;
                dtwain.CapNumItems = count;
                for (int i = 0; i < count; i++)
                {
                    dtwain.SetCapItems(i, twainCap.CapItems[i]);
                }
                return true;
            }
            else
            {
                // With neither array set, nothing is written and false comes back.
                return false;
            }
        }

        private static bool _GetCustomCap(DynamicDotNetTwain dtwain, TwainCap twainCap)
        {
            // CapGet loads the selected capability into the control, including its CapType, which
            // the switch below reads.
            if (!dtwain.CapGet())
            {
                Console.WriteLine(dtwain.ErrorString);
                return false;
            }

            switch (dtwain.CapType)
            {
                case TWCapType.TCAP_ARRAY:
                    _GetCapItems(dtwain, twainCap);
                    break;
                case TWCapType.TCAP_ENUMERATION:
                    _GetCapItems(dtwain, twainCap);
                    twainCap.CapCurrentIndex = dtwain.CapCurrentIndex;
                    break;
                case TWCapType.TCAP_ONEVALUE:
                    twainCap.CapValue = dtwain.CapValue;
                    twainCap.CapValueString = dtwain.CapValueString;
                    break;
                case TWCapType.TCAP_RANGE:
                    twainCap.CapMinValue = dtwain.CapMinValue;
                    twainCap.CapMaxValue = dtwain.CapMaxValue;
                    twainCap.CapStepSize = dtwain.CapStepSize;
                    twainCap.CapCurrentValue = dtwain.CapCurrentValue;
                    break;
                default:
                    // An unknown container type fails the read, so _SetCustomCap gives up before
                    // changing anything.
                    Console.WriteLine("TWAIN CapGet() invalid CapType {0}", dtwain.CapType);
                    return false;
            }

            return true;
        }

        private static bool _GetCapItems(DynamicDotNetTwain dtwain, TwainCap twainCap)
        {
            int count = dtwain.CapNumItems;
            // With no items both arrays stay null.
            if (count <= 0)
            {
                return false;
            }

            // Each item is read both as text and as a number, and a single null text makes the
            // whole list numeric. Example: three items whose second text is null give CapItems of
            // three numbers and leave CapItemStrings null.
            string[] itemStrings = new string[count];
            double[] itemValues = new double[count];
            bool hasItemString = true;
            for (int i = 0; i < count; i++)
            {
                itemStrings[i] = dtwain.GetCapItemsString(i);
                if (itemStrings[i] == null)
                {
                    hasItemString = false;
                }
                itemValues[i] = dtwain.GetCapItems(i);
            }
            
            if (hasItemString)
            {
                twainCap.CapItemStrings = itemStrings;
            }
            else
            {
                twainCap.CapItems = itemValues;
            }
            return true;
        }
    }
}
