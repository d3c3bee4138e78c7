/*
 * Handles flag-style command lines whose first token is -type, followed by pairs such as -amount
 * 12550 -refid A1. The line is split on single spaces into a flag-to-value dictionary. A type of
 * card or offline starts a payment, Refund starts a refund and cancel starts a reversal, each
 * through TransactionService after GlobalVariable.ECRTransID is set. Amounts are whole minor units
 * multiplied by 0.01. A line not starting with -type, a missing -type value or an unknown type
 * returns false.
 */
using System;
using System.Collections.Generic;
using VimNetWork;
using System.Globalization;
using VIMNetWork;
using VimNetWork.Output;
using System.Windows.Forms;
using Verifone.Vim.Api.Common;

namespace VIMNetWork.Input
{
    public class PayCommandRunnerELMENIA : IInputCommandRunner
    {
        readonly VIMManager _manager;
        readonly DDBVIM_Main_Form _parent;
        readonly CultureInfo _numberCulture;

        public PayCommandRunnerELMENIA(VIMManager manager, DDBVIM_Main_Form parent)
        {
            _manager = manager;
            _parent = parent;
            _numberCulture = CultureInfo.GetCultureInfo("da-DK");
        }

        public bool InterruptOperation { get { return false; } }

        public bool Run(string commandLine)
        {
            // Unless the configuration's Skjul_Info_Popup is exactly "J", the window is set to
            // Normal for every line reaching this runner, matched or not.
            if (GlobalVariable.Configuration.Skjul_Info_Popup != "J")
            {
                _parent.SetWindowState(FormWindowState.Normal);
            }

            //ELMENIA Commandos
            string[] commandArgs = commandLine.Split(' ');

            if (commandArgs[0].Equals("-type", StringComparison.InvariantCultureIgnoreCase))
            {
                var args = ParseInputCommand(commandLine);
                // This fails only when -type has no value after it, as in the line "-type" alone,
                // because pairing then yields no entries.
                if (!args.ContainsKey("-type"))
                {
                    return false;
                }

                // Type values compare case-insensitively, so "CARD" and "Offline" are accepted.
                if (args["-type"].Equals("card", StringComparison.InvariantCultureIgnoreCase)
                    || args["-type"].Equals("offline", StringComparison.InvariantCultureIgnoreCase))
                {
                    _parent.ClearOutput();
                    _parent.SetStatus("Betaling");
                    if (!args.ContainsKey("-amount"))
                    {
                        _parent.SetStatus("Der skal angives beløb");
                        return false;
                    }


                    int hele;

                    if (!int.TryParse(args["-amount"], NumberStyles.Integer,
                        _numberCulture, out hele))
                    {
                        _parent.SetStatus("Ugyldigt beløb: " + args["-amount"]);
                        return false;
                    }
                    // Amounts are integer minor units: -amount 12550 gives 125.50, and a value
                    // containing a comma or point fails TryParse.
                    decimal bel = 0.01M * hele;
                    GlobalVariable.ECRTransID = "";
                    if (args.ContainsKey("-refid"))
                    {
                        GlobalVariable.ECRTransID = args["-refid"];
                    }

                    // A missing or empty -refid is replaced by a new GUID, so payments from this
                    // runner always carry a non-empty ECR transaction ID.
                    if (GlobalVariable.ECRTransID == "")
                    {
                        GlobalVariable.ECRTransID = Guid.NewGuid().ToString();
                    }

                    bool offline = false;
                    // card and offline share this branch, and only the type decides the offline
                    // flag passed to StartPayment.
                    if (args["-type"].Equals("offline", StringComparison.InvariantCultureIgnoreCase))
                    {
                        offline = true;
                    }
                    _manager.TransactionService.StartPayment(bel, offline );
                    return true;
                }


                if (args["-type"].Equals("Refund", StringComparison.InvariantCultureIgnoreCase))
                {

                    _parent.ClearOutput();
                    _parent.SetStatus("Udbetaling");
                    // Both flags must be present, but an empty password value is then replaced by
                    // Configuration.Password in the step below.
                    if (!args.ContainsKey("-amount") || !args.ContainsKey("-password"))
                    {
                        _parent.SetStatus("Der skal angives beløb og password");
                        return false;
                    }

                    int hele;

                    if (!int.TryParse(args["-amount"], NumberStyles.Integer,
                        _numberCulture, out hele))
                    {
                        _parent.SetStatus("Ugyldigt beløb: " + args["-amount"]);
                        return false;
                    }
                    decimal bel = 0.01M * hele;

                    GlobalVariable.ECRTransID = "";
                    if (args.ContainsKey("-refid"))
                    {
                        GlobalVariable.ECRTransID = args["-refid"];
                    }

                    if (GlobalVariable.ECRTransID == "")
                    {
                        GlobalVariable.ECRTransID = Guid.NewGuid().ToString();
                    }

                    string pass = "";
                    if (args.ContainsKey("-password"))
                    {
                        pass = args["-password"];
                    }
                    if (pass == "")
                    {
                        pass = GlobalVariable.Configuration.Password;
                    }
                    _manager.TransactionService.StartRefund(bel, pass );
                    return true;
                }


                // Same validation, ID handling and password handling as Refund, ending in
                // StartReversal.
                if (args["-type"].Equals("cancel", StringComparison.InvariantCultureIgnoreCase))
                {

                    _parent.ClearOutput();
                    _parent.SetStatus("Annulering");
                    if (!args.ContainsKey("-amount") || !args.ContainsKey("-password"))
                    {
                        _parent.SetStatus("Der skal angives beløb og password");
                        return false;
                    }

                    int hele;

                    if (!int.TryParse(args["-amount"], NumberStyles.Integer,
                        _numberCulture, out hele))
                    {
                        _parent.SetStatus("Ugyldigt beløb: " + args["-amount"]);
                        return false;
                    }
                    decimal bel = 0.01M * hele;

                    GlobalVariable.ECRTransID = "";
                    if (args.ContainsKey("-refid"))
                    {
                        GlobalVariable.ECRTransID = args["-refid"];
                    }

                    if (GlobalVariable.ECRTransID == "")
                    {
                        GlobalVariable.ECRTransID = Guid.NewGuid().ToString();
                    }

                    string pass = "";
                    if (args.ContainsKey("-password"))
                    {
                        pass = args["-password"];
                    }
                    if (pass == "")
                    {
                        pass = GlobalVariable.Configuration.Password;
                    }
                    _manager.TransactionService.StartReversal(bel,  pass );
                    return true;
                }

            }


            return false;
        }
        /// <summary>
        /// Pairs tokens by position (index 0 with 1, 2 with 3, and so on) and lowercases each flag
        /// but not its value. A trailing unpaired token is dropped, and a repeated flag keeps its
        /// last value. For example, "-type card -AMOUNT 500 x" gives -type=card and -amount=500.
        /// </summary>
        private Dictionary<string, string> ParseInputCommand(string command)
        {
            string[] items = command.Split(' ');
            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < items.Length - 1; i += 2)
            {
                string flag = items[i];
                string value = items[i + 1];
                result[flag.ToLower()] = value;
            }
            return result;
        }
    }
}
