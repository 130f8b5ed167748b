namespace FenreNex.Devices
{
    /// <summary>
    /// Describes one scanner offered in the device dialog. obj is kept so the device object is
    /// opened only once.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// 设备类型
        /// </summary>
        public DeviceType deviceType { get; set; }
        /// <summary>
        /// 设备名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 设备索引
        /// </summary>
        public int index { get; set; }
        /// <summary>
        /// 设备对象,如果是Twain，可以转化为Source对象，保存这个对象是为了不重复开内存
        /// </summary>

        public object obj { get; set; }
    }
}
