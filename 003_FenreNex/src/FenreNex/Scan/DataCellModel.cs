using EvmeRen.MVVM;

namespace FenreNex.Scan
{
    /// <summary>
    /// 数据单元格模型: one page of one student in the scan grid; PageData pushes its state here.
    /// </summary>
    public class DataCellModel : ViewModelBase
    {
        private int rotateTransform;
        private string imageSource;
        private ScanResult scanResult;
        private int _repeatCount;
        private PageState state;

        /// <summary>
        /// 旋转角度
        /// </summary>
        public int RotateTransform { get => rotateTransform; set { rotateTransform = value; RaisePropertyChanged("RotateTransform"); } }

        /// <summary>
        /// 图像文件路径
        /// </summary>
        public string ImageSource { get => imageSource; set { imageSource = value; RaisePropertyChanged("ImageSource"); } }

        public ScanResult ScanResult { get => scanResult; set { scanResult = value; RaisePropertyChanged("ScanResult"); } }

        /// <summary>
        /// 重复次数
        /// </summary>
        public int repeatCount { get => _repeatCount; set { _repeatCount = value; RaisePropertyChanged("repeatCount"); } }

        /// <summary>
        /// 页面状态
        /// </summary>
        public PageState State { get => state; set { state = value; RaisePropertyChanged("State"); } }
    }
}
