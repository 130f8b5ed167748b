/*
 * Keeps a local SQLite table of students whose scan results wait for upload, one row per student
 * and main test. The static constructor creates the table the first time the class is used, and
 * every method reaches the database through SQLiteBLL and SQLiteDAL with the shared connection
 * string. Rows are added one at a time by SetUploadData, which builds an escaped SQL string, or in
 * bulk by SetUploadDatas, which hands setUploadDataTable to a transaction helper that reuses one
 * parameterised command. GetUploadDatas and DeleteUploadDatas both select by main test id and
 * school id, where school id 0 stands for every school.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FenreNex.Scan;
using System.Data.SQLite;
using System.Data.Common;
using FenreNex.API;
using System.Windows;

namespace FenreNex.DB
{
    class UploadBLL : SQLiteBLL
    {
        /// <summary>
        /// Name of the table, set once in the static constructor and used by every query below.
        /// </summary>
        static readonly String UploadTable;

        /// <summary>
        /// Runs once, before any static member of the class is first used, so the table exists
        /// before any read or write.
        /// </summary>
        static UploadBLL()
        {
            UploadTable = "SCANUPLOAD";

            if (!SQLiteBLL.isTableExist(UploadTable))
                createUploadTable();
        }

        static void createUploadTable()
        {
            // The column order here matters: setUploadDataTable inserts by position with no column
            // list, so its eleven parameters must follow this order.
            String sql = String.Format("CREATE TABLE {0} (mainTestId varchar(20), is_scan interger, schoolId interger, studentId interger, studentName nvarchar(30), studentNumber varchar(30), uniqueNumber varchar(30), teacherId varchar(30), testId varchar(30), zipDir varchar(50), sliceCount interger)",UploadTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, sql);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, and turns null
        /// into an empty string; for example O'Neil becomes O''Neil.
        /// </summary>
        static String escape(String value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 上传数据记录
        /// </summary>
        /// <param name="mainTestId"></param>
        /// <param name="upLoadInfo"></param>
        internal static void SetUploadData(String mainTestId, UpLoadStudentModel upLoadInfo)
        {
            StudentInfo studentInfo = upLoadInfo.studentInfo;
            // Every text field goes through escape; the numeric fields are written as they are,
            // also inside quotes.
            String sql = String.Format("INSERT INTO {0} (mainTestId, is_scan, schoolId, studentId, studentName, studentNumber, uniqueNumber, teacherId, testId, zipDir, sliceCount) values ('{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}')", UploadTable, escape(mainTestId), studentInfo.is_scan, studentInfo.schoolId, studentInfo.studentId, escape(studentInfo.studentName), escape(studentInfo.studentNumber), escape(studentInfo.uniqueNumber), escape(upLoadInfo.teacherId), escape(upLoadInfo.testId), escape(upLoadInfo.zipDir), upLoadInfo.sliceCount);
            SQLiteDAL.ExecuteNonQuery(SQLiteBLL.CONNECTION_STRING, sql);
        }

        /// <summary>
        /// 获取上传数据
        /// </summary>
        /// <param name="mainTestId"></param>
        /// <param name="schoolId"></param>
        /// <returns></returns>
        internal static List<UpLoadStudentModel> GetUploadDatas(String mainTestId, int schoolId)
        {
            List<UpLoadStudentModel> list = new List<UpLoadStudentModel>();

            // -1 is the value ScanData.schoolId gives when no school is chosen, and it returns an
            // empty list without touching the database.
            if (schoolId == -1)
                return list;

            // Reads every row and keeps those for this main test in the loop, comparing mainTestId
            // as a string.
            String query = String.Format("SELECT * FROM {0}", UploadTable);
            using (SQLiteCommand cmd = SQLiteDAL.CreateCommand(SQLiteBLL.CONNECTION_STRING, query))
            using (IDataReader reader = SQLiteDAL.ExecuteReader(cmd, query, null))
            {
                while (reader.Read())
                {
                    if (reader["mainTestId"].ToString() == mainTestId)
                    {
                        StudentInfo studentInfo = new StudentInfo();
                        studentInfo.is_scan = Convert.ToInt32(reader["is_scan"]);
                        studentInfo.schoolId = Convert.ToInt32(reader["schoolId"]);
                        studentInfo.studentId = Convert.ToInt32(reader["studentId"]);
                        studentInfo.studentName = reader["studentName"].ToString();
                        studentInfo.studentNumber = reader["studentNumber"].ToString();
                        studentInfo.uniqueNumber = reader["uniqueNumber"].ToString();

                        UpLoadStudentModel item = new UpLoadStudentModel();
                        item.studentInfo = studentInfo;
                        item.teacherId = reader["teacherId"].ToString();
                        item.testId = reader["testId"].ToString();
                        item.zipDir = reader["zipDir"].ToString();
                        item.sliceCount = Convert.ToInt32(reader["sliceCount"]);

                        list.Add(item);
                    }
                }
            }

            // School id 0 returns rows for every school; any other id keeps only that school's
            // rows, e.g. 5 keeps only rows whose schoolId is 5.
            if (schoolId == 0)
                return list;
            else
                return list.Where(t => t.studentInfo.schoolId == schoolId).ToList();
        }

        /// <summary>
        /// 删除上传成功数据
        /// </summary>
        /// <param name="mainTestId"></param>
        /// <param name="schoolId"></param>
        internal static void DeleteUploadDatas(String mainTestId, int schoolId)
        {
            // With mainTestId "12" and schoolId 5 the filter is mainTestId='12' AND schoolId=5;
            // with schoolId 0 it becomes "1 = 1", so the rows of every school for that test are
            // deleted.
            String where = String.Format("mainTestId='{0}' AND {1}", escape(mainTestId), schoolId == 0 ? "1 = 1" : "schoolId=" + schoolId);
            SQLiteBLL.deleteData(UploadTable, where);
        }

        /// <summary>
        /// 清空本地测缓存表
        /// </summary>
        internal static void ClearUploadDatas()
        {
            // Removes all rows of every test, unlike DeleteUploadDatas.
            SQLiteBLL.clearTableData(UploadTable);
        }

        /// <summary>
        /// 插入多份上传数据记录
        /// </summary>
        /// <param name="upLoadStudents"></param>
        /// <param name="mainTestId"></param>
        internal static void SetUploadDatas(String mainTestId, List<UpLoadStudentModel> upLoadStudents)
        {
            // Does nothing for a null or empty list. The list and mainTestId are passed in this
            // order because setUploadDataTable reads them back as obj[0] and obj[1].
            if (upLoadStudents != null && upLoadStudents.Count() > 0)
                SQLiteDAL.ExecuteNonQueryByTransaction(SQLiteBLL.CONNECTION_STRING, 11, setUploadDataTable, upLoadStudents, mainTestId);
        }

        /// <summary>
        /// 多份上传数据记录
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="obj"></param>
        private static void setUploadDataTable(DbCommand cmd, Object[] obj)
        {
            // Any other argument shape is ignored, and no row is written.
            if (obj != null && obj.Length == 2)
            {
                List<UpLoadStudentModel> upLoadStudents = obj.GetValue(0) as List<UpLoadStudentModel>;
                String mainTestId = obj.GetValue(1).ToString();

                if (upLoadStudents.Count > 0)
                {
                    // Uses a positional insert, so it depends on the column order in
                    // createUploadTable; the command must already hold eleven parameters, since
                    // indexes 0 to 10 are set below.
                    cmd.CommandText = string.Format("insert into {0} values (?,?,?,?,?,?,?,?,?,?,?)", UploadTable);
                    foreach (var item in upLoadStudents)
                    {
                        StudentInfo studentInfo = item.studentInfo;
                        // The same command is reused: its parameter values are overwritten and it
                        // is run once for each student.
                        cmd.Parameters[0].Value = mainTestId;
                        cmd.Parameters[1].Value = studentInfo.is_scan;
                        cmd.Parameters[2].Value = studentInfo.schoolId;
                        cmd.Parameters[3].Value = studentInfo.studentId;
                        cmd.Parameters[4].Value = studentInfo.studentName;
                        cmd.Parameters[5].Value = studentInfo.studentNumber;
                        cmd.Parameters[6].Value = studentInfo.uniqueNumber;
                        cmd.Parameters[7].Value = item.teacherId;
                        cmd.Parameters[8].Value = item.testId;
                        cmd.Parameters[9].Value = item.zipDir;
                        cmd.Parameters[10].Value = item.sliceCount;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
