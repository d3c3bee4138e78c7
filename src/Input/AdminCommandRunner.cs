/*
 * Recognises administrative and window commands from the command file. The first space-separated
 * token is trimmed and compared case-insensitively, and it selects an action on one of the
 * VIMManager services; extra tokens are ignored. Every matched command except CMD_MINIMIZE first
 * restores the main window through IMainForm and then returns true to end dispatch. An unmatched
 * token returns false, so FolderWatcher tries the next runner.
 */
using System;
using VimNetWork;
using VIMNetWork;

namespace VIMNetWork.Input
{
    public class AdminCommandRunner : IInputCommandRunner
    {
        readonly VIMManager _manager;
        readonly IMainForm _parent;

        /// <summary>
        /// Both references are kept for the runner's lifetime: parent receives the window calls and
        /// manager supplies the service each command calls.
        /// </summary>
        public AdminCommandRunner(VIMManager manager, IMainForm parent)
        {
            _manager = manager;
            _parent = parent;
        }

        /// <summary>
        /// Returning false here means FolderWatcher offers lines to this runner only after its busy
        /// check, so none of these commands start while the manager reports IsBusy.
        /// </summary>
        public bool InterruptOperation { get { return false; } }

        public bool Run(string commandLine)
        {
            string[] commandArgs = commandLine.Split(new[]
               { ' ' });
            // Trim removes a tab or other trailing whitespace from the token, which would
            // otherwise make every comparison below fail.
            commandArgs[0] = commandArgs[0].Trim();
            if (commandArgs[0].Equals("CMD_ZREPORT", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.PrintZReport();
                return true;
            }
            // Alias of CMD_ZREPORT; both print the Z report.
            if (commandArgs[0].Equals("-endofday", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.PrintZReport();
                return true;
            }

            if (commandArgs[0].Equals("CMD_XREPORT", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.PrintXReport();
                return true;
            }



            // Runs the reconciliation through ReconciliationService, whereas the _ADMIN variant
            // and its -endofday_admin alias go to AdminService.
            if (commandArgs[0].Equals("CMD_AFSLUTDAG", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.ReconciliationService.StartReconciliation();
                return true;
            }
            if (commandArgs[0].Equals("CMD_AFSLUTDAG_ADMIN", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.StartAdminReconciliation();
                return true;
            }
            if (commandArgs[0].Equals("-endofday_admin", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.StartAdminReconciliation();
                return true;
            }
            if (commandArgs[0].Equals("CMD_SIDSTE_KVITTERING", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.PrintLastReceipt();
                return true;
            }

            // Alias of CMD_SIDSTE_KVITTERING.
            if (commandArgs[0].Equals("-lastreceipt", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.PrintLastReceipt();
                return true;
            }

            if (commandArgs[0].Equals("CMD_KORTINFO", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.GetCardInfoService.GetCardInfo();
                return true;
            }

            if (commandArgs[0].Equals("CMD_TRANS_STATUS", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.TransactionStatus.TransactionStatus(null);
                return true;
            }

            if (commandArgs[0].Equals("CMD_SEND_OFFLINE", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.AdminService.SendOfflineTransactions();
                return true;
            }


            if (commandArgs[0].Equals("CMD_LOGIN", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.LoginService.Login();
                return true;

            }



            if (commandArgs[0].Equals("CMD_LOGOUT", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.LogoutService.Logout();
                return true;
            }

            if (commandArgs[0].Equals("CMD_MINIMIZE", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.MinimizeIfNeeded(); // Giver os mulighed for en egen metode i stedet for RestoreProgramWindow
                return true;
            }

            // Only restores the window; no service is called.
            if (commandArgs[0].Equals("CMD_MAXIMIZE", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                return true;
            }


            // Returning false hands the line to the next runner in FolderWatcher's list.
            return false;
        }
    }
}
