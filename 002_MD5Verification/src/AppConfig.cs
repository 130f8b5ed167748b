/*
 * Optional settings read from AppConfig.json, used only to redirect the manifest download when
 * debug is on.
 */
using System.Runtime.Serialization;



namespace MD5Verification
{
    [DataContract]
    public class AppConfig
    {
        [DataMember(IsRequired = false)]
        public bool debug { get; set; }

        [DataMember(IsRequired = false)]
        public string homeUrl { get; set; }
    }
}
