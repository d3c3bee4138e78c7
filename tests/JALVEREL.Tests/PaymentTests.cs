/*
 * Runs payment commands end to end against StandInTerminal. The tests check the report fields, the
 * receipt text, the status words and the card balance that StandInTerminal keeps. RunningProgram
 * starts every test with a balance of 10000, and each expected balance is worked out from that.
 * Amounts sent with a comma come back in the report in hundredths, so 125,50 becomes 12550. The
 * offline-code and signature tests first see TRANSAKTION_INPUT, and a second command then finishes
 * or cancels the operation.
 */
using System;
using System.Linq;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Results;
using VimNetWork;
using Xunit;

namespace JALVEREL.Tests
{
    public class PaymentTests
    {
        /// <summary>
        /// Takes the first report line that begins with the key followed by a dot, after trimming
        /// the \r of CRLF lines. It returns the text after the first ": ", splitting at most once
        /// so that a value containing ": " stays whole. For example, "STATUSKODE..............:
        /// 000" gives "000". The key must be followed by a dot, so "BELOB" would not match a
        /// BELOB_SENDT line. The result is null when no line matches, and it throws when the
        /// matching line has no ": ".
        /// </summary>
        static string Field(string report, string key) =>
            report.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith(key + ".", StringComparison.Ordinal))?.Split(new[] { ": " }, 2, StringSplitOptions.None)[1];

        [Fact]
        public void PurchaseIsApprovedWithReceiptAndReport()
        {
            using (var program = new RunningProgram())
            {
                // The amount 125,50 must come back as 12550 in both BELOB fields, and the ECR id
                // must be echoed back under both of its keys.
                program.Send("CMD_BETAL;125,50;ECR-4711");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                var report = program.Report;
                Assert.Equal("12550", Field(report, "BELOB_MODTAGET"));
                Assert.Equal("12550", Field(report, "BELOB_SENDT"));
                Assert.Equal("000", Field(report, "STATUSKODE"));
                Assert.Equal("Godkendt", Field(report, "STATUSTXTDK"));
                Assert.Equal("Dankort", Field(report, "KORTNAVN"));
                Assert.Equal(StandInTerminal.MaskedPan, Field(report, "KORTNUMMER"));
                Assert.Equal("ECR-4711", Field(report, "ECRTRANSIDMEM"));
                Assert.Equal("ECR-4711", Field(report, "ECRTRANSIDVIM"));
                Assert.Equal("Payment", Field(report, "TRANSTYPE"));
                Assert.Matches("^[0-9]{6}$", Field(report, "AUTKODE"));
                Assert.Contains("Beløb: DKK 125,50", program.Receipt);
                // The receipt must show the same six-digit approval code that the report gives.
                Assert.Contains("Godkendelseskode: " + Field(report, "AUTKODE"), program.Receipt);
                // The card is charged exactly the amount paid: 10000 - 125,50 = 9874,50.
                Assert.Equal(10000m - 125.50m, StandInTerminal.CardBalance);
            }
        }

        [Fact]
        public void ApprovalWithoutInstrumentDataIsStillReported()
        {
            using (var program = new RunningProgram())
            {
                // OnSuccess is called directly with a result that carries no card data, once for
                // ELMENIA and once for TXT. BeginOperation runs before each call to open an
                // operation. Status is read right after OnSuccess without waiting, so the status
                // file must already be written when OnSuccess returns.
                GlobalVariable.ParmTransTemp = "";
                foreach (var format in new[] { "ELMENIA", "TXT" })
                {
                    program.Settings.kvitteringFormat = format;
                    program.Manager.BeginOperation(true);
                    program.Manager.TransactionService.OnSuccess(new TransactionResult { TransactionType = TransactionType.Payment, AuthorizedAmount = 10m, EcrId = "E1", EcrTransactionId = new TransactionId("ECR-12", DateTime.Now) });
                    Assert.Equal("TRANSAKTION_GENNEMFØRT", program.Status);
                }
            }
        }

        [Fact]
        public void PurchaseAboveTheBalanceIsDeclined()
        {
            using (var program = new RunningProgram())
            {
                // A balance of 100 is below 125,50. The payment is declined with code 116 and that
                // code's text, the amount sent is still reported as 12550, and the balance stays
                // at 100.
                StandInTerminal.CardBalance = 100m;
                program.Send("CMD_BETAL;125,50;ECR-1");
                program.AwaitStatus("TRANSAKTION_FEJL");
                Assert.Equal("116", Field(program.Report, "STATUSKODE"));
                Assert.Equal("Ikke dækning", Field(program.Report, "STATUSTXTDK"));
                Assert.Equal("12550", Field(program.Report, "BELOB_SENDT"));
                Assert.Contains("STATUS:116", program.Receipt);
                Assert.Equal(100m, StandInTerminal.CardBalance);
            }
        }

