/*
 * Carries a successful login to SuccessLoginAction. It holds either the teacher details or the
 * scan account details, plus the typed account number.
 */
using System;
using FenreNex.API;

namespace FenreNex.User
{
    public class LoginEventArgs:EventArgs
    {


        #region Instance Properities
        public API.TeacherInfo TeacherInfo { get; set; }
        public string AccountNumber { get; set; }
        public ScanAccountInfo ScanAccountInfo { get; set; }

        #endregion

        #region 构造器
        public LoginEventArgs()
        {
        }
        #endregion
    }
}
