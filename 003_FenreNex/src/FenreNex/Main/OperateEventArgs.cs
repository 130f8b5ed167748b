/*
 * Event data carrying an operation's name in a public field.
 */
using System;

namespace FenreNex.Main
{
    public class OperateEventArgs: EventArgs
    {
        public string operateName;
        public OperateEventArgs()
        { }
    }
}
