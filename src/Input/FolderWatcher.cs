/*
 * Turns writes to a watched command file into dispatched commands. A FileSystemWatcher reports
 * last-write changes, and closely spaced events are dropped. The first line of the file is then
 * read with retries and offered to a fixed list of runners until one accepts it. Interrupting
 * runners are tried before the busy check and the others only while VIMManager is idle, and each
 * outcome is reported on the main form's status line.
 */
using System;
using System.IO;
using VimNetWork;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace VIMNetWork.Input
{
    public class FolderWatcher
    {
        readonly DDBVIM_Main_Form _parent;
        readonly VIMManager _manager;
        readonly FileSystemWatcher _watcher = new FileSystemWatcher();
        private DateTime _lastWriteTime = DateTime.MinValue;

        IInputCommandRunner[] _runners;

        public FolderWatcher(DDBVIM_Main_Form parentForm, VIMManager manager)
        {
            _parent = parentForm;
            _manager = manager;
            _runners = new IInputCommandRunner[]
            {
                new AbortCommandRunner(manager),
                new AdminCommandRunner(manager, parentForm),
                new PayCommandRunner(manager, parentForm),
                new PayCommandRunnerELMENIA(manager,parentForm),
                new StateViewCommandRunner(manager, parentForm),
            };
        }

        public void StartWatching(string folder)
        {
            _watcher.Path = folder;
            _watcher.NotifyFilter = NotifyFilters.LastWrite;
            // Only files matching Configuration.From_pos_file raise events, so Configuration must
            // be loaded before StartWatching.
            _watcher.Filter = GlobalVariable.Configuration.From_pos_file;
            _watcher.Changed += _watcher_Changed;
            _watcher.EnableRaisingEvents = true;
        }

        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            var lastWriteTime = File.GetLastWriteTime(e.FullPath);
            // One save often raises several Changed events, so an event whose write time is under
            // 100 ms after the last accepted one is ignored. For example, writes stamped
            // 12:00:00.000 and 12:00:00.060 are handled once. The initial MinValue lets the first
            // event through.
            if (lastWriteTime.Subtract(_lastWriteTime).TotalMilliseconds < 100)
                return;

            _lastWriteTime = lastWriteTime;
            ProcessFile(e.FullPath);
        }

        private async void ProcessFile(string filePath)
        {
            string line = null;
            int attempts = 0;
            Exception readError = null;
            // Three passes, each waiting Delay_msek before reading so the writer can release the
            // file. A successful pass clears readError and keeps its line, so an error is reported
            // only when no pass read a line.
            while (attempts < 3)
            {
                try
                {
                    attempts++;
                    await Task.Delay(GlobalVariable.Configuration.Delay_msek);
                    GlobalVariable.ParmTransTemp = "";
                    line = File.ReadLines(filePath).FirstOrDefault();
                    readError = null;
                }
                // This is thrown normally because the file is locked for various reasons.
                catch (Exception ex)
                {
                    readError = ex;
                }
            }

            if (line == null && readError != null)
            {
                _parent.SetStatus("Kommandofilen kan ikke læses: " + readError.Message);
                return;
            }

            if (string.IsNullOrEmpty(line))
            {
                _parent.SetStatus("Blank kommando");
                return;
            }

            // Interrupting runners see the line even while a terminal operation is running; the
            // Admin, Pay, ELMENIA and StateView runners report false and wait for the busy check.
            foreach (var runner in _runners.Where(r => r.InterruptOperation))
            {
                if (runner.Run(line))
                    return;
            }

            if (_manager.IsBusy)
            {
                _parent.SetStatus("Terminal er optaget, vent...");
                return;
            }


            // Recorded before dispatch, so it holds the line even when no runner accepts it.
            _manager.MostRecentCommand = line;

            // The first runner returning true ends dispatch, so list order decides which runner
            // handles a token.
            foreach (var runner in _runners.Where(r => !r.InterruptOperation))
            {
                if (runner.Run(line))
                    return;
            }

            _parent.SetStatus("Ugyldig kommando: " + line);
        }
    }
}
