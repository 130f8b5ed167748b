using System.Collections.Generic;
using System.Linq;
using FenreNex.DB;

namespace FenreNex.User
{
    /// <summary>
    /// The accounts saved on this machine, latest login first; AccountBLL holds the rows.
    /// </summary>
    public static class UserAccountManager
    {
        public static UserAccount[] GetUserAccounts()
        {
            return AccountBLL.GetUserAccounts();
        }

        /// <summary>
        /// Saves the account in place of any with the same userID, and puts it first.
        /// </summary>
        public static void Update(UserAccount account)
        {
            List<UserAccount> accounts = AccountBLL.GetUserAccounts().Where(t => !t.EqualsWithPrimaryProperty(account)).ToList();
            accounts.Insert(0, account);
            AccountBLL.ClearUserAccount();
            AccountBLL.SetUserAccounts(accounts);
        }
    }
}
