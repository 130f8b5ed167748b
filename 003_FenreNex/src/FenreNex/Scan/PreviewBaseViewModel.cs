using System;
using System.Drawing;
using System.IO;
using EvmeRen.MVVM;

namespace FenreNex.Scan
{
    /// <summary>
    /// Shows one page image: it pushes the page's bitmap, turned by the current angle, through the
    /// callback the window gives, and a null bitmap when there is no image.
    /// </summary>
    public abstract class PreviewBaseViewModel : ViewModelBase, IRotateAngle
    {
        /// <summary>
        /// Set by the window: puts zoom and pan back when a page is shown anew.
        /// </summary>
        public Action ResetImageRender { get; set; }

        private readonly Action<Bitmap> updateImage;

        /// <summary>
        /// 旋转角度: 0, 90, 180 or 270
        /// </summary>
        private int angle;

        private static readonly RotateFlipType[] rotations = { RotateFlipType.RotateNoneFlipNone, RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate270FlipNone };

        protected PreviewBaseViewModel(Action<Bitmap> updateImage)
        {
            this.updateImage = updateImage;
        }

        protected abstract string ImageFilePath { get; }

        /// <summary>
        /// Shows the page upright, as it was scanned.
        /// </summary>
        protected void ShowPage()
        {
            angle = 0;
            showImage();
            ResetImageRender?.Invoke();
        }

        /// <summary>
        /// 顺时针旋转90度
        /// </summary>
        public void RotateAngle()
        {
            angle = (angle + 90) % 360;
            showImage();
        }

        public void ResetRotate()
        {
            if (angle != 0)
            {
                angle = 0;
                showImage();
            }
        }

        private void showImage()
        {
            string path = ImageFilePath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                updateImage(null);
                return;
            }
            using (Bitmap bitmap = new Bitmap(path))
            {
                bitmap.RotateFlip(rotations[angle / 90]);
                updateImage(bitmap);
            }
        }
    }

    /// <summary>
    /// 预览试卷的一页
    /// </summary>
    public class PreviewViewModel : PreviewBaseViewModel
    {
        private readonly PreviewDialogModel model;

        public PreviewViewModel(PreviewDialogModel model, Action<Bitmap> updateImage) : base(updateImage)
        {
            this.model = model;
            ShowPage();
        }

        protected override string ImageFilePath { get { return model.ImageSources[model.PageIndex]; } }
    }

    /// <summary>
    /// 预览识别错误的图像
    /// </summary>
    public class ErrorPreviewViewModel : PreviewBaseViewModel
    {
        private readonly ImgProcessErrorsViewModel.ErrorShowInfo errorItem;

        public ErrorPreviewViewModel(ImgProcessErrorsViewModel.ErrorShowInfo errorItem, Action<Bitmap> updateImage) : base(updateImage)
        {
            this.errorItem = errorItem;
            ShowPage();
        }

        protected override string ImageFilePath { get { return errorItem.ImageFilePath; } }
    }
}
