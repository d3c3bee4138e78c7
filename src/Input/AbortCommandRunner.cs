/*
 * Handles command lines that abort or reset the current transaction or record a form position. It
 * splits on the configured separator and matches the first token case-insensitively. Run returns
 * true when it handled the command and false otherwise.
 */
using System;
using VimNetWork;

namespace VIMNetWork.Input
{
    public class AbortCommandRunner : IInputCommandRunner
    {
        private readonly VIMManager _manager;

        public AbortCommandRunner(VIMManager manager)
        {
            _manager = manager;
        }


        public bool InterruptOperation
        {
            get { return true; }
        }

        public bool Run(string commandLine)
        {
            string[] @params = commandLine.Split(GlobalVariable.Configuration.CommandlineSplit);
            // Only the first token is trimmed, so spaces around the command name are ignored.
            @params[0] = @params[0].Trim();
            if (@params[0].Equals("CMD_AFBRYD_TRANS", StringComparison.InvariantCultureIgnoreCase))
            {
                _manager.TransactionService.AbortTransaction();
                return true;
            }
            if (@params[0].Equals("CMD_RESET_TRANS", StringComparison.InvariantCultureIgnoreCase))
            { 
                _manager.TransactionService.ResetContext();
                return true; 
            }
            // This is a second spelling that aborts the same way as CMD_AFBRYD_TRANS.
            if (@params[0].Equals("-afbryd", StringComparison.InvariantCultureIgnoreCase))
            {
                _manager.TransactionService.AbortTransaction();
                return true;
            }
            if (@params[0].Equals("CMD_FORMPOS", StringComparison.InvariantCultureIgnoreCase))
            {
                // Left and top must be the second and third tokens; a missing token or non-integer
                // text throws instead of returning false.
                GlobalVariable.FormLeft = int.Parse(@params[1], System.Globalization.NumberStyles.Integer);
                GlobalVariable.FormTop = int.Parse(@params[2], System.Globalization.NumberStyles.Integer);
                return true;
            }
            return false;
        }

    }

}
