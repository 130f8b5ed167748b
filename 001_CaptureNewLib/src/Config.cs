using System.Windows;
using System.Windows.Media;

namespace CaptureNewLib {
    /// <summary>
    /// Look of the capture mask
    /// </summary>
    static class Config {
        /// <summary>
        /// Half-transparent black laid over the area outside the selection
        /// </summary>
        internal static readonly Brush MaskWindowBackground = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));

        /// <summary>
        /// Brush of the selection border
        /// </summary>
        internal static readonly Brush SelectionBorderBrush = Brushes.Red;

        /// <summary>
        /// Thickness of the selection border; the mask reads Left
        /// </summary>
        internal static readonly Thickness SelectionBorderThickness = new Thickness(2);
    }
}
