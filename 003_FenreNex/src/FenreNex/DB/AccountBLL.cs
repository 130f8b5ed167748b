/*
 * Stores saved user accounts in a SQLite table and reads them back, encrypting each password with
 * Windows DPAPI on the way in and decrypting it on the way out. The static constructor creates the
 * table on first use of the class; reads, inserts and clearing then go through the inherited
 * SQLiteBLL helpers and connection string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using FenreNex.User;

namespace FenreNex.DB
{
    class AccountBLL : SQLiteBLL
    {
        private static readonly string AccountTable = "USERACCOUNT"; // 表名必须跟历史版本保持一致，否则不能读取历史版本的数据

        /// <summary>
        /// Runs once, before the first use of any member, so every method below can assume the
        /// table exists.
        /// </summary>
        static AccountBLL()
        {
            if (!isTableExist(AccountTable))
                createUserAccountTable();
        }

        private static void createUserAccountTable()
        {
            string sql = string.Format("CREATE TABLE {0} (id bigint identity(1,1) primary key, userID varchar(30), userName varchar(30), password varchar(30))", AccountTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING , sql);
        }

        /// <summary>
        /// Builds one UserAccount per row, in the order the reader returns rows; an empty table
        /// gives an empty array, not null.
        /// </summary>
        public static UserAccount[] GetUserAccounts()
        {
            List<UserAccount> accounts = new List<UserAccount>();
            string sql = string.Format("SELECT * FROM {0}", AccountTable);
            var command = SQLiteDAL.CreateCommand(CONNECTION_STRING, sql);
            var reader = SQLiteDAL.ExecuteReader(command, sql, null);
            while( reader.Read() )
            {
                UserAccount account = new UserAccount();
                account.password = unprotect(reader["password"].ToString());
                account.userID = reader["userID"].ToString();
                account.userName = reader["userName"].ToString();

                accounts.Add(account);
            }
            reader.Dispose();
            return accounts.ToArray();
        }

        /// <summary>
        /// Always appends a new row without looking for one with the same userID, so saving the
        /// same account twice leaves two rows. Values are listed in the order of their placeholders
        /// in the SQL text; keep the two in step when editing either.
        /// </summary>
        public static void SetUserAccount(UserAccount account)
        {
            string sql = string.Format("INSERT INTO {0} (userName, userID, password) values (@userName, @userID, @password)",
                AccountTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, sql,
                account.userName, account.userID, protect(account.password));
        }

        public static void SetUserAccounts(IEnumerable<UserAccount> accounts)
        {
            // Null or empty input writes nothing; otherwise each account becomes its own INSERT,
            // one call per row.
            if (accounts != null && accounts.Count() > 0)
            {
                string sql = string.Format("INSERT INTO {0} (userName, userID, password) values (@userName, @userID, @password)",
                AccountTable);
                foreach ( var account in accounts)
                    SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, sql,
                        account.userName, account.userID, protect(account.password));
            }
        }

        public static void ClearUserAccount()
        {
            clearTableData(AccountTable);
        }

        /// <summary>
        /// 密码只以当前Windows用户的DPAPI密文保存
        /// </summary>
        private static string protect(string password)
        {
            if (string.IsNullOrEmpty(password))
                return password;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// CurrentUser scope ties the ciphertext to one Windows user, so a value written under
        /// another user also fails here and comes back as its stored Base64 text.
        /// </summary>
        private static string unprotect(string stored)
        {
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return stored; // 历史版本保存的明文密码
            }
        }
    }
}
