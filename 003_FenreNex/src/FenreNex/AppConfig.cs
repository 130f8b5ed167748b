using System.IO;
using System.Runtime.Serialization;
using EvmeRen.CommonUtil;
using EvmeRen.Util;

namespace FenreNex
{
    /// <summary>
    /// The client's settings, kept in AppConfig.json in the program folder. Every member is
    /// optional; a missing one reads as false or null, the same as after Reset.
    /// </summary>
    [DataContract]
    public class AppConfig
    {
        private string filePath;

        /// <summary>
        /// 测试环境：homeUrl 生效，登录界面显示当前地址
        /// </summary>
        [DataMember(IsRequired = false)]
        public bool debug { get; set; }

        [DataMember(IsRequired = false)]
        public bool isBeta { get; set; }

        [DataMember(IsRequired = false)]
        public string homeUrl { get; set; }

        [DataMember(IsRequired = false)]
        public bool isScanerCompare { get; set; }

        [DataMember(IsRequired = false)]
        public bool notCombineSubChips { get; set; }

        [DataMember(IsRequired = false)]
        public bool supportStudentNumberBarcode { get; set; }

        [DataMember(IsRequired = false)]
        public bool twainShowUI { get; set; }

        [DataMember(IsRequired = false)]
        public bool syncScan { get; set; }

        /// <summary>
        /// 本地试卷模板目录，设置后不再下载模板
        /// </summary>
        [DataMember(IsRequired = false)]
        public string localPaperTemplatesDir { get; set; }

        [DataMember(IsRequired = false)]
        public bool useLocalItemInfos { get; set; }

        [DataMember(IsRequired = false)]
        public bool ignoreCmpUpdate { get; set; }

        [DataMember(IsRequired = false)]
        public bool skipLoading { get; set; }

        [DataMember(IsRequired = false)]
        public bool ignoreMissPage { get; set; }

        [DataMember(IsRequired = false)]
        public bool supportHandWrite { get; set; }

        [DataMember(IsRequired = false)]
        public bool skipUpload { get; set; }

        /// <summary>
        /// A missing file gives the defaults; Save then creates it.
        /// </summary>
        public static AppConfig Load(string filePath)
        {
            AppConfig config = File.Exists(filePath) ? JsonUtil.Deserialize<AppConfig>(File.ReadAllText(filePath)) : new AppConfig();
            config.filePath = filePath;
            return config;
        }

        public void Save()
        {
            File.WriteAllText(filePath, JsonUtil.Serialize(this));
        }

        /// <summary>
        /// Restores the defaults in memory only; Save writes them.
        /// </summary>
        public void Reset()
        {
            ObjectUtil.Update(new AppConfig(), this);
        }
    }
}
