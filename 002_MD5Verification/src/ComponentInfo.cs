/*
 * Data contracts for the manifest JSON: a components array of entries, each with a relative file
 * name, a numeric version and an optional MD5 hash.
 */
using System.Runtime.Serialization;



namespace MD5Verification
{
   
    [DataContract]
    public class ComponentInfo
    {

        [DataMember(IsRequired = true)]
        public string name { get; set; }

        [DataMember(IsRequired = true)]
        public double version { get; set; }

        [DataMember(IsRequired = false)]
        public string md5 { get; set; }

    }

    [DataContract]
    public class Component
    {
        [DataMember(IsRequired = true)]
        public ComponentInfo[] components { get; set; }
    }
}
