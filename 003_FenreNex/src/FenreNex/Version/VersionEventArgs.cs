/*
 * Carries the message UpdateVersion reports on completion; LoginViewModel shows it only when it is
 * non-empty.
 */
using System;

namespace FenreNex.Version
{
    public class VersionEventArgs : EventArgs
    {
        public string message;
        public VersionEventArgs(string message)
        {
            this.message = message;
        }
    }
}
