/*
 * Carries the list of recognition errors, as ImageProcessError items, to event handlers.
 */
using System;
using System.Collections.Generic;

namespace FenreNex.Scan
{
    /// <summary>
    /// 识别错误列表
    /// </summary>
    public class ErrorDataEventArgs : EventArgs
    {
        public List<ImageProcessError> Errors { get; set; }
    }
}
