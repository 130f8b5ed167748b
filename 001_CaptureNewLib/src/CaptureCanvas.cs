using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CaptureNewLib {
    /// <summary>
    /// A User Control for capturing screen and indicting sccreen regioon of caputure
    /// </summary>
    public class CaptureCanvas : Canvas {
        /// <summary>
        /// Constructor
        /// </summary>
        public CaptureCanvas(string imgAbsolutePath) {
            // init must run first: it creates innerCanvas, which the Loaded handler below sizes.
            init(imgAbsolutePath);
            this.Loaded += new RoutedEventHandler(CaputreCanvas_Loaded);
        }

        /// <summary>
        /// Start to capture, show the MaskWindow and take screen shot
        /// </summary>
        /// <param name="defaultSize">Default size of capture</param>
        public void StartCaputre(Size? defaultSize) {
            Show(defaultSize);
        }

        /// <summary>
        /// Show or hide this canvas
        /// </summary>
        /// <param name="isShow"> true (show), false (hide)</param>
        internal void SetCaptureCanvasVisible(bool isShow) {
            innerCanvas.Visibility = isShow ? Visibility.Visible : Visibility.Hidden;
        }

        #region Member Fields

        /// <summary>
        /// An object of MaskCanvas type
        /// </summary>
        MaskCanvas innerCanvas;

        /// <summary>
        /// Screenshot
        /// </summary>
        System.Drawing.Bitmap screenSnapshot;

        #endregion

        #region Member Methods 
    
        #region For event handling

        /// <summary>
        /// Cancel capturing when user double-clicks the right mouse button
        /// </summary>
        /// <param name="e">Mouse button event arguments</param>
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            base.OnMouseDown(e);
            // A single right click is handled by MaskCanvas, which clears the selection on
            // button-up. Only a double right click cancels the whole capture. Mouse-down from the
            // inner canvas bubbles up to this override.
            if (e.RightButton == MouseButtonState.Pressed && e.ClickCount >= 2) {
                CancelCaputre();
            }
        }

        /// <summary>
        /// Cancel capturing when user presses Escape
        /// </summary>
        /// <param name="e">Keyboard Event Arguments</param>
        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            // Key events are routed to the focused element, so Escape only arrives here while
            // keyboard focus is inside this canvas.
            if (e.Key == Key.Escape) {
                CancelCaputre();
            }
        }

        /// <summary>
        /// Event which will be fired when user cancels capturing
        /// </summary>
        public event EventHandler<EventArgs> ScreenCaputreCancelled;

        /// <summary>
        /// Clear mask
        /// </summary>
        internal void ClearSelectionRegion() {
            innerCanvas.ClearSelectionRegion();
        }

        #endregion

        /// <summary>
        /// Fire ScreenCaputreCancelled for canceling capturing
        /// </summary>
        private void CancelCaputre() {
            // The event is raised with a null sender, so handlers must not rely on sender.
            if (ScreenCaputreCancelled != null) {
                ScreenCaputreCancelled(null, EventArgs.Empty);
            }
        }

        #region Event Subscribers

        /// <summary>
        /// Handler for CaputreCanvas_Loaded event
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void CaputreCanvas_Loaded(object sender, RoutedEventArgs e) {
            // Canvas does not stretch its children, so without an explicit size MaskCanvas would
            // be 0x0. ActualWidth and ActualHeight are only valid after layout, which is why this
            // is done on Loaded rather than in the constructor.
            innerCanvas.Height = this.ActualHeight;
            innerCanvas.Width = this.ActualWidth;
        }

        #endregion

        #endregion

        #region Helper Methods
            
        /// <summary>
        /// Internal initializing method 
        /// </summary>
        /// <param name="imgSource">A source of image for screenshot</param>
        private void init(string imgSource) {
            // Throws if the path is missing or is not an image. The file stays locked until the
            // bitmap is disposed in Clear.
            screenSnapshot = new System.Drawing.Bitmap(imgSource);
            // The canvas takes the bitmap's pixel size, and the ImageBrush fills it. One canvas
            // unit therefore maps to one image pixel, so reported rectangles are in screenshot
            // pixel coordinates.
            Height = screenSnapshot.Size.Height;
            Width = screenSnapshot.Size.Width;
            
            if (screenSnapshot != null) {
                ImageSource imgForCaputre = HelperMethods.ToBitmapSource(screenSnapshot);
                // A frozen image is read-only and skips change tracking.
                imgForCaputre.Freeze();
                Background = new ImageBrush(imgForCaputre);
            }
            // MaskCanvasOwner lets the mask report a finished region back through
            // OnShowMaskFinished.
            innerCanvas = new MaskCanvas() {MaskCanvasOwner = this,};
            Children.Add(innerCanvas);
        }

        #endregion

        /// <summary>
        /// Show Inner canvas and set its default size
        /// </summary>
        /// <param name="defaultSize">Default size of Inner canvas</param>
        private void Show(Size? defaultSize) {
            if (innerCanvas != null) {
                // A null DefaultSize means a click without a drag yields no region.
                innerCanvas.DefaultSize = defaultSize;
            }

            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~CaptureCanvas() { }

        /// <summary>
        /// Clear resources
        /// </summary>
        public void Clear() {
            // Clear disposes the bitmap, which releases the image file.
            if(screenSnapshot != null) screenSnapshot.Dispose();
            // Removes the static per-frame Rendering handler. Without this, the mask stays
            // referenced and keeps relayouting every frame.
            innerCanvas.Clear();
        }

        /// <summary>
        /// Fire this event for a mask is finished
        /// </summary>
        /// <param name="maskRegion">Mask geometry</param>
        internal void OnShowMaskFinished(Rect maskRegion) {
            // Raised with a null sender. The region is in this canvas's coordinates, because the
            // mask sits at its origin.
            if (ScreenCaputreFinish != null) {
                ScreenCaputreFinish(null, new CaputredRectEventArgs(maskRegion));
            }
        }

        #region Private EventHandler;
        
        /// <summary>
        /// Event which will be fired when user finishes capturing
        /// </summary>
        public event EventHandler<CaputredRectEventArgs> ScreenCaputreFinish;
        #endregion
    }

    /// <summary>
    /// Canvas for capturing with inner mask
    /// </summary>
    class MaskCanvas : Canvas {
        #region Member Fields

        /// <summary>
        /// Start position of mouse
        /// </summary>
        private Point? selectionStartPoint;

        /// <summary>
        /// End position of mouse
        /// </summary>
        private Point? selectionEndPoint;

        /// <summary>
        /// Dragging state indicator
        /// </summary>
        private bool isMaskDraging;

        /// <summary>
        /// Finalizer
        /// </summary>
        ~MaskCanvas() { }

        /// <summary>
        /// Rectangle regio. It defaults to Empty
        /// </summary>
        private Rect selectionRegion = Rect.Empty;

        /// <summary>
        /// Border of the selection region
        /// </summary>
        private readonly Rectangle selectionBorder = new Rectangle();

        /// <summary>
        /// Rectangle for left region of mask
        /// </summary>
        private readonly Rectangle maskRectLeft = new Rectangle();

        /// <summary>
        /// Rectangle for right region of mask
        /// </summary>
        private readonly Rectangle maskRectRight = new Rectangle();

        /// <summary>
        /// Rectangle for top region of mask
        /// </summary>
        private readonly Rectangle maskRectTop = new Rectangle();

        /// <summary>
        /// Rectangle for bottom region of mask
        /// </summary>
        private readonly Rectangle maskRectBottom = new Rectangle();

        #endregion
            
        /// <summary>
        /// Constructor
        /// </summary>
        public MaskCanvas() {
            this.Loaded += OnLoaded;
        }

        #region Helper Methods
        /// <summary>
        /// Event subscriber for Loaded event. This method will be invoked when this view is loaded
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void OnLoaded(Object sender, RoutedEventArgs e) {
            // Styling and children are set up on Loaded, when ActualHeight is known.
            Cursor = BitmapCursor.CreateCrossCursor();
            // A canvas with a null background is not hit-testable in its empty areas. Transparent
            // lets the whole area receive clicks.
            Background = Brushes.Transparent;
            maskRectLeft.Fill = maskRectRight.Fill = maskRectTop.Fill = maskRectBottom.Fill = Config.MaskWindowBackground;

            // Left and top strips are anchored top-left, the right strip to the right edge, and
            // the bottom strip to the bottom edge. Top and bottom get their Left on each layout
            // update.
            Canvas.SetLeft(maskRectLeft, 0);
            Canvas.SetTop(maskRectLeft, 0);
            Canvas.SetRight(maskRectRight, 0);
            Canvas.SetTop(maskRectRight, 0);
            Canvas.SetTop(maskRectTop, 0);
            Canvas.SetBottom(maskRectBottom, 0);

            maskRectLeft.Height = this.ActualHeight;

            Children.Add(maskRectLeft);
            Children.Add(maskRectRight);
            Children.Add(maskRectTop);
            Children.Add(maskRectBottom);

            selectionBorder.Stroke = Config.SelectionBorderBrush;
            selectionBorder.StrokeThickness = Config.SelectionBorderThickness.Left;
            // Added last so the border draws above the mask strips, since children render in
            // insertion order.
            Children.Add(selectionBorder);
            // Layout is recomputed once per frame rather than on each mouse event. This
            // subscription must be paired with Clear.
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        /// <summary>
        /// Update the size of selection border
        /// </summary>
        private void UpdateSelectionBorderLayout() {
            // Rect.Empty has a negative-infinity size, which Width and Height do not accept.
            if (!selectionRegion.IsEmpty) {
                Canvas.SetLeft(selectionBorder, selectionRegion.Left);
                Canvas.SetTop(selectionBorder, selectionRegion.Top);
                selectionBorder.Width = selectionRegion.Width;
                selectionBorder.Height = selectionRegion.Height;
            }
        }

        /// <summary>
        /// Clear resoucrces
        /// </summary>
        internal void Clear() {
            CompositionTarget.Rendering -= OnCompositionTargetRendering;
        }

        /// <summary>
        /// Update the layout of Mask region
        /// </summary>
        private void UpdateMaskRectanglesLayout() {
            double canvasHeight = this.ActualHeight;
            double canvasWidth = this.ActualWidth;

            // Update mask layout
            if (selectionRegion.IsEmpty) {
                // With no selection, the left strip alone dims the whole canvas.
                Canvas.SetLeft(maskRectLeft, 0);
                Canvas.SetTop(maskRectLeft, 0);
                maskRectLeft.Width = canvasWidth;
                maskRectLeft.Height = canvasHeight;
                maskRectRight.Width = maskRectRight.Height = maskRectTop.Width =  maskRectTop.Height = maskRectBottom.Width = maskRectBottom.Height = 0.0;

            } else {
                // Example: canvas 1000x800, selection (100,50,300,200). Left is 100 wide. Right is
                // 1000-400=600 wide and 800 high. Top sits at x=100, is 1000-100-600=300 wide and
                // 50 high. Bottom is 300 wide and 800-250=550 high. The left strip keeps the
                // height set in OnLoaded or in the empty branch. Negative sizes from a region past
                // the canvas edge are clamped to 0.
                double newValue = selectionRegion.Left;
                // Values are compared first because this runs every frame, and each assignment
                // invalidates layout.
                if (maskRectLeft.Width != newValue) {
                    maskRectLeft.Width = (newValue < 0) ? 0 : newValue;
                }
                newValue = this.ActualWidth - selectionRegion.Right;
                if (maskRectRight.Width != newValue) {
                    maskRectRight.Width = (newValue < 0) ? 0 : newValue;
                }
                if (maskRectRight.Height != canvasHeight) {
                    maskRectRight.Height = canvasHeight;
                }
                Canvas.SetLeft(maskRectTop, maskRectLeft.Width);
                Canvas.SetLeft(maskRectBottom, maskRectLeft.Width);
                newValue = canvasWidth - maskRectLeft.Width - maskRectRight.Width;
                if (maskRectTop.Width != newValue) {
                    maskRectTop.Width = (newValue < 0) ? 0 : newValue;
                }
                newValue = selectionRegion.Top;
                if (maskRectTop.Height != newValue) {
                    maskRectTop.Height = (newValue < 0) ? 0 : newValue;
                }
                maskRectBottom.Width = maskRectTop.Width;
                newValue = canvasHeight - selectionRegion.Bottom;
                if (maskRectBottom.Height != newValue) {
                    maskRectBottom.Height = (newValue < 0) ? 0 : newValue;
                }
            }
        }

        /// <summary>
        /// Only button-up may create a default-size region from a plain click.
        /// </summary>
        private enum UpdateMaskType {
            ForMouseMoving, ForMouseLeftButtonUp
        }

        #region Public Methods

        /// <summary>
        /// Clear capturing region
        /// </summary>
        internal void ClearSelectionRegion() {
            // This mirrors the right-button-up reset: the region is emptied before
            // ClearSelectionData, which leaves it untouched.
            selectionRegion = Rect.Empty;
            selectionBorder.Width = selectionBorder.Height = 0;
            ClearSelectionData();
            UpdateMaskRectanglesLayout();
        }

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Get or set default geometry of Mask
        /// </summary>
        public Size? DefaultSize { get; set; }

        /// <summary>
        /// Get or set the CaputreCanvas type object object who hold this canvas.
        /// </summary>
        public CaptureCanvas MaskCanvasOwner { get; set; }
        #endregion

        #region Mouse Event Handling

        /// <summary>
        /// Check if the source of mouse event is this canvas
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool IsMouseOnThis(RoutedEventArgs e) {
            // Events whose source is the selection border are ignored, so pressing on the border
            // does not start a new selection. While the mouse is captured, events are routed to
            // this canvas.
            return e.Source.Equals(this) || e.Source.Equals(maskRectLeft) ||
                   e.Source.Equals(maskRectRight) || e.Source.Equals(maskRectTop) || e.Source.Equals(maskRectBottom);
        }

        /// <summary>
        /// Event subscriber for OnMouseLeftButtonDown event.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            if (IsMouseOnThis(e)) {
                PrepareShowMask(Mouse.GetPosition(this));
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Event subscriber for OnMouseMove event.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnMouseMove(MouseEventArgs e) {
            if (IsMouseOnThis(e)) {
                UpdateSelectionRegion(e, UpdateMaskType.ForMouseMoving);
                e.Handled = true;
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Event subscriber for OnMouseLeftButtonUp event.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            if (IsMouseOnThis(e)) {
                // The region is finalized at the release point before FinishShowMask reports it.
                UpdateSelectionRegion(e, UpdateMaskType.ForMouseLeftButtonUp);
                FinishShowMask();
            }
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Event subscriber for OnMouseRightButtonUp event. This method clear Mask
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e) {
            // This clears the selection regardless of which element was clicked.
            selectionRegion = Rect.Empty;
            selectionBorder.Width = selectionBorder.Height = 0;
            ClearSelectionData();
            UpdateMaskRectanglesLayout();
            base.OnMouseRightButtonUp(e);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Initialize a mouse point for mouse dragging
        /// </summary>
        /// <param name="mouseLoc">Mouse location parameter</param>
        private void PrepareShowMask(Point mouseLoc) {
            selectionBorder.Visibility = Visibility.Visible;
            selectionStartPoint = mouseLoc;
            if (!IsMouseCaptured) {
                // Capture keeps move and button-up events arriving when the pointer leaves the
                // canvas. FinishShowMask releases it.
                CaptureMouse();
            }
        }

        /// <summary>
        /// Update mask region with mouse event argumets
        /// </summary>
        /// <param name="e">Mouse event arguments</param>
        /// <param name="updateType">Type of update</param>
        private void UpdateSelectionRegion(MouseEventArgs e, UpdateMaskType updateType) {
            // A move without the left button held drops the start point, so later stray moves
            // cannot grow a region.
            if (updateType == UpdateMaskType.ForMouseMoving && e.LeftButton != MouseButtonState.Pressed) {
                this.selectionStartPoint = null;
            }
            if (selectionStartPoint != null) { 
                selectionEndPoint = e.GetPosition(this);
                double x = selectionEndPoint.Value.X, y = selectionEndPoint.Value.Y;
                double startX = selectionStartPoint.Value.X, startY = selectionStartPoint.Value.Y;
                double diffX = startX - x, diffY = startY - y;
                // Movement below the system drag distance on both axes counts as a click.
                if (Math.Abs(diffX) >= SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diffY) >= SystemParameters.MinimumVerticalDragDistance) {
                    isMaskDraging = true;
                    // The origin is normalized for any drag direction. Example: start (200,150),
                    // end (120,180) gives origin (120,150) and size 80x30.
                    double newOriginX = x < startX ? x : startX;
                    double newOriginY = y < startY ? y : startY;
                    double width  = (diffX < 0) ? -diffX : diffX;
                    double height = (diffY < 0) ? -diffY : diffY;

                    selectionRegion = new Rect(newOriginX, newOriginY, width, height);
                } else {
                    if (DefaultSize != null && updateType == UpdateMaskType.ForMouseLeftButtonUp) {
                        isMaskDraging = true;
                        // The default-size region has its top-left at the release point and may
                        // extend past the canvas. The mask clamps this, but the reported Rect is
                        // not clamped.
                        selectionRegion = new Rect(selectionEndPoint.Value.X, selectionEndPoint.Value.Y, 
                                                    DefaultSize.Value.Width, DefaultSize.Value.Height);
                    } else {
                        // With isMaskDraging false, FinishShowMask reports nothing.
                        isMaskDraging = false;
                    }   
                }
            } 
        }

        /// <summary>
        /// Update mask 
        /// </summary>
        /// <param name="region">Rectangle region</param>
        internal void UpdateSelectionRegion(Rect region) {
            // Takes effect on the next rendering frame. It does not set isMaskDraging.
            selectionRegion = region;
        }

        /// <summary>
        /// Finish Mask
        /// </summary>
        private void FinishShowMask() {
            // Capture is released on every button-up, even when nothing is reported.
            if (IsMouseCaptured) ReleaseMouseCapture();
            if (isMaskDraging) {
                if (MaskCanvasOwner != null) MaskCanvasOwner.OnShowMaskFinished(selectionRegion);
            } 
        }

        /// <summary>
        /// Clear mask resoucrces.
        /// </summary>
        private void ClearSelectionData() {
            // selectionRegion is not reset here. Callers empty it themselves.
            isMaskDraging = false;
            selectionBorder.Visibility = Visibility.Hidden;
            selectionStartPoint = null;
            selectionEndPoint = null;
        }

        #region Private EventHandler

        /// <summary>
        /// Event subscriber for OnCompositionTargetRendering event
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event argumetns</param>
        private void OnCompositionTargetRendering(object sender, EventArgs e) {
            UpdateSelectionBorderLayout();
            UpdateMaskRectanglesLayout();
        }

        #endregion
        #endregion
    }
}
