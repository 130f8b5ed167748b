/*
 * Enums for the scan workflow: the state of each page, the progress of recognition, the reasons
 * image processing can reject a page, and how a scan run ended and where its images came from. The
 * Chinese notes on ProcessState give the meaning of its values.
 */
namespace FenreNex.Scan
{
    public enum PageState
    {
        None,
        Wait, 
        Normal,
        Miss,
        Repeat,
        Absent,
        Step,
        AbsentSetp
    }

    public enum ProcessState
    {
        None,            // 识别未开始
        Complete,        // 识别完成
        ReCover,         // 重新阅卷
        Waiting,         // 等待识别
        Absent,          // 识别但缺考
        Origin,
    }

    public enum ImageProcessErrorType
    {
        LibraryError,
        PageNumberUnknow,
        PageNumberOutOfRange,
        NotPageOne,
        PageRepeat,
        PaperNumberUnknow,
        PaperNumberMissMatch,
        StudentNumberUnknow,
        StudentNumberNotFound,
        PageNoFound
    }

    public enum ScanResult
    {
        None,
        Success,
        Error
    }

    public enum ScanType
    {
        Scanner,
        ImportFolder,
        ImportImage
    }
}
