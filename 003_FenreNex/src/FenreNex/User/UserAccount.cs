/*
 * Data contract for one cached login. userID is required, while password and userName may be
 * missing. The two comparison methods split identity (userID) from the other fields.
 */
using System;
using System.Runtime.Serialization;

namespace FenreNex.User
{
    [DataContract]
    public class UserAccount
    {
        [DataMember(IsRequired = true)]
        public string userID { get; set; }

        [DataMember(IsRequired = false)]
        public string password { get; set; }

        [DataMember(IsRequired = false)]
        public string userName { get; set; }

        /// <summary>
        /// 考虑到TeacherInfo对象没有唯一标示AccountInfo的属性，
        /// 所以通过考察这些对象的原有属性来代替is类型判断
        /// </summary>
        public bool EqualsWithPrimaryProperty(UserAccount that)
        {
            // Calls Equals on this instance's userID, so a null userID here throws.
            return userID.Equals(that.userID);
        }

        public bool EqualsWithAllSecondaryProperties(UserAccount that)
        {
            // The static string.Equals treats two nulls as equal and does not throw on null.
            return string.Equals(password, that.password) && string.Equals(userName, that.userName);
        }
    }
}
