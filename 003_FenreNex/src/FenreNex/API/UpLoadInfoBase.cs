/*
 * Reply to the exam-paper upload call in ApiProxy, with both counts required by its data contract.
 */
using System.Runtime.Serialization;

namespace FenreNex.API
{

    [DataContract]
    public class UpLoadInfoBase
    {
        /// <summary>
        /// 单次录入总数量
        /// </summary>
        [DataMember(IsRequired = true)]
        public int uploadCount { get; set; }

        /// <summary>
        /// 本次上传的数量
        /// </summary>
        [DataMember(IsRequired = true)]
        public int fileNumber { get; set; }
    }


}