        [Fact]
        public void OfflinePurchaseTakesTheCodeFromTheTill()
        {
            using (var program = new RunningProgram())
            {
                // The OFFLINE field brings up an ApprovalAccepted prompt. An empty code is refused
                // with an info text while the prompt stays open, so the next code, 998877,
                // completes the payment and becomes AUTKODE. The amount 50,00 appears as 5000.
                program.Send("CMD_BETAL;50,00;ECR-2;OFFLINE");
                program.AwaitStatus("TRANSAKTION_INPUT");
                Assert.Equal("ApprovalAccepted", Field(program.Report, "INPUT_TYPE"));
                program.AwaitInfo("Venter på Offline kode");

                program.Send("CMD_OFFLINE_KODE;");
                program.AwaitInfo("Ugyldig kommando. Input må ikke være tom.");

                program.Send("CMD_OFFLINE_KODE;998877");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                Assert.Equal("998877", Field(program.Report, "AUTKODE"));
                Assert.Equal("5000", Field(program.Report, "BELOB_MODTAGET"));
            }
        }

        [Fact]
        public void SignatureIsAcceptedOrRefusedByTheTill()
        {
            using (var program = new RunningProgram())
            {
                // A card that needs a signature brings up a ContinueCancel prompt, and the receipt
                // with its signature line is written before the till answers. The first payment is
                // accepted and the second is refused, so only 80 leaves the card: 10000 - 80 =
                // 9920.
                StandInTerminal.CardNeedsSignature = true;
                program.Send("CMD_BETAL;80,00;ECR-3");
                program.AwaitStatus("TRANSAKTION_INPUT");
                Assert.Equal("ContinueCancel", Field(program.Report, "INPUT_TYPE"));
                program.AwaitInfo("Venter på Signatur OK Ja/Nej");
                Assert.Contains("Underskrift:", program.Receipt);
                program.Send("CMD_SIGNATUR_OK");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");

                program.Send("CMD_BETAL;90,00;ECR-4");
                program.AwaitStatus("TRANSAKTION_INPUT");
                program.Send("CMD_SIGNATUR_AFVIS");
                program.AwaitStatus("TRANSAKTION_FEJL");
                program.AwaitInfo("Transaktion annulleret");
                Assert.Equal(10000m - 80m, StandInTerminal.CardBalance);
            }
        }

        [Fact]
        public void RefundNeedsTheMerchantPassword()
        {
            using (var program = new RunningProgram())
            {
                // With the right password the refund completes and the balance rises to 10000 + 20
                // = 10020. The receipt carries two ==CUT== markers, which is the split count minus
                // one. A wrong password fails with code "---" and leaves the balance at 10020.
                program.Send("CMD_UDBETAL;20,00;ECR-5;" + StandInTerminal.MerchantPassword);
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                Assert.Equal("Refund", Field(program.Report, "TRANSTYPE"));
                Assert.Equal(2, program.Receipt.Split(new[] { "==CUT==" }, StringSplitOptions.None).Length - 1);
                Assert.Equal(10020m, StandInTerminal.CardBalance);

                program.Send("CMD_UDBETAL;20,00;ECR-6;forkert");
                program.AwaitStatus("TRANSAKTION_FEJL");
                Assert.Equal("---", Field(program.Report, "STATUSKODE"));
                Assert.Equal("Ukendt fejl", Field(program.Report, "STATUSTXTDK"));
                Assert.Equal(10020m, StandInTerminal.CardBalance);
            }
        }

        [Fact]
        public void ReversalUndoesTheLastPurchaseOnly()
        {
            using (var program = new RunningProgram())
            {
                // A reversal before any purchase is refused with an info text. After a purchase of
                // 10,00, a reversal of 11,00 is refused as a mismatch, and the matching 10,00
                // brings the balance back to 10000.
                program.Send("CMD_ANNULLER_TRANSAKTION;10,00;ECR-7;1234");
                program.AwaitInfo("Ingen transaktion til at annullere.");

                program.Send("CMD_BETAL;10,00;ECR-7");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                program.Send("CMD_ANNULLER_TRANSAKTION;11,00;ECR-7;1234");
                program.AwaitInfo("Beløb matcher ikke seneste transaktion.");

                program.Send("CMD_ANNULLER_TRANSAKTION;10,00;ECR-7;1234");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                Assert.Equal("Reversal", Field(program.Report, "BETTYPE"));
                Assert.Equal("Reversal", Field(program.Report, "TRANSTYPE"));
                Assert.Equal(10000m, StandInTerminal.CardBalance);
            }
        }

