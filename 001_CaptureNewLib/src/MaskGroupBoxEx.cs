using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace CaptureNewLib {
    /// <summary>
    /// Group box to capture screen images
    /// </summary>
    public class MaskGroupBoxEx : GroupBox {

        #region Canvas alignment type Constants
        /// <summary>
        /// These only choose the initial scroll position. Any other value leaves the scroll
        /// position unchanged.
        /// </summary>
        public const int TOPANDLEFTALIGNMENT = 0;
        public const int TOPANDRIGHTALIGNMENT = 1;
        public const int BOTTOMANDLEFTALIGNMENT = 2;
        public const int BOTTOMANDRIGHTALIGNMENT = 3;
        #endregion

        #region Memeber Fields

        /// <summary>
        /// Capture canvas object
        /// </summary>
        CaptureCanvas canvas;

        /// <summary>
        /// Aligning type of canvas
        /// </summary>
        int curAlignmentType;

        /// <summary>
        /// Scroll viewer area
        /// </summary>
        ScrollViewer sv;

        #endregion

        /// <summary>
        /// Constructor for creating MaskGroupBoxEx object. It requires aligning type, 
        /// file path of screen shot image
        /// </summary>
        /// <param name="absolutePath"></param>
        /// <param name="alignmentType"></param>
        public MaskGroupBoxEx(String absolutePath, int alignmentType) {
            // The canvas must exist before createScrollArea, which sets it as the ScrollViewer
            // content.
            canvas = createCaptureCanvas(absolutePath);
            createScrollArea(alignmentType);
            this.Loaded += new RoutedEventHandler(MaskGroupBoxEx_Loaded);
            // Loaded fires later from the dispatcher, so Sv_Loaded already sees this value.
            curAlignmentType = alignmentType;
        }

        /// <summary>
        /// Set capture canvas is visible or not
        /// </summary>
        /// <param name="isShow">true if visible, fals otherwise </param>
        public void SetCaptureCanvasVisible(bool isShow) {
            canvas.SetCaptureCanvasVisible(isShow);
        }

        /// <summary>
        /// Call this method before close the UI
        /// </summary>
        public void Clear() {
            // Unsubscribe before clearing so no finish event reaches the host afterwards.
            canvas.ScreenCaputreFinish -= Canvas_ScreenCaputreFinish;
            canvas.Clear();
        }

        /// <summary>
        /// Create scrollViewer, add captureCanvas to sv, then add scrollViewer to 
        /// maskGroupBoxEx
        /// </summary>
        /// <param name="alignmentType">Alignment type of canvas</param>
        private void createScrollArea(int alignmentType) {
            // ScrollViewer disables horizontal scrolling by default. Auto lets a screenshot wider
            // than the box scroll sideways.
            sv = new ScrollViewer() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            sv.Content = canvas;
            sv.Loaded += new RoutedEventHandler(Sv_Loaded);
            this.AddChild(sv);
        }

        /// <summary>
        /// Event handler for ScrollViewer's Loaded event. Set alignment of scrollviewer
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void Sv_Loaded(object sender, RoutedEventArgs e) {
            // This runs on Loaded, when the extent is known, so scrolling to an end lands on the
            // real edge.
            switch (curAlignmentType) {
                case TOPANDLEFTALIGNMENT:
                    sv.ScrollToLeftEnd();
                    sv.ScrollToTop();
                    break;
                case TOPANDRIGHTALIGNMENT:
                    sv.ScrollToRightEnd();
                    sv.ScrollToTop();
                    break;
                case BOTTOMANDLEFTALIGNMENT:
                    sv.ScrollToLeftEnd();
                    sv.ScrollToBottom();
                    break;
                case BOTTOMANDRIGHTALIGNMENT:
                    sv.ScrollToRightEnd();
                    sv.ScrollToBottom();
                    break;
            }
        }

        /// <summary>
        /// Clear mask region
        /// </summary>
        public void ClearSelectionRegion() {
            canvas.ClearSelectionRegion();
        }

        /// <summary>
        /// Event handler for MaskGroupBoxex's Loaded event.
        /// Start screen capturing
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void MaskGroupBoxEx_Loaded(object sender, RoutedEventArgs e) {
            // This runs on the UI thread, so nothing renders or responds during the pause.
            Thread.Sleep(300);
            // With no default size, a plain click yields no region; only a drag is reported.
            canvas.StartCaputre(null);
        }

        /// <summary>
        /// Create capturecanvas object with image path then subscribe ScreenCaputreFinish event of CaptureCanvas
        /// </summary>
        /// <param name="path">Image path for canvas</param>
        /// <returns>CaptureCanvas object</returns>
        private CaptureCanvas createCaptureCanvas(String path) {
            CaptureCanvas ret = new CaptureCanvas(path);
            ret.ScreenCaputreFinish += new EventHandler<CaputredRectEventArgs>(Canvas_ScreenCaputreFinish);

            return ret;
        }

        /// <summary>
        /// Event handler for CaputreCanvas.ScreenCaputreFinish event.
        /// Fire CaputreFinishEventHandler event
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void Canvas_ScreenCaputreFinish(object sender, CaputredRectEventArgs e) {
            if (CaputreFinishEventHandler != null) {
                // Re-raised with this box as sender, replacing the canvas's null sender.
                CaputreFinishEventHandler(this, e);
            }
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~MaskGroupBoxEx() { }

        #region Public Properties
        /// <summary>
        /// CaputreFinishEventHandler
        /// </summary>
        public event EventHandler<CaputredRectEventArgs> CaputreFinishEventHandler;
        #endregion
    }
}
