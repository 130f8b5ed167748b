using System.Windows.Input;

namespace CaptureNewLib {
    /// <summary>
    /// Cursors of the capture mask
    /// </summary>
    static class BitmapCursor {
        /// <summary>
        /// Create the cross-hair cursor shown over the mask
        /// </summary>
        /// <returns>Cross cursor</returns>
        internal static Cursor CreateCrossCursor() {
            return Cursors.Cross;
        }
    }
}
