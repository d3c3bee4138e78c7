using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Verifone.Vim.Api;
using VimNetWork;
using VIMNetWork.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JALVEREL.Tests
{
    /// <summary>One STA thread with a message loop, on which every form of the test run lives.</summary>
    static class UiThread
    {
        static readonly Control Marshal;

        static UiThread()
        {
            var ready = new ManualResetEventSlim();
            Control marshal = null;
            var thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                _ = marshal.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            Marshal = marshal;
        }

        public static T Run<T>(Func<T> work) => (T)Marshal.Invoke(work);
    }

    /// <summary>
    /// The program behind its CVR licence check: the real form and its VIMManager, initialised
    /// against the stand-in terminal, and the real FolderWatcher started as _vim_TerminalReady does
    /// after the check. The settings are the shipped JALVEREL.json, with folders in a fresh current
    /// folder. With ownLoad the form's own Load initialises the VIM, and a later Load handler takes
    /// the licence check's handler off TerminalReady, so no licence message opens in the test run.
    /// </summary>
    sealed class RunningProgram : IDisposable
    {
        public static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "jalverel-" + Guid.NewGuid().ToString("N"));
        public readonly DDBVIM_Main_Form Form;
        public readonly VIMManager Manager;
        public FolderWatcher Watcher;

        public RunningProgram(Action<VIMConfiguration> adjust = null, bool ownLoad = false)
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
            var settings = JsonConvert.DeserializeObject<VIMConfiguration>(File.ReadAllText(Path.Combine(Bin, "JALVEREL.json")));
            adjust?.Invoke(settings);
            GlobalVariable.Configuration = settings;
            GlobalVariable.ParseErrorCodes(File.ReadAllLines(Path.Combine(Bin, "OBRAREL2VIM_Koder.txt")));
            GlobalVariable.AdminMode = true;
            typeof(DDBVIM_Main_Form).Assembly.GetType("VimNetWork.Program")
                .GetMethod("CreateFolders", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            StandInTerminal.CardBalance = 10000m;
            StandInTerminal.CardNeedsSignature = false;
            StandInTerminal.CardBrand = "Dankort";
            StandInTerminal.CardDelayMilliseconds = 300;

            // The form is shown as the program shows it; without ownLoad its Load handler, which
            // initialises the VIM and runs the licence check, is replaced by the steps below. With
            // ownLoad the test's handler runs after each Load and keeps one watcher start in place
            // of the licence check.
            Form = UiThread.Run(() => new DDBVIM_Main_Form());
            Manager = (VIMManager)typeof(DDBVIM_Main_Form).GetField("_vim", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            var ready = new ManualResetEventSlim();
            EventHandler<TerminalReadyEventArgs> started = (sender, e) =>
            {
                Watcher = new FolderWatcher(Form, Manager);
                Watcher.StartWatching(settings.From_pos_map);
                ready.Set();
            };
            var licenceCheck = (EventHandler<TerminalReadyEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TerminalReadyEventArgs>), Form, "_vim_TerminalReady");
            UiThread.Run(() =>
            {
                if (ownLoad)
                    Form.Load += (sender, e) => { Manager.TerminalReady -= licenceCheck; Manager.TerminalReady -= started; Manager.TerminalReady += started; };
                else
                {
                    Form.Load -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), Form, "DDBVIM_Main_Form_Load");
                    Manager.TerminalReady += started;
                }
                Form.Show();
                return 0;
            });
            if (!ownLoad)
                Manager.InitialiseVim();
            Assert.True(ready.Wait(10000), "terminal not ready");
            if (settings.Auto_Login == "J")
                AwaitStatus("LOGIN");
        }

        public VIMConfiguration Settings => GlobalVariable.Configuration;

        public string Status => Read(Settings.To_pos_map, Settings.To_pos_file_status);
        public string Receipt => Read(Settings.To_pos_map, Settings.To_pos_file_us);
        public string Report => Read(Settings.To_pos_map, Settings.To_pos_file_ms);
        public string Info => Read(Settings.To_pos_map_info, "D2V_Info.TXT", Encoding.UTF8) ?? "";

        /// <summary>Writes one command line where the till writes it, after removing the till's last answer.</summary>
        public void Send(string line)
        {
            foreach (var name in new[] { Settings.To_pos_file_status, Settings.To_pos_file_us, Settings.To_pos_file_ms })
                File.Delete(Path.Combine(Settings.To_pos_map, name));
            // The till makes the file anew: under Mono the two change events of an overwrite can
            // arrive on two threads at once and both pass the watcher's 100 ms rule.
            File.Delete(Path.Combine(Settings.From_pos_map, Settings.From_pos_file));
            Thread.Sleep(150);
            File.WriteAllText(Path.Combine(Settings.From_pos_map, Settings.From_pos_file), line + "\r\n", Ansi);
        }

        public string AwaitStatus(params string[] words) => Await(() => Status, s => words.Contains(s), "status " + string.Join("/", words));

        public void AwaitInfo(string text) => Await(() => Info, s => s.Contains(text), "info " + text);

        public T Await<T>(Func<T> read, Func<T, bool> done, string what)
        {
            var value = read();
            for (var i = 0; i < 300 && !done(value); i++)
            {
                Thread.Sleep(50);
                value = read();
            }
            Assert.True(done(value), "waited for " + what + ", got " + value + "\ninfo:\n" + Info);
            return value;
        }

        public static string Read(string folder, string name, Encoding encoding = null)
        {
            // Full sharing: Mono enforces share modes, and a poll holding the file would make the
            // program's own write of a status line fail, which SetStatus silently drops.
            try
            {
                using (var stream = new FileStream(Path.Combine(folder, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream, encoding ?? Ansi))
                    return reader.ReadToEnd();
            }
            catch (FileNotFoundException) { return null; }
        }

        public void Dispose()
        {
            Manager.Close();
            // Answers that come after the test (a cancelled request, an operation's last files)
            // land in this folder before the next program takes the current folder.
            string Files()
            {
                try { return string.Join("|", new DirectoryInfo(Dir).GetFiles("*", SearchOption.AllDirectories).Select(f => f.FullName + f.Length + f.LastWriteTimeUtc.Ticks)); }
                catch (IOException) { return Guid.NewGuid().ToString(); }
            }
            string before = null, now = Files();
            for (var i = 0; i < 30 && now != before; i++)
            {
                Thread.Sleep(300);
                (before, now) = (now, Files());
            }
            UiThread.Run(() => { Form.Dispose(); return 0; });
            Environment.CurrentDirectory = Bin;
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
