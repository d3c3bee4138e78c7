/*
 * Runs admin operations through RunningProgram. Most tests write a till command, wait for the
 * status word the program answers with, and then check the receipt, the report or the text in the
 * form's window. The Z report test makes the calls that follow the registration check itself, so
 * no licence check runs. The last test calls LicenseManager directly inside a temporary current
 * folder. GlobalVariable, StandInTerminal and the current directory are shared by every test, so
 * each test sets the values it depends on before it reads them.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using VimNetWork;
using VimNetWork.Licensing;
using Xunit;

namespace JALVEREL.Tests
{
    public class AdminTests
    {
        /// <summary>
        /// Searches the whole control tree for the first control named richTextBox3 and reads its
        /// text. The read goes through UiThread because the form lives on that STA thread. If no
        /// such control exists, Find returns an empty array and [0] throws.
        /// </summary>
        static string WindowText(RunningProgram program) =>
            UiThread.Run(() => program.Form.Controls.Find("richTextBox3", true)[0].Text);

        [Fact]
        public void EndOfDayShowsTotalsPerCardBrand()
        {
            using (var program = new RunningProgram())
            {
                // Two Dankort payments and one refund give the expected per-brand totals: 10,00 +
                // 25,50 = 35,50 over 2 payments, and 5,00 over 1 refund. A refund takes the
                // merchant password as its fourth field.
                program.Send("CMD_BETAL;10,00;E-1");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                program.Send("CMD_BETAL;25,50;E-2");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                program.Send("CMD_UDBETAL;5,00;E-3;" + StandInTerminal.MerchantPassword);
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                program.Send("CMD_AFSLUTDAG");
                program.AwaitStatus("AFSLUT_DAG_OK");
                // The decimal literals keep their two decimals, and string.Format writes them in
                // the current culture, for example 35,50 under a Danish culture or 35.50 under the
                // invariant one.
                Assert.Contains(string.Format("Dankort: Payment DKK {0} (transaktioner: 2)", 35.50m), WindowText(program));
                Assert.Contains(string.Format("Dankort: Refund DKK {0} (transaktioner: 1)", 5.00m), WindowText(program));
            }
        }

        [Fact]
        public void CardInfoReportsTheCard()
        {
            using (var program = new RunningProgram())
            {
                program.Send("CMD_KORTINFO");
                program.AwaitStatus("KORT_INFORMATION");
                Assert.Contains("KORTNAVN................: Dankort", program.Report);
                Assert.Contains("KORTNUMMER..............: " + StandInTerminal.MaskedPan, program.Report);
            }
        }

        [Fact]
        public void StoredOfflineTransactionsAreSent()
        {
            using (var program = new RunningProgram())
            {
                // The OFFLINE field makes the operation stop at TRANSAKTION_INPUT. The payment is
                // only stored once CMD_OFFLINE_KODE answers, so CMD_SEND_OFFLINE has one
                // transaction of 42,00 to send.
                program.Send("CMD_BETAL;42,00;E-3;OFFLINE");
                program.AwaitStatus("TRANSAKTION_INPUT");
                program.Send("CMD_OFFLINE_KODE;1234");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                program.Send("CMD_SEND_OFFLINE");
                program.AwaitStatus("ADMIN_OK");
                Assert.Contains("Antal: 1\nBeløb: DKK 42,00", program.Receipt);
                Assert.Contains("OFFLINE TRANSAKTIONER SENDT", program.Report);
            }
        }

        [Fact]
        public void ZReportBehindTheRegistrationCheck()
        {
            using (var program = new RunningProgram())
            {
                // One approved payment gives the Z report a single line to total: 1 payment of
                // 12,00.
                program.Send("CMD_BETAL;12,00;E-4");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");

                // What PrintZReport does once the registration licence check has passed.
                var admin = program.Manager.AdminService;
                // The command is recorded and the operation is begun before StartAdmin is called,
                // with AdminService as the listener, so the admin answer arrives while the
                // operation is already open.
                program.Manager.MostRecentCommand = "CMD_ZREPORT";
                program.Manager.BeginOperation(true);
                program.Manager.TerminalApi.StartAdmin(admin.CreateAdminParameters(ServiceIdentificationType.Z_REPORT), admin);
                program.AwaitStatus("ADMIN_OK");
                Assert.Contains("Z-RAPPORT", program.Receipt);
                Assert.Contains("Payment: 1 stk. DKK 12,00", program.Report);
            }
        }

        [Fact]
        public void RegistrationCheckRefusesAMissingOrWrongStatusFile()
        {
            // LicenseManager reads its status file by a relative name, so the test makes a unique
            // empty folder current. The finally block restores the previous folder and deletes
            // this one even when an assertion fails.
            var dir = Path.Combine(Path.GetTempPath(), "jalverel-reg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                var licence = new LicenseManager();
                // The level is reset to 0 before each refresh, so an assertion of 99 shows that
                // this refresh wrote it, not an earlier test.
                GlobalVariable.Licens_Niv_OK = 0;
                licence.RefreshLicenseFromDisk();
                Assert.Equal(99, GlobalVariable.Licens_Niv_OK);

                // A status file with the expected name but content the check refuses leaves the
                // level at 99, the same as having no file.
                File.WriteAllText("OBRAREL2VIM_Registrering_Status.txt", "NIV: 1 DATO: 2026-12-01 KODE: 12345");
                GlobalVariable.Licens_Niv_OK = 0;
                licence.RefreshLicenseFromDisk();
                Assert.Equal(99, GlobalVariable.Licens_Niv_OK);
            }
            finally
            {
                Environment.CurrentDirectory = before;
                Directory.Delete(dir, true);
            }
        }
    }
}
