/*
 * Event data that carries the path of one image file.
 */
using System;

namespace FenreNex.Devices
{
    public class ImageEventArgs : EventArgs
    {
        public string FilePath { get; set; }
    }
}
