/*
 * Ends the application when the first field, split on Configuration.CommandlineSplit and trimmed,
 * is CMD_AFSLUT_PROGRAM or -exit in any letter case; any other line returns false for the next
 * runner.
 */
using System;
using VimNetWork;
using VimNetWork.Output;
using VIMNetWork;
using System.Windows.Forms;

namespace VIMNetWork.Input
{
    public class StateViewCommandRunner : IInputCommandRunner
    {
        readonly VIMManager _manager;
        readonly IMainForm _parent;

        public StateViewCommandRunner(VIMManager manager, IMainForm parent)
        {
            _manager = manager;
            _parent = parent;
        }

        public bool InterruptOperation { get { return false; } }

        public bool Run(string commandLine)
        {
            string[] commandArgs = commandLine.Split(new[]
                {GlobalVariable.Configuration.CommandlineSplit});

          commandArgs[0] = commandArgs[0].Trim();

            if (commandArgs[0].Equals("CMD_AFSLUT_PROGRAM", StringComparison.InvariantCultureIgnoreCase)
                || commandArgs[0].Equals("-exit", StringComparison.InvariantCultureIgnoreCase) )
            {
                // Returning true after ExitApplication stops FolderWatcher from offering the line
                // to further runners.
                _parent.ExitApplication();
                return true;
            }
            return false;
        }
    }
}
