using System;
using System.Text;

namespace VimNetWork
{
    public class TerminalOperation
    {
        public bool Cancelable { get; set; }

        public EventHandler OutputEvent { get; set; }

        public String Output => _output.ToString();

        public void WriteOutput(String text)
        {
            _output.AppendLine(text);
            OutputEvent(this, new EventArgs());
        }

        private StringBuilder _output = new StringBuilder();
    }

    public class TerminalReadyEventArgs : EventArgs
    {
        public String TerminalId { get; set; }
    }

    public static class GlobalConstants
    {
        public const string OBRAREL_DATA = "OBRAREL DATA ApS";
        public const string SoftwareName = "OBRAREL2VIM Integration";
        public const string SoftwareVersion = "1.15 #01.12";
    }
}
