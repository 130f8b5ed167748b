/*
 * Stores scan results for a test in three SQLite tables: one row per page image, one per image
 * processing error and one per record state, each tagged with a mainTestId string and a school id.
 * Each Set method packs its rows and the id into a two-element object array and passes it, with a
 * callback, to SQLiteDAL.ExecuteNonQueryByTransaction. The callback fills positional parameters
 * and runs one insert per row. Each Get method reads the whole table, keeps rows whose mainTestId
 * matches and then filters by school in memory: -1 returns nothing and 0 returns all schools. Each
 * Delete method builds its WHERE condition by the same school rule.
 */
namespace FenreNex.DB
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Linq;
    using FenreNex.Scan;
    internal class ScanBLL : SQLiteBLL
    {
        /// <summary>
        /// One saved row per page image; ConvertSaveDatas flattens each grid model into one entry
        /// per cell.
        /// </summary>
        public class ScanSaveModel {
            #region prop
            public string uniqueNumber { get; set; }
            public int angle { get; set; }
            public string imageFilePath { get; set; }
            public int repeatCount { get; set; }
            public int state { get; set; }
            public int schoolId { get; set; }
            public int pageIndex { get; set; }
            #endregion
            /// <summary>
            /// Models whose IsNone() is true are skipped. The result is an empty array, never null,
            /// when nothing is left to save.
            /// </summary>
            public static ScanSaveModel[] ConvertSaveDatas(IEnumerable<DataGridModel> dataModels)
            {
                List<ScanSaveModel> res = new List<ScanSaveModel>();
                if (dataModels.Count() > 0)
                {
                    foreach (var item in dataModels)
                    {
                        if (!item.IsNone())
                        {
                            foreach (var ce in item.CellModels)
                            {
                                ScanSaveModel model = new ScanSaveModel();
                                model.uniqueNumber = item.UniqueNumber;
                                model.schoolId = item.SIDCode;
                                model.angle = ce.RotateTransform;
                                model.imageFilePath = ce.ImageSource;
                                model.repeatCount = ce.repeatCount;
                                model.state = (int)ce.State;
                                // IndexOf gives the cell's first position in CellModels, so a
                                // model with three distinct cells yields rows with pageIndex 0, 1
                                // and 2.
                                model.pageIndex = item.CellModels.IndexOf(ce);
                                res.Add(model);
                            }
                        }
                    }
                }
                return res.ToArray();
            }
        }

        /// <summary>
        /// The table names are assigned in the static constructor before the existence checks,
        /// because the create methods read these fields.
        /// </summary>
        static readonly string ScanTable;
        static readonly string ErrorTable;
        static readonly string PageTable;
        static readonly string RecordTable;
        static ScanBLL()
        {
            ScanTable = "SCANINFO";
            ErrorTable = "ERRORINFO";
            PageTable = "PageInfo";
            RecordTable = "NewScanInfo";
            // Calling the base helper triggers SQLiteBLL's static constructor first, so the
            // database file and connection string exist before these checks run.
            if (!SQLiteBLL.isTableExist(ScanTable))
                createScanDataTable();
            if (!SQLiteBLL.isTableExist(ErrorTable))
                creatErrorTable();
            if (!SQLiteBLL.isTableExist(RecordTable))
                createRecordTable();
        }

        #region ClearTable

        /// <summary>
        /// All rows are removed from the three tables, for every test and school, not just the
        /// current one.
        /// </summary>
        public static void ClearScanTable()
        {
            clearTableData(ErrorTable);
            clearTableData(ScanTable);
            clearTableData(RecordTable);
        }

        #endregion

        #region ScanInfo表操作

        private static void createScanDataTable()
        {
            // This column order is the positional order the insert in setScanDatas relies on:
            // mainTestId first, then the seven ScanSaveModel fields, ending with pageIndex.
            string cmdText = string.Format("CREATE TABLE {0} (" +
                "mainTestId varchar(20), " +
                "uniqueNumber varchar(30), angle interger, imageFilePath varchar(50), repeatCount interger, state interger, " +
                "schoolId interger, pageIndex interger)", ScanTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, cmdText);
        }

        /// <summary>
        /// 保存识别信息
        /// </summary>
        public static void SetScanDatas(string mainTestId, IEnumerable<DataGridModel> dataModels)
        {
            // ConvertSaveDatas never returns null, so the length is what matters; if every model
            // is IsNone, nothing is written and no transaction is started.
            ScanBLL.ScanSaveModel[] models = ScanSaveModel.ConvertSaveDatas(dataModels);
            if (models != null && models.Length > 0)
            {
                // The transaction callback takes one object array, so the models go in slot 0 and
                // the id in slot 1, matching what setScanDatas reads back.
                object[] objs = new object[2];
                objs.SetValue(models, 0);
                objs.SetValue(mainTestId, 1);
                SQLiteDAL.ExecuteNonQueryByTransaction(CONNECTION_STRING, 8, setScanDatas, objs);
            }
        }
        /// <summary>
        /// 加入ScanSaveModel 参数
        /// </summary>
        private static void setScanDatas(DbCommand cmd, object[] obj)
        {
            // SQLiteDAL calls this with a prepared command; the array layout must match the one
            // built in SetScanDatas.
            if (obj != null && obj.Length == 2)
            {
                ScanSaveModel[] models = obj.GetValue(0) as ScanSaveModel[];
                string mainTestId = obj.GetValue(1).ToString();
                if (!EvmeRen.Util.ArrayUtil.IsNullOrEmpty(models))
                {
                    // Parameters are filled by position, so indexes 0 to 7 must follow the column
                    // order in createScanDataTable. The same command is reused for every model,
                    // and its values are overwritten before each execute.
                    cmd.CommandText = string.Format("insert into {0} values (?,?,?,?,?,?,?,?)", ScanTable);
                    foreach (var item in models)
                    {
                        cmd.Parameters[0].Value = mainTestId;
                        cmd.Parameters[1].Value = item.uniqueNumber;
                        cmd.Parameters[2].Value = item.angle;
                        cmd.Parameters[3].Value = item.imageFilePath;
                        cmd.Parameters[4].Value = item.repeatCount;
                        cmd.Parameters[5].Value = item.state;
                        cmd.Parameters[6].Value = item.schoolId;
                        cmd.Parameters[7].Value = item.pageIndex;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// 获取某个考试的识别数据
        /// </summary>
        public static ScanSaveModel[] GetScanDatas(string mainTestId, int schoolId)
        {
            List<ScanSaveModel> list = new List<ScanSaveModel>();
            // -1 returns an empty array at once, without any query.
            if (schoolId == -1) return list.ToArray();
            string cmdText = string.Format("SELECT * FROM {0}", ScanTable);
            SQLiteCommand cmd = SQLiteDAL.CreateCommand(CONNECTION_STRING, cmdText);
            System.Data.IDataReader reader = SQLiteDAL.ExecuteReader(cmd, cmdText, null);
            while (reader.Read())
            {
                // The whole table is read and mainTestId is matched in C# with an ordinal,
                // case-sensitive comparison.
                if (mainTestId.Equals(reader["mainTestId"].ToString()))
                {
                    ScanSaveModel model = new ScanSaveModel();
                    model.uniqueNumber = reader["uniqueNumber"].ToString();
                    model.angle = Convert.ToInt32(reader["angle"]);
                    model.imageFilePath = reader["imageFilePath"].ToString();
                    model.repeatCount = Convert.ToInt32(reader["repeatCount"]);
                    model.state = Convert.ToInt32(reader["state"]);
                    model.schoolId = Convert.ToInt32(reader["schoolId"]);
                    model.pageIndex = Convert.ToInt32(reader["pageIndex"]);
                    list.Add(model);
                }
            }
            reader.Dispose();
            // 0 means every school; any other value keeps only rows with that schoolId, so 5 keeps
            // only rows saved with schoolId 5.
            if (schoolId == 0) return list.ToArray();
            else return list.Where(t => t.schoolId == schoolId).ToArray();
        }
        public static void DeleteScanDatas(string mainTestId, int schoolId)
        {
            // Single quotes in the id are doubled so it stays inside the SQL string literal, and a
            // null id becomes empty. schoolId 0 becomes the always-true 1 = 1, which removes every
            // school's rows for the test; ("A1", 3) gives mainTestId='A1' AND schoolId=3.
            string condition = string.Format("mainTestId='{0}' AND {1}", (mainTestId ?? string.Empty).Replace("'", "''"), schoolId == 0 ? "1 = 1" : "schoolId=" + schoolId);
            deleteData(ScanTable, condition);
        }
        #endregion

        #region ErrorInfo表操作

        private static void creatErrorTable()
        {
            // setErrorDatas follows this column order, and here schoolId comes last rather than
            // after state as in the scan table.
            string cmdText = string.Format("CREATE TABLE {0} (" +
                "mainTestId varchar(20), " +
                "type interger, libResult interger, imageFilePath nvarchar(30), pageNumber interger, processNumber interger, studentIndex interger, schoolId interger)", ErrorTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, cmdText);
        }
        /// <summary>
        /// 获取某个考试的识别错误信息
        /// </summary>
        public static ImageProcessError[] GetScanErrors(string mainTestId, int schoolId)
        {
            List<ImageProcessError> res = new List<ImageProcessError>();
            // Filtering works as in GetScanDatas: -1 returns nothing, 0 returns all schools, and
            // any other value must match schoolId exactly.
            if (schoolId == -1) return res.ToArray();
            string cmdText = string.Format("SELECT * FROM {0}", ErrorTable);
            SQLiteCommand cmd = SQLiteDAL.CreateCommand(CONNECTION_STRING, cmdText);
            System.Data.IDataReader reader = SQLiteDAL.ExecuteReader(cmd, cmdText, null);
            while (reader.Read())
            {
                if (mainTestId.Equals(reader["mainTestId"].ToString()))
                {
                    ImageProcessError error = new ImageProcessError();
                    // type is stored as its integer value and cast back to ImageProcessErrorType
                    // on read.
                    error.type = (ImageProcessErrorType)Convert.ToInt32(reader["type"]);
                    error.libResult = Convert.ToInt32(reader["libResult"]);
                    error.imageFilePath = reader["imageFilePath"].ToString();
                    error.schoolId = Convert.ToInt32(reader["schoolId"]);
                    error.pageNumber = Convert.ToInt32(reader["pageNumber"]);
                    error.processNumber = Convert.ToInt32(reader["processNumber"]);
                    error.studentIndex = Convert.ToInt32(reader["studentIndex"]);
                    res.Add(error);
                }
            }
            reader.Dispose();
            if (schoolId == 0) return res.ToArray();
            else return res.Where(t => t.schoolId == schoolId).ToArray();
        }
        /// <summary>
        /// 保存识别出来的错误信息
        /// </summary>
        public static void SetScanErrors(string mainTestId, List<ImageProcessError> errors)
        {
            // A null or empty list starts no transaction.
            if (errors != null && errors.Count() > 0)
            {
                object[] objs = new object[2];
                objs.SetValue(errors, 0);
                objs.SetValue(mainTestId, 1);
                SQLiteDAL.ExecuteNonQueryByTransaction(CONNECTION_STRING, 8, setErrorDatas, objs);
            }
        }
        /// <summary>
        /// 加入errors 参数
        /// </summary>
        private static void setErrorDatas(DbCommand cmd, object[] obj)
        {
            if (obj != null && obj.Length == 2)
            {
                List<ImageProcessError> errors = obj.GetValue(0) as List<ImageProcessError>;
                string mainTestId = obj.GetValue(1).ToString();
                if (errors.Count > 0)
                {
                    // Parameter slots follow creatErrorTable, so schoolId goes in slot 7, after
                    // studentIndex.
                    cmd.CommandText = string.Format("insert into {0} values (?,?,?,?,?,?,?,?)", ErrorTable);
                    foreach (var item in errors)
                    {
                        cmd.Parameters[0].Value = mainTestId;
                        cmd.Parameters[1].Value = (int)item.type;
                        cmd.Parameters[2].Value = item.libResult;
                        cmd.Parameters[3].Value = item.imageFilePath;
                        cmd.Parameters[4].Value = item.pageNumber;
                        cmd.Parameters[5].Value = item.processNumber;
                        cmd.Parameters[6].Value = item.studentIndex;
                        cmd.Parameters[7].Value = item.schoolId;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }
        public static void DeleteErrorDatas(string mainTestId, int schoolId)
        {
            // The condition is built by the same quoting and school rule as DeleteScanDatas.
            string condition = string.Format("mainTestId='{0}' AND {1}", (mainTestId ?? string.Empty).Replace("'", "''"), schoolId == 0 ? "1 = 1" : "schoolId=" + schoolId);
            deleteData(ErrorTable, condition);
        }
        #endregion

        #region PageTable表操作

        /// <summary>
        /// This layout is keyed by pageId and holds the scan-image columns, with no mainTestId or
        /// schoolId.
        /// </summary>
        private static void createPageTable()
        {
            string cmdText = string.Format("CREATE TABLE {0} (" +
                "pageId interger, " +
                "uniqueNumber varchar(30), angle interger, imageFilePath varchar(50), repeatCount interger, state interger, " +
                "pageIndex interger)", PageTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, cmdText);
        }
        #endregion

        #region recordTable

        /// <summary>
        /// One row per grid model: its UniqueNumber, its SIDCode stored as schoolId, and its Record
        /// state as an integer.
        /// </summary>
        private static void createRecordTable()
        {
            string cmdText = string.Format("CREATE TABLE {0} (" +
                "mainTestId varchar(20), " +
                "uniqueNumber varchar(30), schoolId interger, record interger)", RecordTable);
            SQLiteDAL.ExecuteNonQuery(CONNECTION_STRING, cmdText);
        }

        /// <summary>
        /// Unlike SetScanDatas, the grid models are stored as given, one row each, without
        /// splitting them into cells or skipping IsNone models.
        /// </summary>
        public static void SetRecordDatas(string mainTestId, DataGridModel[] models)
        {
            if (models != null && models.Length > 0)
            {
                object[] objs = new object[2];
                objs.SetValue(models, 0);
                objs.SetValue(mainTestId, 1);
                SQLiteDAL.ExecuteNonQueryByTransaction(CONNECTION_STRING, 4, setRecordDatas, objs);
            }
        }
        /// <summary>
        /// 加入recordModels 参数
        /// </summary>
        private static void setRecordDatas(DbCommand cmd, object[] obj)
        {
            if (obj != null && obj.Length == 2)
            {
                DataGridModel[] models = obj.GetValue(0) as DataGridModel[];
                string mainTestId = obj.GetValue(1).ToString();
                if (!EvmeRen.Util.ArrayUtil.IsNullOrEmpty(models))
                {
                    cmd.CommandText = string.Format("insert into {0} values (?,?,?,?)", RecordTable);
                    foreach (var item in models)
                    {
                        cmd.Parameters[0].Value = mainTestId;
                        cmd.Parameters[1].Value = item.UniqueNumber;
                        cmd.Parameters[2].Value = item.SIDCode;
                        // Record is an enum stored as an integer; GetRecordDatas casts it back to
                        // ProcessState.
                        cmd.Parameters[3].Value = (int)item.Record;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The returned models carry only UniqueNumber, SIDCode and Record; every other field keeps
        /// the value a new DataGridModel starts with.
        /// </summary>
        public static DataGridModel[] GetRecordDatas(string mainTestId, int schoolId)
        {
            List<DataGridModel> res = new List<DataGridModel>();
            if (schoolId == -1) return res.ToArray();
            string cmdText = string.Format("SELECT * FROM {0}", RecordTable);
            SQLiteCommand cmd = SQLiteDAL.CreateCommand(CONNECTION_STRING, cmdText);
            System.Data.IDataReader reader = SQLiteDAL.ExecuteReader(cmd, cmdText, null);
            while (reader.Read())
            {
                if (mainTestId.Equals(reader["mainTestId"].ToString()))
                {
                    DataGridModel model = new DataGridModel();
                    model.UniqueNumber = reader["uniqueNumber"].ToString();
                    model.SIDCode = Convert.ToInt32(reader["schoolId"]);
                    model.Record = (ProcessState)Convert.ToInt32(reader["record"]);
                    res.Add(model);
                }
            }
            reader.Dispose();
            // School filtering compares against SIDCode, which holds the stored schoolId column.
            if (schoolId == 0) return res.ToArray();
            else return res.Where(t => t.SIDCode == schoolId).ToArray();
        }

        public static void DeleteRecordDatas(string mainTestId, int schoolId)
        {
            string condition = string.Format("mainTestId='{0}' AND {1}", (mainTestId ?? string.Empty).Replace("'", "''"), schoolId == 0 ? "1 = 1" : "schoolId=" + schoolId);
            deleteData(RecordTable, condition);
        }
        #endregion


    }
}
