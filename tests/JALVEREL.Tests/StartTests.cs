/*
 * Starts the real executable under mono in a copy of the test output folder. It checks that
 * startup writes the LOGIN status, creates the folders, writes the registration and info files,
 * and lets a second start end while the first stays open. The other tests use RunningProgram to
 * call the private CVR key check through reflection, to send login and logout commands, and to
 * check how per-status info files are named when Dan_InfoFil_LbNr is J.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using VimNetWork;
using Xunit;

namespace JALVEREL.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartReadsSettingsCreatesFoldersLogsInAndStopsAtTheLicenceMessage()
        {
            var dir = Path.Combine(Path.GetTempPath(), "jalverel-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The program reads its settings and creates its folders in its working folder, so
            // every output file is copied into the new folder.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            Process Start() => Process.Start(new ProcessStartInfo("mono", "JALVEREL.exe") { WorkingDirectory = dir, UseShellExecute = false });
            var first = Start();
            try
            {
                var status = Path.Combine(dir, "til_pos", "D2V_STATUS.TXT");
                // Polls for up to 300 × 100 ms, which is 30 s, until the first status file
                // appears.
                for (var i = 0; i < 300 && !File.Exists(status); i++)
                    System.Threading.Thread.Sleep(100);
                Assert.Equal("LOGIN", RunningProgram.Read(Path.Combine(dir, "til_pos"), "D2V_STATUS.TXT"));
                foreach (var folder in new[] { "fra_pos", "til_pos", "nota_arkiv", "vim_log", "til_pos_info" })
                    Assert.True(Directory.Exists(Path.Combine(dir, folder)), folder);
                Assert.Contains("TERMINALNR_DRIFT........: " + Verifone.Vim.Api.StandInTerminal.SerialNumber, File.ReadAllText(Path.Combine(dir, "OBRAREL2VIM_Registrering.TXT")));
                Assert.Contains("Dankort terminal er klar", File.ReadAllText(Path.Combine(dir, "til_pos_info", "D2V_Info.TXT")));

                // The licence message holds the first instance open; a second start opens no window and ends.
                var second = Start();
                Assert.True(second.WaitForExit(20000));
                Assert.False(first.HasExited);
            }
            finally
            {
                // The licence message keeps the first instance open, so it is killed and given 5 s
                // to exit before its folder is deleted.
                if (!first.HasExited)
                    first.Kill();
                first.WaitForExit(5000);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SampleSettingsHoldNoValidCvrKey()
        {
            using (var program = new RunningProgram())
            {
                var check = typeof(DDBVIM_Main_Form).GetMethod("ValidateCVRLicenseKey", BindingFlags.NonPublic | BindingFlags.Instance);
                var settings = program.Settings;
                // The CVR number doubled does not validate, either with the settings'
                // CVR_SNR_Nummer or with the other number passed here.
                Assert.False((bool)check.Invoke(program.Form, new object[] { settings.Forh_CVR_Nummer + settings.Forh_CVR_Nummer, settings.CVR_SNR_Nummer }));
                Assert.False((bool)check.Invoke(program.Form, new object[] { settings.Forh_CVR_Nummer + settings.Forh_CVR_Nummer, "100000000" }));
            }
        }

        [Fact]
        public void LoginAndLogoutCommandsAnswerTheTill()
        {
            using (var program = new RunningProgram())
            {
                program.Send("CMD_LOGOUT");
                Assert.Equal("LOGOUT", program.AwaitStatus("LOGOUT"));
                Assert.Contains("LOGOUT_OK", program.Report);

                program.Send("CMD_LOGIN");
                program.AwaitStatus("LOGIN");
                Assert.Contains("OUTPUT..................: LOGIN_OK", program.Report);
                Assert.Contains("TERMINALNR_DRIFT........: 400123456", program.Report);
                Assert.Contains("TERMINALNR_DRIFT", File.ReadAllText(Path.Combine(program.Dir, "OBRAREL2VIM_Registrering.TXT")));
            }
        }

        [Fact]
        public void StatusesGoToTheInfoAndLogFilesAsSet()
        {
            // With Dan_InfoFil_LbNr set to J, each status goes to its own D2V_Info_*.TXT file and
            // no D2V_Info.TXT is made, while D2V_Log.TXT still receives the login line.
            using (var program = new RunningProgram(s => s.Dan_InfoFil_LbNr = "J"))
            {
                var info = Path.Combine(program.Dir, program.Settings.To_pos_map_info);
                // Files are named to the millisecond, so of two statuses in one millisecond only the later stays.
                Assert.Contains(Directory.GetFiles(info, "D2V_Info_*.TXT"), f => File.ReadAllText(f).StartsWith("CMD_LOGIN - "));
                Assert.False(File.Exists(Path.Combine(info, "D2V_Info.TXT")));
                Assert.Contains("  -  CMD_LOGIN  -  Logget ind i terminal 400123456", File.ReadAllText(Path.Combine(info, "D2V_Log.TXT")));
            }
        }
    }
}
