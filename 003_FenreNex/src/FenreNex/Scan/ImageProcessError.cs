/*
 * Holds the details of one failed image during scan processing and turns its error type into a
 * display label; libResult only feeds the label when the type is LibraryError.
 */
using FenreNex.Data;

namespace FenreNex.Scan
{
    /// <summary>
    /// 扫面阅卷图像处理错误信息类
    /// </summary>
    public class ImageProcessError
    {
        /// <summary>
        /// 错误类型
        /// </summary>
        public ImageProcessErrorType type;

        /// <summary>
        /// 描述信息
        /// </summary>
        public string message;

        /// <summary>
        /// 图像处理失败结果,当错误类型为LibraryError才有效
        /// </summary>
        public int libResult;

        /// <summary>
        /// 图像文件路径
        /// </summary>
        public string imageFilePath;

        /// <summary>
        /// 处理编号
        /// </summary>
        public int processNumber;

        /// <summary>
        /// 图像试卷号
        /// </summary>
        public string uniqueNumber;

        /// <summary>
        /// 图像中的页号
        /// </summary>
        public int pageNumber;

        /// <summary>
        /// 学生序号
        /// </summary>
        public int studentIndex;

        /// <summary>
        /// 学校Id
        /// </summary>
        public int schoolId;

        /// <summary>
        /// Sets studentIndex to the ScanData.STUDENT_INDEX_NONE sentinel, so an error built without
        /// a matched student does not carry the int default 0; every other field keeps its default.
        /// </summary>
        public ImageProcessError()
        {
            this.studentIndex = ScanData.STUDENT_INDEX_NONE;
        }

        /// <summary>
        /// 获取错误类型的名称
        /// </summary>
        /// <returns></returns>
        public string GetErrorTypeName()
        {
            // LibraryError takes its name from ImgProcess.GetFailResultName using libResult; each
            // other listed type has a fixed label, and any type not listed falls to the default
            // label.
            switch (type)
            {
                case ImageProcessErrorType.LibraryError:
                    return ImgProcess.GetFailResultName(libResult);
                case ImageProcessErrorType.PageNumberOutOfRange:
                    return "页号超范围";
                case ImageProcessErrorType.NotPageOne:
                    return "非页面1";
                case ImageProcessErrorType.PageRepeat:
                    return "重复页面";
                case ImageProcessErrorType.PaperNumberMissMatch:
                    return "试卷号错误";
                case ImageProcessErrorType.StudentNumberNotFound:
                    return "考号错误";
                case ImageProcessErrorType.PageNoFound:
                    return "页面缺失";
                default:
                    return "其它";
            }
        }
    }
}
