/*
 * Sets up one SQLite database file under the application's data folder and gives subclasses static
 * helpers that build SQL text from table names and condition strings and pass it to SQLiteDAL. The
 * static constructor runs before any helper is used, so the connection string is set and the file
 * exists by the time a subclass touches a table.
 */
namespace FenreNex.DB
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using FenreNex.Scan;

    public class SQLiteBLL
    {
        private static readonly string DBASE_NAME;
        protected static readonly string CONNECTION_STRING;
        /// <summary>
        /// The file is created only when it is missing, so an existing database and its tables are
        /// kept between runs.
        /// </summary>
        static SQLiteBLL()
        {
            DBASE_NAME = "YJYSQLite.db";
            string fileName = Path.Combine(App.AppDataPath, DBASE_NAME);
            CONNECTION_STRING = string.Format("Data Source={0};", fileName);
            if (!File.Exists(fileName))
                createDatabase(fileName);
        }

        private static void createDatabase(string dbaseName)
        {
            SQLiteConnection.CreateFile(dbaseName);
        }

        /// <summary>
        /// Rows are counted first, and the DELETE is sent only when the count is nonzero.
        /// </summary>
        protected static void clearTableData(string tableName)
        {
            if (!isTableEmpty(tableName))
            {
                string cmdText = string.Format("DELETE FROM {0}", tableName);
                SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, cmdText);
            }
        }

        private static bool isTableEmpty(string tableName)
        {
            string cmdText = string.Format("SELECT COUNT(*) FROM {0}", tableName);
            var res = SQLiteDAL.ExecuteScalar(CONNECTION_STRING, cmdText);
            return Convert.ToInt32(res) == 0;
        }

        /// <summary>
        /// sqlite_master holds one row per schema object, so a count of exactly 1 means a table
        /// with that name exists.
        /// </summary>
        protected static bool isTableExist(string tableName)
        {
            string cmdText = string.Format("SELECT COUNT(*) FROM sqlite_master WHERE TYPE='table' AND NAME='{0}';", tableName);
            var res = SQLiteDAL.ExecuteScalar(CONNECTION_STRING, cmdText);
            return Convert.ToInt32(res) == 1;
        }

        /// <summary>
        /// The condition is pasted into the WHERE clause as raw SQL text, so callers must quote and
        /// escape any string values in it themselves.
        /// </summary>
        protected static void deleteData(string tableName, string condition)
        {
            string cmdText = string.Format("DELETE FROM {0} WHERE {1};", tableName, condition);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, cmdText);
        }

        /// <summary>
        /// Any positive count means at least one row matches the condition.
        /// </summary>
        protected static bool isDataExist(string tableName, string condition)
        {
            string cmdText = string.Format("SELECT COUNT(1) FROM {0} WHERE {1}", tableName, condition);
            var res = SQLiteDAL.ExecuteScalar(CONNECTION_STRING, cmdText);
            return Convert.ToInt32(res) > 0;
        }
    }
}
