/*
 * Gives .NET code direct access to four Windows API calls: loading and freeing a DLL, showing a
 * window without waiting, and bringing a window to the foreground. It also holds the ShowWindow
 * command values that ShowWindowAsync takes as cmdShow.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeRen.Win32Wrappers {
    public static class Win32
    {
        public const int SW_SHOWNORMAL = 1;
        public const int SW_SHOW = 5;
        public const int SW_RESTORE = 9;

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hDll);

        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
