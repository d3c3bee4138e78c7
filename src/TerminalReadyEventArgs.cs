/*
 * Declares an EventArgs subclass whose only payload is a settable TerminalId string.
 */
using System;

namespace VimNetWork
{
    public class TerminalReadyEventArgs : EventArgs
    {
        public string TerminalId { get; set; }
    }

   
}
