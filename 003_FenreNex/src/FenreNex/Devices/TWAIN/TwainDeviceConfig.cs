/*
 * Data-contract classes for scanner settings. TwainCap holds one TWAIN capability in whichever
 * shape its container type needs, matching the fields TwainCapsManager copies to and from the
 * control. TwainDeviceConfig has no members.
 */
using System.Runtime.Serialization;

namespace FenreNex.Devices.TWAIN
{
    [DataContract]
    public class TwainDeviceConfig
    {

    }

    [DataContract]
    public class TwainCap
    {

        [DataMember(IsRequired = true)]
        public int Capability { get; set; }

        /// <summary>
        /// TwainCapsManager casts this to TWCapType; it decides which of the optional fields below
        /// are written or read.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int CapType { get; set; }

        [DataMember(IsRequired = false)]
        public double CapValue { get; set; }

        [DataMember(IsRequired = false)]
        public string CapValueString { get; set; }

        [DataMember(IsRequired = false)]
        public double[] CapItems { get; set; }

        [DataMember(IsRequired = false)]
        public string[] CapItemStrings { get; set; }

        [DataMember(IsRequired = false)]
        public int CapCurrentIndex { get; set; }

        [DataMember(IsRequired = false)]
        public double CapMinValue { get; set; }

        [DataMember(IsRequired = false)]
        public double CapMaxValue { get; set; }

        [DataMember(IsRequired = false)]
        public double CapStepSize { get; set; }

        [DataMember(IsRequired = false)]
        public double CapCurrentValue { get; set; }
    }
}
