using System;
using System.Windows;

namespace CaptureNewLib {
    /// <summary>
    /// Event arguments carrying the region the user finished selecting
    /// </summary>
    public class CaputredRectEventArgs : EventArgs {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rect">Selected region, in screenshot pixel coordinates</param>
        public CaputredRectEventArgs(Rect rect) {
            CaputredRect = rect;
        }

        /// <summary>
        /// Get the selected region
        /// </summary>
        public Rect CaputredRect { get; }
    }
}
