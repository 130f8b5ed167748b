/*
 * Keeps a SQLite table of scan cache entries and offers listing, insert-or-update, single delete
 * and full clear. Each entry is a testId with a useTime text value. The table is created on first
 * use of the class. Filters handed to the inherited helpers are built as text, with quotes doubled
 * by escapeValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using FenreNex.Scan;

namespace FenreNex.DB
{
    class CacheBLL : SQLiteBLL
    {
        private static readonly string CacheTable = "SCANCACHE"; // 表名必须跟历史版本保持一致，否则不能读取历史版本的数据

        static CacheBLL()
        {
            if (!isTableExist(CacheTable))
                createScanCacheTable();
        }

        private static void createScanCacheTable()
        {
            string sql = string.Format("CREATE TABLE {0} (testId varchar(20), useTime varchar(20))", CacheTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, sql);
        }

        public static List<ScanCache> GetScanCacheDatas()
        {
            List<ScanCache> testDatas = new List<ScanCache>();
            string sql = string.Format("SELECT * FROM {0}", CacheTable);
            SQLiteCommand command = SQLiteDAL.CreateCommand(CONNECTION_STRING, sql);
            // The using block disposes the reader even if a read throws; every column comes back
            // as text.
            using (IDataReader reader = SQLiteDAL.ExecuteReader(command, sql, null))
            {
                while (reader.Read())
                {
                    ScanCache cache = new ScanCache();
                    cache.testId = reader["testId"].ToString();
                    cache.useTime = reader["useTime"].ToString();
                    testDatas.Add(cache);
                }
            }
            return testDatas;
        }

        internal static void SetScanCacheData(ScanCache cache)
        {
            // This is an insert-or-update keyed on testId: the existence check uses a text filter,
            // and the writes use placeholders. For testId O'B the filter reads testId = 'O''B'; a
            // null testId formats as testId = ''.
            string sql = string.Format("testId = '{0}'", escapeValue(cache.testId));
            string exeSql = string.Empty;
            if (isDataExist(CacheTable, sql))
            {
                exeSql = string.Format("UPDATE {0} SET useTime = @useTime WHERE testId = @testId", CacheTable);
                // Arguments follow placeholder order in the SQL, which here is useTime before
                // testId.
                SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, exeSql, cache.useTime, cache.testId);
            }
            else
            {
                exeSql = string.Format("INSERT INTO {0} (testId, useTime) values (@testId, @useTime)", CacheTable);
                SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, exeSql, cache.testId, cache.useTime);
            }
        }

        public static void DeleteScanCacheData(string testId)
        {
            string sql = string.Format("testId='{0}'", escapeValue(testId));
            deleteData(CacheTable, sql);
        }

        public static void ClearCacheTable()
        {
            clearTableData(CacheTable);
        }

        private static string escapeValue(string value)
        {
            // Doubles each single quote so the value stays inside its quoted SQL literal; null
            // passes through.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
