/*
 * Shows an image preview in a dialog owned by the main window, with wheel zoom, drag panning and
 * double-click rotation, backed by either a preview view model or an error view model. Both
 * constructors share the same setup, then give the view model two callbacks: one that puts each
 * Bitmap into img, and one that resets the view transforms. The scale transform sfr and the
 * translate transform tt hold the zoom and pan state that the mouse handlers share. isDrag and
 * startPoint tie left-button down, mouse move and button up or leave into a single drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvmeRen.CommonUtil;
using FenreNex.Resource.Controls;

namespace FenreNex.Scan
{
    public partial class PreviewPaperWindow : WindowBase
    {
        bool isDrag = false;
        private PreviewBaseViewModel vm;

        public PreviewPaperWindow(PreviewDialogModel model)
        {
            // initSamePart runs InitializeComponent, so img, sfr and tt exist before the view
            // model receives callbacks that use them.
            initSamePart();
            vm = new PreviewViewModel(model, updateCurImage);
            vm.ResetImageRender = resetImageRender;
            this.DataContext = vm;
        }

        public PreviewPaperWindow(ImgProcessErrorsViewModel.ErrorShowInfo errorItem)
        {
            initSamePart();
            vm = new ErrorPreviewViewModel(errorItem, updateCurImage);
            vm.ResetImageRender = resetImageRender;
            this.DataContext = vm;
        }

        private void updateCurImage(System.Drawing.Bitmap bitmap)
        {
            // A null bitmap clears the shown image instead of being converted.
            if (bitmap == null)
            {
                img.Source = null;
            }
            else
            {
                img.Source = EvmeRen.CommonUtil.ImageUtil.BitmapToBitmapSource(bitmap);
            }
        }

        #region private
        private void initSamePart()
        {
            // The main window becomes the Owner before the controls are built. The size is 1.2
            // times the main window's minimum size, truncated by the int cast; for example, a
            // MinWidth of 1000 gives a width of 1200.
            Window mainWin = Application.Current.MainWindow;
            this.Owner = mainWin;
            InitializeComponent();
            this.Width = (int)(mainWin.MinWidth * 1.2);
            this.Height = (int)(mainWin.MinHeight * 1.2);
            // Escape sets DialogResult to false, which ends the dialog with a negative result.
            this.KeyDown += (o, e) => { if (e.Key == Key.Escape) DialogResult = false; } ;
            // The resizer and button wiring wait for Loaded, so the named controls and the size
            // set above are in place first.
            this.Loaded += (o, e) =>
            {
                InitializeWindowResizer((int)this.Height, (int)this.Width);
                systemSetting();
            };
        }

        private void systemSetting()
        {
            btnMin.Click += (o, ex) => MinimizedHandle.Invoke(o, ex);
            btnMax.Click += (o, ex) => MaximizedHandle.Invoke(o, ex);
            btnClose.Click += (o, ex) => CloseHandle.Invoke(o, ex);
            // Clicks are forwarded only for a single click while the image is not zoomed in, so
            // presses on an enlarged image are left to panning.
            Layout.MouseLeftButtonDown += (o, ex) => { if (sfr.ScaleX <= 1 && sfr.ScaleY <= 1 && ex.ClickCount == 1) MouseClickHandle.Invoke(o, ex); };
        }

        //鼠标滚轮缩放
        private void img_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel step of 120 changes the scale by 120/3500, about 0.034. The limit check
            // runs before the step, so the scale can pass a bound by one step; for example,
            // zooming in from 1.99 reaches about 2.024.
            Point p = e.GetPosition(Layout);
            //放大并保持鼠标下点不变
            if (e.Delta > 0 && sfr.ScaleX < 2 && sfr.ScaleY < 2)
            {
                sfr.CenterX = p.X;
                sfr.CenterY = p.Y;
            }
            //还原时保持变换中心不变
            if (sfr.ScaleX < 1 && sfr.ScaleY < 1 && e.Delta < 0 || (sfr.ScaleX > 2 && sfr.ScaleY > 2 && e.Delta > 0))
                return;
            sfr.ScaleX += e.Delta / 3500.0;
            sfr.ScaleY += e.Delta / 3500.0;
        }

        private void img_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            resetImageRender();
        }

        private void resetImageRender()
        {
            //还原
            sfr.ScaleX = 1;
            sfr.ScaleY = 1;
            tt.X = 0;              //还原移动
            tt.Y = 0;
            // The zoom center goes back to the middle of Layout, so the next zoom starts from a
            // neutral position.
            sfr.CenterX = Layout.ActualWidth / 2;          //还原放大时的位置变换
            sfr.CenterY = Layout.ActualHeight / 2;
            //还原 旋转
            vm.ResetRotate();
        }

        private void img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isDrag = false;
        }

        private void img_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            isDrag = false;
        }

        //拖动
        private void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click rotates the image only when it is neither panned nor zoomed. In any
            // other state the double click does nothing.
            if (e.ClickCount == 2)   //双击
            {
                if (tt.X == 0 && tt.Y == 0 && sfr.ScaleX == 1 && sfr.ScaleY == 1) //还原状态
                    vm.RotateAngle();
            }
            else
            {
                isDrag = true;
                startPoint = e.GetPosition(Layout);
            }
        }

        Point startPoint;
        private void img_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!isDrag) return;
            Point endPoint = e.GetPosition(Layout);

            // The image corners are mapped into Layout coordinates so they can be compared with
            // its bounds.
            Point imgLeftUp = img.TranslatePoint(new Point(0, 0), Layout);
            Point imgRightLow = img.TranslatePoint(new Point(img.ActualWidth, img.ActualHeight), Layout);
            double offsetX = endPoint.X - startPoint.X;
            double offsetY = endPoint.Y - startPoint.Y;

            // Vertical panning applies only while the image still extends past Layout in the drag
            // direction. startPoint moves only when the offset is applied, so a blocked drag keeps
            // measuring from the last applied point.
            if ((offsetY < 0 && imgRightLow.Y > Layout.ActualHeight) || (offsetY > 0 && imgLeftUp.Y < 0))
            {
                tt.Y = tt.Y + offsetY;
                startPoint.Y = endPoint.Y;
            }
            // The horizontal axis follows the same rule, independently of the vertical one.
            if ((offsetX < 0 && imgRightLow.X > Layout.ActualWidth) || (offsetX > 0 && imgLeftUp.X < 0))
            {
                tt.X = tt.X + offsetX;
                startPoint.X = endPoint.X;
            }
        }
        #endregion private
    }
}
