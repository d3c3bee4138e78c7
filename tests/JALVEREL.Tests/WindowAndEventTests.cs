/*
 * These tests drive the running program by sending it command strings through RunningProgram. They
 * then poll shared state until the expected value appears: the static GlobalVariable, the form,
 * the Info, Status and Report texts, and files under the program directory. StandInTerminal's
 * static CardDelayMilliseconds and RaiseEvent let a test hold a payment at the card prompt or
 * inject terminal events. Form access goes through UiThread.Run, which runs on the UI thread and
 * hands back a value. Non-public handlers are reached by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Verifone.Vim.Api;
using VimNetWork;
using Xunit;

namespace JALVEREL.Tests
{
    public class WindowAndEventTests
    {
        [Fact]
        public void FormPosMovesTheWindowOnActivation()
        {
            using (var program = new RunningProgram())
            {
                program.Send("CMD_FORMPOS;120;80");
                // CMD_FORMPOS is handled asynchronously, so the test polls until FormLeft becomes
                // 120 before checking FormTop.
                program.Await(() => GlobalVariable.FormLeft, left => left == 120, "FormLeft");
                Assert.Equal(80, GlobalVariable.FormTop);
                var position = UiThread.Run(() =>
                {
                    // OnActivated is protected on Form, so reflection calls it; activation should
                    // move the window to the stored 120, 80.
                    typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(program.Form, new object[] { EventArgs.Empty });
                    return (program.Form.Left, program.Form.Top);
                });
                Assert.Equal((120, 80), position);
            }
        }

        [Fact]
        public void WayBackFromTheTrayStartsNothingAgain()
        {
            using (var program = new RunningProgram(ownLoad: true))
            {
                // A known left value lets the last assertion show that the trip back from the tray
                // leaves FormLeft untouched.
                GlobalVariable.FormLeft = 120;
                // Mono raises Load again each time ShowInTaskbar changes; the tray clears it, the restore sets it.
                UiThread.Run(() => program.Form.ShowInTaskbar = false);
                program.Send("CMD_MAXIMIZE");
                program.Await(() => UiThread.Run(() => program.Form.ShowInTaskbar), shown => shown, "window back in the taskbar");
                // The first file in the VIM log archive folder is taken as the log for this run.
                var log = Directory.GetFiles(Path.Combine(program.Dir, program.Settings.vim_Log_arkiv_map))[0];
                // Exactly one " Initialise" in the log and one "Initialiserer" in Info show that
                // the repeated Load did not initialise again.
                Assert.Single(Regex.Matches(RunningProgram.Read(Path.GetDirectoryName(log), Path.GetFileName(log)), " Initialise"));
                Assert.Single(Regex.Matches(program.Info, "Initialiserer"));
                Assert.Equal(120, GlobalVariable.FormLeft);
            }
        }

        [Fact]
        public void ExitClosesTheWindowAndTheVim()
        {
            using (var program = new RunningProgram())
            {
                program.Send("-exit");
                // The order is checked: the form is disposed first, then the closing info appears,
                // and the log is polled because "UnInitialise" may be written later.
                program.Await(() => UiThread.Run(() => program.Form.IsDisposed), closed => closed, "closed form");
                program.AwaitInfo("Program afslutter");
                var log = Directory.GetFiles(Path.Combine(program.Dir, program.Settings.vim_Log_arkiv_map))[0];
                program.Await(() => RunningProgram.Read(Path.GetDirectoryName(log), Path.GetFileName(log)), text => text.Contains("UnInitialise"), "VIM closed");
            }
        }

        [Fact]
        public void BlankUnknownAndBusyCommandsGetAStatus()
        {
            using (var program = new RunningProgram())
            {
                // An empty command still gets an answer, tagged with CMD_LOGIN.
                program.Send("");
                program.AwaitInfo("CMD_LOGIN - Blank kommando");
                program.Send("CMD_UKENDT");
                program.AwaitInfo("CMD_UKENDT - Ugyldig kommando: CMD_UKENDT");

                // A ten second card delay keeps CMD_BETAL waiting at the card prompt, so
                // CMD_KORTINFO arrives while the terminal is busy. The busy reply names the
                // running command, not the new one.
                StandInTerminal.CardDelayMilliseconds = 10000;
                program.Send("CMD_BETAL;10,00;E-5");
                program.AwaitInfo("Terminal  Indsæt eller tap kort");
                program.Send("CMD_KORTINFO");
                program.AwaitInfo("CMD_BETAL;10,00;E-5 - Terminal er optaget, vent...");
                // The reset cancels the held payment and reports TRANSAKTION_RESET.
                program.Send("CMD_RESET_TRANS");
                program.AwaitStatus("TRANSAKTION_RESET");
            }
        }

        [Fact]
        public void HiddenWindowComesBackFromMaximizeAndTheTrayIcon()
        {
            using (var program = new RunningProgram())
            {
                // Both local functions return bool so they fit UiThread.Run; Hide's assignment
                // expression yields false.
                bool Hide() => UiThread.Run(() => program.Form.Visible = false);
                bool Visible() => UiThread.Run(() => program.Form.Visible);

                Hide();
                program.Send("CMD_MAXIMIZE");
                program.Await(Visible, visible => visible, "window back");

                Hide();
                UiThread.Run(() =>
                {
                    // The private tray icon handler is invoked with a null sender and a left
                    // double click.
                    typeof(DDBVIM_Main_Form).GetMethod("notifyIcon1_MouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(program.Form, new object[] { null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
                    return 0;
                });
                Assert.True(Visible());

                // With Skjul_Info_Popup set to "J", CMD_MAXIMIZE must not show the window. Waiting
                // for the reply to the later CMD_UKENDT gives the maximize time to be handled
                // before visibility is checked.
                program.Settings.Skjul_Info_Popup = "J";
                Hide();
                program.Send("CMD_MAXIMIZE");
                program.Send("CMD_UKENDT");
                program.AwaitInfo("Ugyldig kommando: CMD_UKENDT");
                Assert.False(Visible());
            }
        }

        [Fact]
        public void ReestablishedConnectionLogsInAgain()
        {
            using (var program = new RunningProgram(s => s.Fejl_Status_Info = "N"))
            {
                // After ConnectionLost, other commands are still answered; ConnectionReestablished
                // then starts a new login, seen in both Info and Status.
                StandInTerminal.RaiseEvent(StandInEvent.ConnectionLost);
                program.AwaitInfo("Dankort forbindelse:  Lost");
                program.Send("CMD_UKENDT");
                program.AwaitInfo("Ugyldig kommando");
                StandInTerminal.RaiseEvent(StandInEvent.ConnectionReestablished);
                program.AwaitInfo("Login efter reboot..");
                program.AwaitStatus("LOGIN");
            }
        }

        [Fact]
        public void TerminalEventsReachTheTillAndTheStatus()
        {
            using (var program = new RunningProgram(s => s.Card_Status_Info = "N"))
            {
                // The VIM error text reaches both the status line and the report's
                // FEJL_BESKRIVELSE field.
                StandInTerminal.RaiseEvent(StandInEvent.VimError, "Forbindelse til VIM tabt");
                program.AwaitStatus("VIM fejlkode:  Forbindelse til VIM tabt");
                Assert.Contains("FEJL_BESKRIVELSE........: Forbindelse til VIM tabt", program.Report);

                StandInTerminal.RaiseEvent(StandInEvent.CommunicationError);
                program.AwaitStatus("Dankort kommunikation:  NoResponse");
                Assert.Contains("STATUS_KOMMUNIKATION....: CommunicationErrorEvent", program.Report);

                // Maintenance, BarcodeScan and AccountSearch events each put their own error code
                // into Info.
                StandInTerminal.RaiseEvent(StandInEvent.Maintenance);
                program.AwaitInfo("Fejlkode: 104CCX");
                StandInTerminal.RaiseEvent(StandInEvent.BarcodeScan);
                program.AwaitInfo("Fejlkode: 105CCX");
                StandInTerminal.RaiseEvent(StandInEvent.AccountSearch);
                program.AwaitInfo("Fejlkode: 106CCX");

                program.Send("CMD_BETAL;10,00;E-6");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                // A normal payment completes without any "Dankort handling" text in Info.
                Assert.DoesNotContain("Dankort handling", program.Info);

                StandInTerminal.CardDelayMilliseconds = 10000;
                program.Send("CMD_BETAL;10,00;E-7");
                program.AwaitInfo("E-7 - Terminal  Indsæt eller tap kort");
                // RequestTimeout, raised while the payment waits for a card, is reported against
                // that command.
                StandInTerminal.RaiseEvent(StandInEvent.RequestTimeout);
                program.AwaitInfo("CMD_BETAL;10,00;E-7 - Timeout.");
            }
        }

        [Fact]
        public void OutputSettingsShapeTheFilesAndStartThePrinter()
        {
            using (var program = new RunningProgram(s =>
            {
                // The printer executable is copied under an upper-case .EXE name before the
                // settings are set.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OBRAREL2VIM_Print.exe"), "OBRAREL2VIM_Print.EXE");
                s.Kvittering_CRLF = "J";
                s.Log_CMD_MS = "J";
                s.Print_Kvittering = "J";
            }))
            {
                program.Send("CMD_BETAL;10,00;E-7");
                program.AwaitStatus("TRANSAKTION_GENNEMFØRT");
                // Kvittering_CRLF puts a CRLF right after the field label, so the receipt text
                // starts on its own line.
                Assert.Contains("KVITTERING..............: \r\nKØB", program.Report);
                var archive = Path.Combine(program.Dir, program.Settings.nota_arkiv_map);
                // Log_CMD_MS makes the program write a copy of the report into the nota archive;
                // the file is read as ANSI and compared whole.
                Assert.Contains(Directory.GetFiles(archive, "LOG_CMD_MS *.TXT"), f => File.ReadAllText(f, RunningProgram.Ansi) == program.Report);
                Assert.Contains(Directory.GetFiles(archive, "TRANSAKTION_GENNEMFØRT *.TXT"), f => File.ReadAllText(f, RunningProgram.Ansi) == program.Receipt);
                // The print log only appears once the printer program has run, so it is polled
                // for.
                program.Await(() => File.Exists(Path.Combine(program.Dir, "OBRAREL2VIM_Print.log")), found => found, "print log");
            }
        }
    }
}