        [Fact]
        public void TypeStyleCommandsRunTheSameTransactions()
        {
            using (var program = new RunningProgram())
            {
                // In -type form the amount is already in hundredths. Without an ECR id the report
                // gets a generated GUID as ECRTRANSIDMEM. For the refund, -refid becomes the ECR
                // id, and "-password " gives the flag an empty value.
                program.Send("-type card -amount 12550");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                Assert.True(Guid.TryParse(Field(program.Report, "ECRTRANSIDMEM"), out _));
                Assert.Equal("12550", Field(program.Report, "BELOB_SENDT"));

                program.Send("-type refund -amount 500 -refid R-9 -password ");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                Assert.Equal("R-9", Field(program.Report, "ECRTRANSIDMEM"));
                Assert.Equal("Refund", Field(program.Report, "TRANSTYPE"));
            }
        }

        [Fact]
        public void AbortWhileTheTerminalWaitsForTheCard()
        {
            using (var program = new RunningProgram())
            {
                // A 10 second card delay keeps the terminal waiting long enough for
                // CMD_AFBRYD_TRANS to cancel the payment and leave the manager free. The second
                // run is stopped at the offline prompt instead, where -afbryd answers it with
                // cancel. Neither run charges the card.
                StandInTerminal.CardDelayMilliseconds = 10000;
                program.Send("CMD_BETAL;10,00;ECR-8");
                program.AwaitInfo("Terminal  Indsæt eller tap kort");
                program.Send("CMD_AFBRYD_TRANS");
                program.AwaitStatus("TRANSAKTION_FEJL");
                Assert.False(program.Manager.IsBusy);

                // A pending prompt is answered with cancel.
                StandInTerminal.CardDelayMilliseconds = 100;
                program.Send("CMD_BETAL;10,00;ECR-8;OFFLINE");
                program.AwaitStatus("TRANSAKTION_INPUT");
                program.Send("-afbryd");
                program.AwaitStatus("TRANSAKTION_FEJL");
                Assert.Equal(10000m, StandInTerminal.CardBalance);
            }
        }

        [Fact]
        public void ResetFailsTheOpenOperation()
        {
            using (var program = new RunningProgram())
            {
                // CMD_RESET_TRANS ends the waiting payment with TRANSAKTION_RESET and frees the
                // manager. The next payment is then accepted and starts, with its info text
                // prefixed by its own command line.
                StandInTerminal.CardDelayMilliseconds = 10000;
                program.Send("CMD_BETAL;10,00;ECR-9");
                program.AwaitInfo("Terminal  Indsæt eller tap kort");
                program.Send("CMD_RESET_TRANS");
                program.AwaitStatus("TRANSAKTION_RESET");
                Assert.False(program.Manager.IsBusy);

                program.Send("CMD_BETAL;10,00;ECR-10");
                program.AwaitInfo("CMD_BETAL;10,00;ECR-10 - Terminal  Indsæt eller tap kort");
            }
        }

        [Fact]
        public void TransactionStatusReportsTheLastTransaction()
        {
            using (var program = new RunningProgram())
            {
                // The status query after a purchase must report that purchase's approval code and
                // ECR id. After a logout the terminal refuses the query, and the operation ends
                // with TRANS_STATUS_FEJL.
                program.Send("CMD_BETAL;33,00;ECR-11");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                var approval = Field(program.Report, "AUTKODE");
                program.Send("CMD_TRANS_STATUS");
                program.AwaitStatus("TRANS_STATUS_OK");
                Assert.Contains("Status kontrol fejl:", program.Receipt);
                Assert.Contains("Godkendelse " + approval, program.Receipt);
                Assert.Contains("ECR transaktion ECR-11", program.Receipt);

                // A terminal that keeps refusing the query ends the operation.
                program.Send("CMD_LOGOUT");
                program.AwaitStatus("LOGOUT");
                program.Send("CMD_TRANS_STATUS");
                program.AwaitStatus("TRANS_STATUS_FEJL");
            }
        }
    }
}
