using System.Windows;
using System.Windows.Input;

namespace FenreNex.Resource.Controls
{
    /// <summary>
    /// Window operations behind the custom title bars.
    /// </summary>
    public static class WindowHelper
    {
        public static void ToggleMaximized(Window window)
        {
            window.WindowState = window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// DragMove throws unless the left button is down, so other presses are ignored.
        /// </summary>
        public static void DragMove(Window window, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                window.DragMove();
        }
    }
}
