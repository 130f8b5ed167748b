using System.Collections.Generic;

namespace FenreNex.Scan
{
    /// <summary>
    /// 预览的试卷: its page images (see PaperDataExtend.GetImageSource) and the page to show.
    /// </summary>
    public class PreviewDialogModel
    {
        /// <summary>
        /// One entry per page, null for a page with no image.
        /// </summary>
        public List<string> ImageSources { get; set; }

        /// <summary>
        /// 显示的页面序号，从0开始
        /// </summary>
        public int PageIndex { get; set; }
    }
}
