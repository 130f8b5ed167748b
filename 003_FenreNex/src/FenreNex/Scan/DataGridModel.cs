using System.Collections.Generic;

namespace FenreNex.Scan
{
    /// <summary>
    /// 数据行模型: one student's row in the scan grid, one cell per page.
    /// </summary>
    public class DataGridModel
    {
        /// <summary>
        /// 学生唯一编号
        /// </summary>
        public string UniqueNumber { get; set; }

        /// <summary>
        /// 学校Id
        /// </summary>
        public int SIDCode { get; set; }

        /// <summary>
        /// 识别状态
        /// </summary>
        public ProcessState Record { get; set; }

        public List<DataCellModel> CellModels { get; set; } = new List<DataCellModel>();

        /// <summary>
        /// Recognition has not started for this student, so the row holds nothing to save.
        /// </summary>
        public bool IsNone()
        {
            return Record == ProcessState.None;
        }
    }
}
