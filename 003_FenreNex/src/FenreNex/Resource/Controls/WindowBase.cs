using System.Windows;
using System.Windows.Input;

namespace FenreNex.Resource.Controls
{
    /// <summary>
    /// A borderless window whose own title bar and buttons call these handlers. It starts with a
    /// fixed size; InitializeWindowResizer makes it resizable.
    /// </summary>
    public class WindowBase : Window
    {
        public RoutedEventHandler MinimizedHandle { get; }
        public RoutedEventHandler MaximizedHandle { get; }
        public RoutedEventHandler CloseHandle { get; }

        /// <summary>
        /// A left button press on the title bar drags the window.
        /// </summary>
        public MouseButtonEventHandler MouseClickHandle { get; }

        public WindowBase()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            MinimizedHandle = (o, e) => WindowState = WindowState.Minimized;
            MaximizedHandle = (o, e) => WindowHelper.ToggleMaximized(this);
            CloseHandle = (o, e) => Close();
            MouseClickHandle = (o, e) => WindowHelper.DragMove(this, e);
        }

        /// <summary>
        /// Sets the window's normal size and lets the user resize it from its border.
        /// </summary>
        public void InitializeWindowResizer(int height, int width)
        {
            Height = height;
            Width = width;
            IsResizeRectangleVisible(true);
        }

        /// <summary>
        /// Shows or hides the resize border.
        /// </summary>
        public void IsResizeRectangleVisible(bool isVisible)
        {
            ResizeMode = isVisible ? ResizeMode.CanResize : ResizeMode.NoResize;
        }
    }
}
