using System;

namespace FenreNex.Scan
{
    /// <summary>
    /// 扫描作业事件参数
    /// </summary>
    public class PageCellEventArgs : EventArgs
    {
        /// <summary>
        /// 学生顺序索引
        /// </summary>
        public int studentIndex;
        /// <summary>
        /// 页码序号
        /// </summary>
        public int pageIndex;
    }
}
