/*
 * Handles payment-related commands from the command file, with fields split on
 * Configuration.CommandlineSplit. The first field selects a payment, refund or reversal, or an
 * answer to a prompt the terminal is waiting for. Amounts are parsed as Danish decimals, and the
 * ECR transaction ID is put into GlobalVariable.ECRTransID before the TransactionService call. Any
 * validation failure sets a status message and returns false, which leaves FolderWatcher to try
 * the later runners.
 */
using System;
using VimNetWork;
using VimNetWork.Output;
using VIMNetWork;
using System.Windows.Forms;
using System.Globalization;
using System.Threading;

namespace VIMNetWork.Input
{
    public class PayCommandRunner : IInputCommandRunner
    {
        readonly VIMManager _manager;
        readonly IMainForm _parent;
        /// <summary>
        /// da-DK uses a comma as decimal separator, so "125,50" parses to 125.50. "125.50" fails,
        /// because AllowDecimalPoint alone does not permit the '.' group separator. Signs and
        /// surrounding spaces are rejected as well.
        /// </summary>
        readonly CultureInfo _numberCulture;

        public PayCommandRunner(VIMManager manager, DDBVIM_Main_Form parent)
        {
            _manager = manager;
            _parent = parent;
            _numberCulture = CultureInfo.GetCultureInfo("da-DK");
        }

        public bool InterruptOperation { get { return false; } }

        public bool Run(string commandLine)
        {
            // Runs for every line that reaches this runner, including lines it then rejects or
            // leaves to later runners.
            _parent.RestoreProgramWindow();

            string[] commandArgs = commandLine.Split(new[]
                {GlobalVariable.Configuration.CommandlineSplit});

            if (commandArgs[0].Equals("CMD_BETAL", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.ClearOutput();
                _parent.SetStatus("Betaling");
                if (commandArgs.Length < 2)
                {
                    _parent.SetStatus("Der skal angives beløb");
                    return false;
                }

                decimal bel;

                if (!decimal.TryParse(commandArgs[1], NumberStyles.AllowDecimalPoint,
                    _numberCulture, out bel))
                {
                    _parent.SetStatus("Ugyldigt beløb: " + commandArgs[1]);
                    return false;
                }

                // The ID is the third field; when only the amount is given, the ID becomes empty
                // and the check below stops the payment.
                GlobalVariable.ECRTransID = commandArgs.Length > 2 ? commandArgs[2] : "";

                if (GlobalVariable.ECRTransID == "")
                {
                    _parent.SetStatus("Der skal angives et ECR transaktions ID");
                    // Blocks the calling thread for five seconds before returning false.
                    System.Threading.Thread.Sleep(5000);
                    return false;
                }

                // Offline only with exactly four fields and the fourth equal to OFFLINE in any
                // letter case; a fifth field makes the payment online.
                bool offline = commandArgs.Length == 4 &&
                               commandArgs[3].Equals("OFFLINE", StringComparison.InvariantCultureIgnoreCase);

                _manager.TransactionService.StartPayment(bel, offline);
                return true;
            }

            if (commandArgs[0].Equals("CMD_UDBETAL", StringComparison.InvariantCultureIgnoreCase))
            {

                _parent.ClearOutput();
                _parent.SetStatus("Udbetaling");
                // A refund needs the amount, the ECR transaction ID and the password as fields two
                // to four; the password goes to StartRefund unchanged.
                if (commandArgs.Length < 4)
                {
                    _parent.SetStatus("Der skal angives beløb og password");
                    return false;
                }

                decimal bel;

                if (!decimal.TryParse(commandArgs[1], NumberStyles.AllowDecimalPoint,
                    _numberCulture, out bel))
                {
                    _parent.SetStatus("Ugyldigt beløb: " + commandArgs[1]);
                    return false;
                }

                GlobalVariable.ECRTransID = commandArgs[2];

                if (GlobalVariable.ECRTransID == "")
                {
                    _parent.SetStatus("Der skal angives et ECR transaktions ID");
                    System.Threading.Thread.Sleep(5000);
                    return false;
                }

                string pass = commandArgs[3];

                _manager.TransactionService.StartRefund(bel, pass);
                return true;
            }

            // Same field layout and checks as CMD_UDBETAL, but StartReversal is called.
            if (commandArgs[0].Equals("CMD_ANNULLER_TRANSAKTION", StringComparison.InvariantCultureIgnoreCase))
            {

                _parent.ClearOutput();
                _parent.SetStatus("Annullering");
                if (commandArgs.Length < 4)
                {
                    _parent.SetStatus("Der skal angives beløb og password");
                    return false;
                }

                decimal bel;

                if (!decimal.TryParse(commandArgs[1], NumberStyles.AllowDecimalPoint,
                    _numberCulture, out bel))
                {
                    _parent.SetStatus("Ugyldigt beløb: " + commandArgs[1]);
                    return false;
                }

                GlobalVariable.ECRTransID = commandArgs[2];

                if (GlobalVariable.ECRTransID == "")
                {
                    _parent.SetStatus("Der skal angives et ECR transaktions ID");
                    System.Threading.Thread.Sleep(5000);
                    return false;
                }

                string pass = commandArgs[3];

                _manager.TransactionService.StartReversal(bel, pass);
                return true;
            }

            if (commandArgs[0].Equals("CMD_OFFLINE_KODE", StringComparison.InvariantCultureIgnoreCase))
            {
                // The second field is forwarded as text to the terminal's pending input request; a
                // missing or empty field is refused.
                if (commandArgs.Length < 2 || string.IsNullOrEmpty(commandArgs[1]))
                {
                    _parent.SetStatus("Ugyldig kommando. Input må ikke være tom.");
                    return false;
                }

                _parent.RestoreProgramWindow();
                _manager.TransactionService.SendTextInput(commandArgs[1]);
                return true;
            }

            if (commandArgs[0].Equals("CMD_SIGNATUR_OK", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                // Sends true to accept the terminal's signature confirmation; CMD_SIGNATUR_AFVIS
                // below sends false.
                _manager.TransactionService.SendConfirmationInput(true);
                return true;
            }

            if (commandArgs[0].Equals("CMD_SIGNATUR_AFVIS", StringComparison.InvariantCultureIgnoreCase))
            {
                _parent.RestoreProgramWindow();
                _manager.TransactionService.SendConfirmationInput(false);
                return true;
            }

            return false;
        }
    }
}
