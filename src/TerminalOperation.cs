/*
 * Collects an operation's output line by line; Output returns everything appended so far, and each
 * WriteOutput adds one newline-terminated line.
 */
using System.Text;

namespace VimNetWork
{
    public class TerminalOperation
    {
        StringBuilder _output = new StringBuilder();

        public void WriteOutput(string output)
        {
            _output.AppendLine(output);
        }

        public string Output { get { return _output.ToString(); } }
        public string InputCommand { get; set; }
        public bool Cancelable { get; set; }
    }
}
