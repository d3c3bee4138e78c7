/*
 * Main window of a payment-terminal integration: it shows a status label and an output box, writes
 * status and result text into configured folders, and moves itself between a small window and a
 * tray icon. On Load it starts the VIM manager and subscribes to TerminalReady; only that handler
 * creates a FolderWatcher on the input folder, so no files are picked up before the terminal
 * reports in. The public methods are called back by the manager and watcher and marshal onto the
 * UI thread with Invoke. The window position comes from GlobalVariable and is set again on every
 * activation.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VIMNetWork;
using VIMNetWork.Input;

namespace VimNetWork
{
    public partial class DDBVIM_Main_Form : Form, IMainForm
    {
        /// <summary>
        /// Created in the constructor with this form as its host and closed in FormClosing.
        /// </summary>
        VIMManager _vim;
        /// <summary>
        /// Stays null until TerminalReady has run its license checks.
        /// </summary>
        FolderWatcher _watcher;
        public DDBVIM_Main_Form()
        {
            InitializeComponent();
            _vim = new VIMManager(this);
        }
        public void RestoreProgramWindow()
        {
            // Any value other than "J", null included, lets the window be restored.
            if (GlobalVariable.Configuration.Skjul_Info_Popup != "J")
            {
                    SetWindowState(FormWindowState.Normal);
            }
        }
        public void SetWindowState(FormWindowState state)
        {
            try
            {
                // Invoke lets callers on other threads change the state; any exception, such as a
                // form whose handle no longer exists, is swallowed and the call does nothing.
                this.Invoke(new MethodInvoker(delegate
                {
                    WindowState = state;
                    // Leaving Minimized undoes what SizeChanged does when it hides the window
                    // behind the tray icon.
                    if (WindowState != FormWindowState.Minimized)
                    {
                        ShowInTaskbar = true;
                        notifyIcon1.Visible = false;
                        this.Visible = true;
                    }
                }));
            }
            catch { }
        }

        public void ExitApplication()
        {
            // Runs on the UI thread; the nested calls use Invoke again, which from the UI thread
            // runs at once. Close raises FormClosing, which closes _vim.
            this.Invoke(new MethodInvoker(delegate
            {
                SetWindowState(System.Windows.Forms.FormWindowState.Normal);
                ClearOutput();
                SetStatus("Program afslutter");
                this.Close();
            }));
        }
        public void SetStatus(string text)
        {
            try
            {
                labelInfo.Invoke(new MethodInvoker(delegate
                {
                    // Line breaks become spaces so a status fits one log line; " Kort\r\nafvist "
                    // becomes "Kort\r\nafvist", then "Kort\r afvist", then "Kort  afvist".
                    text = text.Trim();
                    text = text.Replace("\n", " ");
                    text = text.Replace("\r", " ");
                    labelInfo.Text = text;

                    // Text of one character or less is shown but not written. With
                    // Dan_InfoFil_LbNr "J" each status gets its own timestamped file; otherwise
                    // lines are appended to one D2V_Info.TXT.
                    if (GlobalVariable.Configuration.Dan_InfoFil == "J" & text.Length > 1)
                    {
                        if (GlobalVariable.Configuration.Dan_InfoFil_LbNr == "J")
                        {
                            File.WriteAllText(GlobalVariable.Configuration.To_pos_map_info + "\\D2V_Info_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".TXT", _vim.MostRecentCommand + " - " + text);
                        }
                        else
                        {
                            File.AppendAllText(GlobalVariable.Configuration.To_pos_map_info + "\\D2V_Info.TXT", _vim.MostRecentCommand + " - " + text + "\r\n");
                        }
                    }
                    // The log file is written independently of the info file; a failed write
                    // throws out of Invoke and is dropped by the catch below, after the label has
                    // already changed.
                    if (GlobalVariable.Configuration.Dan_LogFil == "J" & text.Length > 1)
                    {
                        File.AppendAllText(GlobalVariable.Configuration.To_pos_map_info + "\\D2V_Log.TXT", DateTime.Now.ToString("yyyy-MM-dd  HH:mm:ss:fff") + "  -  " + _vim.MostRecentCommand + "  -  " + text + "\r\n");
                    }


                }));
            }
            catch { }
        }

        public void ClearOutput()
        {
            richTextBox3.Invoke(new MethodInvoker(delegate { richTextBox3.Text = ""; }));
        }

        public void SetOutput(string text, string CMDTXT, string CMDDATA)
        {
            try {
                try { 
                // Only InvalidOperationException from this Invoke is ignored, so the files below
                // are still written when the box cannot be updated.
                richTextBox3.Invoke(new MethodInvoker(delegate { richTextBox3.Text = richTextBox3.Text + text + "\n"; }));
                }
                catch (InvalidOperationException) { } //Ignore

                string D2VFILE = GlobalVariable.Configuration.To_pos_file_us;
                string MS_FILE = GlobalVariable.Configuration.To_pos_file_ms;
                string PGMSTATUS_FILE = GlobalVariable.Configuration.To_pos_file_status;
                // For CMDTXT "X" the name is "X yyyy_MM_dd_HH_mm_ss_fff.TXT", so archives sort by
                // time within each command.
                string arkivfil = CMDTXT + " " + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".TXT";
                // Only text longer than 50 characters is archived.
                if ( text.Length > 50)
                {
                    WriteAllText(Path.Combine(GlobalVariable.Configuration.nota_arkiv_map, arkivfil), text);
                }   
                // Three files in To_pos_map are overwritten each time, in this order: the result
                // text, CMDDATA, then CMDTXT.
                WriteAllText(Path.Combine(GlobalVariable.Configuration.To_pos_map, D2VFILE), text);
                WriteAllText(Path.Combine(GlobalVariable.Configuration.To_pos_map, MS_FILE), CMDDATA);
                WriteAllText(Path.Combine(GlobalVariable.Configuration.To_pos_map, PGMSTATUS_FILE), CMDTXT);
                if ( GlobalVariable.Configuration.Log_CMD_MS  == "J")
                {
                    WriteAllText(Path.Combine(GlobalVariable.Configuration.nota_arkiv_map, "LOG_CMD_MS " + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".TXT"), CMDDATA);
                }
                // Start separat PRINT.EXE process til at printe kvitteringen.
                    if (GlobalVariable.Configuration.Print_Kvittering == "J")
                {
                    // Started and not waited on, so printing runs beside the next transaction.
                    Process.Start("OBRAREL2VIM_Print.EXE");
                }
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException reaches this message; WriteAllText reports its
                // own failures and does not throw.
                MessageBox.Show("FEJL Ved skrivning af filer til POS. Transaktion kan være fejlet.");
            }
        }
        private void WriteAllText(string filePath, string text)
        {
            // Files are written in code page 1252, not the default UTF-8.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(1252);
            // The counter rises inside the try, so every failure counts: at most ten attempts with
            // nine 200 ms pauses, about 1.8 s. After the tenth failure the user sees the path and
            // reason and the method returns normally.
            for (int attempts = 0; attempts < 10;)
            {
                try
                {
                     attempts = attempts + 1;
                    File.WriteAllText(filePath, text, enc);
                    return; // lykkedes -> stop
                }
                catch (Exception ex)
                {
                    if (attempts < 10)
                    {
                        Thread.Sleep(200);
                    }
                    else
                    {
                        MessageBox.Show("Kunne ikke skrive til filen " + filePath + "\nÅrsag: " + ex.Message);
                    }
                }
            }
        }


        /// <summary>
        /// async void: the caller gets control back at the first await and cannot observe
        /// exceptions. In admin mode the window is never minimized.
        /// </summary>
        public async void MinimizeIfNeeded()
        {
            if (GlobalVariable.AdminMode) return;
            {
                // The delay is in milliseconds from configuration; the Invoke then minimizes on
                // the UI thread, which raises SizeChanged and its tray logic.
                await Task.Delay(GlobalVariable.Configuration.Minimize_Delay_msek);
                this.Invoke(new MethodInvoker(delegate {WindowState = FormWindowState.Minimized;}));

            }
        }

        private void DDBVIM_Main_Form_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close path, ExitApplication included, shuts the manager down here.
            _vim.Close();
        }
        private void DDBVIM_Main_Form_Load(object sender, EventArgs e)
        {
            // Mono raises Load again each time ShowInTaskbar changes (the handle is made anew); the
            // start runs once, as on Windows.
            Load -= DDBVIM_Main_Form_Load;
            // The handler is attached before InitialiseVim so an event raised during
            // initialisation is not missed.
            SetStatus("Initialiserer...");
            _vim.TerminalReady += _vim_TerminalReady;
            _vim.InitialiseVim();
            // Kopier button farver til hoved form
            panel1.BackColor = Color.FromName(GlobalVariable.Configuration.Color_Frame);
            // An unknown color name gives a color that is not a known color, with an all-zero
            // value.
            labelInfo.BackColor = Color.FromName(GlobalVariable.Configuration.Color_Back);
            labelInfo.ForeColor = Color.FromName(GlobalVariable.Configuration.Color_Text);
            // Hvis admintast benyttes skal den sande position benyttes til form positionering.
            GlobalVariable.FormTop = GlobalVariable.Configuration.Top;
            GlobalVariable.FormLeft = GlobalVariable.Configuration.Left;
            GlobalVariable.Licens_Niv_OK = 0;
        }
        bool ValidateTerminalID(string terminalId1, string TerminalId2)
        {
            // Compared without regard to case.
            return string.Equals(terminalId1, TerminalId2, StringComparison.OrdinalIgnoreCase);
        }

        // Identificer terminal serienummer og start den proces der verifcerer korrekt licensering

        private void _vim_TerminalReady(object sender, TerminalReadyEventArgs e)
        {
            _ = ValidateTerminalID(e.TerminalId, GlobalVariable.Configuration.Terminal_ID);

            // Først valideres CVR nr og licensnøgle validitet
            if (ValidateCVRLicenseKey(GlobalVariable.Configuration.Forh_CVR_Nummer + GlobalVariable.Configuration.Forh_CVR_Nummer, GlobalVariable.Configuration.CVR_SNR_Nummer) != true)
            {
                MessageBox.Show("JALVEREL er ikke licenseret til CVR nummer: " + GlobalVariable.Configuration.Forh_CVR_Nummer + "\n\nProgrammet afsluttes nu.\nKontakt OBRAREL DATA ApS for nye koder." , "Licensvalidering", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }
            else
            // Licens validering af terminalens serie nr og licensnøgle validitet
            if (ValidateTIDLicenseKey(e.TerminalId, GlobalVariable.Configuration.TID_SNR_Nummer) != true)
            {
                // Both outcomes go on to start the watcher; only the stored text differs.
                GlobalVariable.LicensResultText = "TIDSNR_FORH";
            }
            else
            {
                GlobalVariable.LicensResultText = "TIDSNR_OK";
            }
            // Watching begins here, so POS files placed before the terminal is ready wait until
            // this point.
            _watcher = new FolderWatcher(this, _vim);
            _watcher.StartWatching(GlobalVariable.Configuration.From_pos_map);
        }

        // Vis de nødvendige felter og size og senest window hvis det findes i Config.

        private void DDBVIM_Main_Form_Shown(object sender, EventArgs e)
        {
            // Applies the position stored in Load.
            this.Top = GlobalVariable.FormTop;
            this.Left = GlobalVariable.FormLeft;
            labelInfo.Text = "OBRAREL2VIM Integration\n(c) OBRAREL DATA ApS  1.15 #01.12";    // Versions ID
            this.Text = "Dankort VIM integration";
            // The output box is visible only in admin mode.
            if (GlobalVariable.AdminMode) richTextBox3.Visible = true;
            else richTextBox3.Visible = false;

            if (!GlobalVariable.AdminMode)                                    // Afkort vinduestørrelse i normal drift
            {
                // Normal operation shrinks the window to a 100-pixel strip without a border,
                // leaving just the status panel.
                MinimumSize = new Size(434, 100);
                Size = new Size(Size.Width, 100);
                FormBorderStyle = FormBorderStyle.None;
            }
        }

        // INTERN SN VALIDERING ALGORITME 

        int StrToInt(string str)
        {
            int result;
            // Anything not a whole number, a letter for instance, counts as 0.
            if (int.TryParse(str, out result))
                return result;
            else
                return 0; 
        }
        //---------------------------------------------  SN validering algoritme --------------------//
        private bool ValidateCVRLicenseKey(string CVRNummer, string serienummer)
        {
            // Starts at 100000000 and adds each character's digit times 72521; non-digits add
            // nothing, so digits 1 and 2 add 3 × 72521. The total is compared as a decimal string.
            int i2 = 100000000;
            for (int loopTo = CVRNummer.Length - 1, i = 0; i <= loopTo; i++)
            {
                string r = CVRNummer.Substring(i, 1);
                int r2 =  StrToInt(r);
                i2 = i2 + r2 * 72521;
            }
            return string.Equals(i2.ToString(), serienummer, StringComparison.OrdinalIgnoreCase);
        }
        //-------------------------------------------- SN validering algoritme----------------------//
        private bool ValidateTIDLicenseKey(string terminalId, string serienummer)
        {
            // Same scheme as the CVR check, with start 200000000 and step 65432 per digit.
            int i2 = 200000000;
            for (int loopTo = terminalId.Length - 1, i = 0; i <= loopTo; i++)
            {
                string r = terminalId.Substring(i, 1);
                int r2 = StrToInt(r);
                i2 = i2 + r2*65432;
            }
            return string.Equals(i2.ToString(), serienummer, StringComparison.OrdinalIgnoreCase);
        }

        // Visuel styring af hovedform
        private void trayIcon_DoubleClick(object sender, EventArgs e)
        {
            // The window is shown before the question; answering No leaves it open in normal
            // state.
            Show();
            WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
            if ( MessageBox.Show("Afslut OBRAREL2VIM programmet. Dankort integration afbrydes og skal startes igen for at fortsætte.", "(c) OBRAREL DATA ApS - OBRAREL2VIM", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) 
            {
                Application.Exit();
            }

        }
        private void DDBVIM_Main_Form_ResizeBegin(object sender, EventArgs e)
        {

        }

        private void DDBVIM_Main_Form_Activated(object sender, EventArgs e)
        {
            // Every activation moves the window back to the stored position, so a dragged window
            // returns there.
            this.Top = GlobalVariable.FormTop;
            this.Left = GlobalVariable.FormLeft;
        }

        private void labelInfo_TextChanged(object sender, EventArgs e)
        {
          
        }

        private void labelInfo_Click(object sender, EventArgs e)
        {
           
        }

        private void labelInfo_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the status label minimizes after the configured delay, except in
            // admin mode.
            MinimizeIfNeeded();
        }

        private void DDBVIM_Main_Form_SizeChanged(object sender, EventArgs e)
        {
            // The window goes to the tray only when minimized with the cursor inside the working
            // area of the form's screen.
            bool isInDesktop = Screen.GetWorkingArea(this).Contains(Cursor.Position);
            if (WindowState == FormWindowState.Minimized & isInDesktop)
            {
                // The tray icon is set here each time, since notifyIcon1 gets no icon in the
                // designer.
                notifyIcon1.Icon = SystemIcons.Application;
                ShowInTaskbar = false;
                notifyIcon1.Visible = true;
                Visible = false;
            }
        }
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The tray hid the window (Visible = false); a window state alone does not show it again.
            Show();
            WindowState = FormWindowState.Normal;
            if (WindowState == FormWindowState.Normal)
            {
                // Reverses what SizeChanged did: taskbar entry back, the minimized-state icon
                // hidden, the main tray icon shown.
                ShowInTaskbar = true;
                notifyIcon1.Visible = false;
                trayIcon.Visible = true;
            }
        }
        private void trayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void DDBVIM_Main_Form_VisibleChanged(object sender, EventArgs e)
        {

        }
    }
}
