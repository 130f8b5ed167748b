/*
 * Turns the errors from an ErrorDataEventArgs into display rows once, at construction, and opens a
 * modal preview for the row selected when PreviewCommand runs.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeRen.MVVM;

namespace FenreNex.Scan
{
    /// <summary>
    /// The list of recognition errors; a double click on one opens its image.
    /// </summary>
    public class ImgProcessErrorsViewModel : ViewModelBase
    {
        /// <summary>
        /// 错误列表中的一行
        /// </summary>
        public class ErrorShowInfo
        {
            /// <summary>
            /// 错误类型名称
            /// </summary>
            public string TypeName { get; set; }
            public string ImageFilePath { get; set; }
            public int PageNumber { get; set; }

            /// <summary>
            /// 图像试卷号
            /// </summary>
            public string Student { get; set; }
        }

        public List<ErrorShowInfo> ErrorInfos { get; set; }
        public ErrorShowInfo SelectedError { get; set; }
        public RelayCommand<object> PreviewCommand { get; set; }

        public ImgProcessErrorsViewModel(ErrorDataEventArgs e)
        {
            // The rows are built once, so later changes to e.Errors never reach ErrorInfos, and a
            // null Errors throws here.
            ErrorInfos = e.Errors.Select(t => new ErrorShowInfo
            {
                TypeName = t.GetErrorTypeName(),
                ImageFilePath = t.imageFilePath,
                PageNumber = t.pageNumber,
                Student = t.uniqueNumber,
            }).ToList();
            // The command parameter is ignored; preview reads SelectedError instead.
            PreviewCommand = new RelayCommand<object>(o => preview());
        }

        private void preview()
        {
            // With no row selected the command does nothing; ShowDialog blocks until the preview
            // closes.
            if (SelectedError != null)
                new PreviewPaperWindow(SelectedError).ShowDialog();
        }
    }
}
