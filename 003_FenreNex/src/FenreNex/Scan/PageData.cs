/*
 * Tracks the scan state of one page and mirrors it onto an optional DataCellModel. ScanBegin turns
 * None into Wait, ScanEnd turns a still-waiting page into Miss, AddOriginalImage records Normal,
 * Absent or Repeat, and Clear returns the page to None. These calls refresh the cell through
 * UpdateCell, which pushes angle, path and a ScanResult to the bound cell. BindCell can come
 * before or after them, since it replays the current state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;

namespace FenreNex.Scan
{
    /// <summary>
    /// 页面数据
    /// </summary>
    public class PageData
    {
        /// <summary>
        /// 页面状态
        /// </summary>
        public PageState state;

        /// <summary>
        ///  重复次数
        /// </summary>
        public int repeatCount;

        /// <summary>
        /// 图像文件路径
        /// </summary>
        public string imageFilePath;

        /// <summary>
        /// 数据单元格模型
        /// </summary>
        DataCellModel cellModel;

        /// <summary>
        /// 旋转角度
        /// </summary>
        public int angle;

        public PageData()
        {
            this.state = PageState.None;
        }

        /// <summary>
        /// 缺考标记
        /// </summary>
        public void AbsentMarked()
        {
            // Only a page still in None is marked; waiting, missing or scanned pages keep their
            // state.
            if (state == PageState.None)
            {
                state = PageState.Absent;
                UpdateCell();
            }
        }

        /// <summary>
        /// 扫描开始
        /// </summary>
        public void ScanBegin()
        {
            if (state == PageState.None)
            {
                state = PageState.Wait;
                UpdateCell();
            }
        }

        /// <summary>
        /// 扫描结束,因为在扫描设备的原因，扫描开始后很可能不会产生对应的图片
        /// </summary>
        public void ScanEnd()
        {
            // A page that got an image already left Wait in AddOriginalImage, so only pages with
            // no image become Miss.
            if (state == PageState.Wait)
            {
                state = PageState.Miss;
                UpdateCell();
            }
        }

        /// <summary>
        /// 清除页面状态
        /// </summary>
        public void Clear()
        {
            // An already-None page returns without refreshing its cell; the reset lets the next
            // image count as the first.
            if (state != PageState.None)
            {
                state = PageState.None;
                repeatCount = 0;
                angle = 0;
                if (!string.IsNullOrEmpty(this.imageFilePath))
                    this.imageFilePath = null;
                UpdateCell();
            }
        }

        /// <summary>
        /// 是否有错误要处理
        /// </summary>
        /// <returns></returns>
        public bool HasError()
        {
            // Any state not listed, such as Wait, Miss, Repeat, Step or AbsentSetp, counts as an
            // error.
            switch (state)
            {
                case PageState.None:
                case PageState.Normal:
                case PageState.Absent:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// 添加原始图片
        /// </summary>
        /// <param name="imageFilePath">图片路径</param>
        /// <param name="angle"></param>
        /// <param name="isAbsent"></param>
        public void AddOriginalImage(string imageFilePath, int angle, bool isAbsent)
        {
            // Ignores the current state: the first call stores path and angle, later ones only set
            // Repeat, so three calls leave repeatCount 3 and the first path.
            repeatCount += 1;
            if (repeatCount == 1)
            {
                state = isAbsent ? PageState.Absent : PageState.Normal;
                this.imageFilePath = imageFilePath;
                this.angle = angle;
            }
            else
                state = PageState.Repeat;
            this.UpdateCell();
        }

        /// <summary>
        /// 删除重复
        /// </summary>
        public void DeleteRepeat()
        {
            // With repeatCount at 1, one more image marks the page Repeat again; path and angle
            // stay those of the first image.
            if (state == PageState.Repeat)
            {
                state = PageState.Normal;
                repeatCount = 1;
                UpdateCell();
            }
        }

        /// <summary>
        /// No UpdateCell here, so a bound cell shows its old result until the next refresh;
        /// repeatCount 0 makes the next image count as the first and overwrite the path.
        /// </summary>
        public void ChangePageStateStep()
        {
            this.repeatCount = 0;
            if (state == PageState.Absent)
                this.state = PageState.AbsentSetp;
            else

                state = PageState.Step;
        }

        /// <summary>
        /// 更新单元格
        /// </summary>
        public void UpdateCell()
        {
            // Without a cell this does nothing. Wait, Miss and Repeat show Error, Normal and
            // Absent show Success; unlisted states leave ScanResult unchanged.
            if (cellModel != null)
            {
                cellModel.RotateTransform = angle;
                cellModel.ImageSource = imageFilePath;
                switch (state)
                {
                    case PageState.None:
                    case PageState.Step:
                    case PageState.AbsentSetp:
                        cellModel.ScanResult = ScanResult.None;
                        break;
                    case PageState.Wait:
                    case PageState.Miss:
                    case PageState.Repeat:
                        cellModel.ScanResult = ScanResult.Error;
                        break;
                    case PageState.Normal:
                    case PageState.Absent:
                        cellModel.ScanResult = ScanResult.Success;
                        break;

                }
            }
        }

        /// <summary>
        /// 绑定单元格
        /// </summary>
        /// <param name="cellModel">数据单元格数据</param>
        public void BindCell(DataCellModel cellModel)
        {
            // Replaces any earlier cell; a None page pushes nothing, so the new cell keeps its own
            // values.
            this.cellModel = cellModel;
            if (state != PageState.None)
                UpdateCell();
        }
    }
}
