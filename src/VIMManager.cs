/*
 * Connects the program to a payment terminal through the Verifone VIM API and coordinates terminal
 * operations. InitialiseVim creates and starts the VIM instance with this object as listener. When
 * the terminal is ready, OnTerminalReady sets the API handle first and then builds the service
 * objects, passing this manager to each. An operation runs from BeginOperation to FinishOperation
 * or FailOperation, as VIMTransactionStatus does; CurrentOperation collects output in between, and
 * a TaskCompletionSource lets callers await it or check IsBusy. Connection, communication, card
 * and VIM error events update the form's status and, depending on configuration flags, write a
 * detail report through GlobalVariable.CreateGenerator.
 */
using System;
using System.Threading.Tasks;

using Verifone.Vim.Api;
using Verifone.Vim.Api.Configuration;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Listeners;
using System.IO;

namespace VimNetWork
{
    public class VIMManager : ITerminalConnectListener, IVimListener, IVimApiListener
    {
        #region variables
        private IVim vim;
        private IMainForm parentForm;

        // keep track on ongoing operation
        private TaskCompletionSource<bool> _operationCompletionSource;
        /// <summary>
        /// Set to CMD_LOGIN here before each automatic login.
        /// </summary>
        public string MostRecentCommand { get; set; }
        #endregion

        /// <summary>
        /// The completion source starts already completed, so IsBusy is false and
        /// WaitForCurrentOperationAsync returns a finished task until the first BeginOperation.
        /// </summary>
        public VIMManager(IMainForm parent)
        {
            parentForm = parent;

            _operationCompletionSource = new TaskCompletionSource<bool>();
            _operationCompletionSource.SetResult(true);
        }

        //--------TERMINAL CONNECTION------------------------

        public event EventHandler<TerminalReadyEventArgs> TerminalReady;

        /// <summary>
        /// LicenseManager and all the service properties stay null until OnTerminalReady runs.
        /// </summary>
        public VimNetWork.Licensing.LicenseManager LicenseManager { get; private set; }

        public IVimApi TerminalApi { get; private set; }

        public VIMTransaction TransactionService { get; private set; }

        public VIMAdmin AdminService { get; private set; }

        public VIMReconciliation ReconciliationService { get; private set; }

        public VIMResetContext ResetContextService { get; private set; }

        public VIMBalanceInquiry BalanceInquiryService { get; private set; }
        public VIMGetCardInfo GetCardInfoService { get; private set; }
        public VIMTransactionStatus TransactionStatus { get; private set; }
        public VIMLogout LogoutService { get; private set; }
        public VIMLogin LoginService { get; private set; }

        public TerminalOperation CurrentOperation { get; private set; }

        public void Close()
        {
            // Does nothing when InitialiseVim has not run, because vim is still null.
            vim?.UnInitialise();
        }

        public void InitialiseVim()
        {
            // Logs go at DEBUG level to the vim_Log_arkiv_map subfolder under the current
            // directory, and the default currency is Danish kroner.
            vim = VimFactory.CreateVim(new VimConfig.Builder()
                .LogLocation(Directory.GetCurrentDirectory() + "\\" + GlobalVariable.Configuration.vim_Log_arkiv_map)
                .LogLevel(VimLogLevel.DEBUG)
                .DefaultCurrency(CurrencyType.DKK)
                .Build());

            // Connect and VIM events come back to this object through these two registrations,
            // both made before Initialise.
            vim.SetTerminalConnectListener(this);
            vim.AddVimListener(this);
            vim.Initialise();
        }

        //--------------COMMON FUNCTIONS-----------------------

        public void BeginOperation(bool dontCancelOnTimeout = true)
        {
            // A CurrentOperation still set means the previous one never reached FinishOperation.
            // The status then warns to check the last transaction, and the old operation is
            // replaced anyway.
            if (CurrentOperation != null)
            {
                parentForm.SetStatus("Kommunikationsfejl: Kontroller sidste transaktion");
            }
            // clear output window
            parentForm.ClearOutput();
            // A fresh completion source makes IsBusy true until FinishOperation completes it.
            _operationCompletionSource = new TaskCompletionSource<bool>();
            CurrentOperation = new TerminalOperation { Cancelable = dontCancelOnTimeout };
        }

        /// <summary>
        /// Sends the collected output to the form, clears CurrentOperation and completes the wait
        /// task, then chooses a status from CMDDATA.
        /// </summary>
        public void FinishOperation(string CMDTXT, string CMDDATA)
        {
            // With no operation in progress, whether already finished or never begun, only a
            // LOGOUT command still produces output, and the wait task is left as it is.
            if (CurrentOperation == null)
            {
                // when aborted
                if (CMDTXT == "LOGOUT") {parentForm.SetOutput("LOGOUT", CMDTXT, CMDDATA); }
                
                parentForm.SetStatus("Handling afbrudt..");
                return;
            }

            parentForm.SetOutput(CurrentOperation.Output, CMDTXT, CMDDATA);
            CurrentOperation = null;
           
            // TrySetResult does not throw if the task is already completed.
            _operationCompletionSource.TrySetResult(true);

            // CMDDATA containing INPUT_TYPE means the terminal is waiting for an answer, so the
            // window is not minimized. For example, text with INPUT_TYPE and ContinueCancel shows
            // the signature prompt. INPUT_TYPE without either keyword leaves the status unchanged.
            if (CMDDATA != null && CMDDATA.IndexOf("INPUT_TYPE") > -1)
            {
                if (CMDDATA.IndexOf("ContinueCancel") > -1) {parentForm.SetStatus("Venter på Signatur OK Ja/Nej");}
                if (CMDDATA.IndexOf("ApprovalAccepted") > -1) {parentForm.SetStatus("Venter på Offline kode");}
            }
            else
            {
                parentForm.SetStatus("Dankort terminal er klar");
                parentForm.MinimizeIfNeeded();
            }
        }

        public Task WaitForCurrentOperationAsync()
        {
            return _operationCompletionSource.Task;
        }
        public bool IsBusy => !_operationCompletionSource.Task.IsCompleted;

        /// <summary>
        /// Same as FinishOperation with the error text as command, plus a minimize call. The window
        /// is therefore minimized even on the no-operation and waiting-for-input paths, where
        /// FinishOperation does not minimize.
        /// </summary>
        public void FailOperation(string ErrTXT, string CMDDATA)
        {
            FinishOperation(ErrTXT, CMDDATA);
            parentForm.MinimizeIfNeeded();
        }

        //--------------LISTENERS ----------------------------

        public void OnTerminalConnect(TerminalConnectEvent connectEvent)
        {
            // Every terminal that connects is accepted.
            connectEvent.AcceptTerminal();
            parentForm.SetStatus("Terminalen er forbundet");
        }

        public void OnTerminalReady(TerminalReadyEvent readyEvent)
        {
            var terminal = readyEvent.Terminal;
            // The API handle is set before the services are built, because VIMResetContext and
            // VIMTransactionStatus copy manager.TerminalApi in their constructors. A later ready
            // event rebuilds every service with the new handle.
            TerminalApi = terminal.GetVimApi(this);

            parentForm.SetStatus("Dankort terminal er klar");
            LicenseManager = new VimNetWork.Licensing.LicenseManager();

            AdminService = new VIMAdmin(this, parentForm);
            TransactionService = new VIMTransaction(this, parentForm);
            ReconciliationService = new VIMReconciliation(this, parentForm);
            ResetContextService = new VIMResetContext(this, parentForm);
            BalanceInquiryService = new VIMBalanceInquiry(this);
            GetCardInfoService = new VIMGetCardInfo(this, parentForm);
            TransactionStatus = new VIMTransactionStatus(this, parentForm);
            LogoutService = new VIMLogout(this, parentForm);
            LoginService = new VIMLogin(this, parentForm);

            // Only the exact value J starts an automatic login; any other value just minimizes.
            if (GlobalVariable.Configuration.Auto_Login == "J")
            {
                MostRecentCommand = "CMD_LOGIN";
                LoginService.Login();
                parentForm.SetStatus("Logger ind...");
            }
            else
            {
                parentForm.MinimizeIfNeeded();
            }

            // Subscribers hear of readiness only after every service exists and any automatic
            // login has been started.
            TerminalReady?.Invoke(this, new TerminalReadyEventArgs { TerminalId = terminal.TerminalInformation.SerialNumber });
        }

        public void OnConnectionChangedEvent(ConnectionChangedEvent connectionChangedEvent)
        {
            // Every connection change brings the window back up.
            parentForm.SetStatus("Dankort forbindelse:  " + connectionChangedEvent.Type.ToString());
            parentForm.RestoreProgramWindow();

            if (GlobalVariable.Configuration.Fejl_Status_Info == "J")
            {
                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("STATUS_FORBINDELSE", "ConnectionChangedEvent");
                generator.AddPair("STATUS_TYPE", connectionChangedEvent.Type.ToString());
                generator.AddPair("TIMESTAMP", connectionChangedEvent.Timestamp.ToString());
                generator.AddPair("TERMINAL_ID", connectionChangedEvent.TerminalId.ToString());
                generator.AddPair("TERMINAL_INFO", connectionChangedEvent.TerminalInformation.ToString());
                parentForm.SetOutput("Dankort forbindelse:  " + connectionChangedEvent.Type.ToString(), "Dankort forbindelse:  " + connectionChangedEvent.Type.ToString(), generator.GetString());
                // Blocks the calling thread for five seconds after showing the details, which also
                // delays the reconnect login below.
                Task.Delay(5000).Wait();
            }

            // A login follows only when Auto_Login_Reboot is J and the change type's text is
            // Reestablished. In that case the method returns without minimizing.
            if (GlobalVariable.Configuration.Auto_Login_Reboot == "J" & connectionChangedEvent.Type.ToString() == "Reestablished")
            {
                MostRecentCommand = "CMD_LOGIN";
                LoginService.Login();
                parentForm.SetStatus("Login efter reboot..");
                return;
            }
            
            parentForm.MinimizeIfNeeded();
        }

        public void OnCommunicationErrorEvent(CommunicationErrorEvent communicationErrorEvent)
        {
            // Unlike a connection change, this handler never minimizes, so the restored window
            // stays open.
            parentForm.SetStatus("Dankort kommunikation:  " + communicationErrorEvent.Type.ToString());
            parentForm.RestoreProgramWindow();

            if (GlobalVariable.Configuration.Fejl_Status_Info == "J")
            {
                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("STATUS_KOMMUNIKATION", "CommunicationErrorEvent");
                generator.AddPair("STATUS_TYPE", communicationErrorEvent.Type.ToString());
                generator.AddPair("TIMESTAMP", communicationErrorEvent.Timestamp.ToString());
                generator.AddPair("TERMINAL_ID", communicationErrorEvent.TerminalId.ToString());
                generator.AddPair("TERMINAL_INFO", communicationErrorEvent.Details.ToString());
                parentForm.SetOutput("Dankort kommunikation:  " + communicationErrorEvent.Type.ToString(), "Dankort kommunikation:  " + communicationErrorEvent.Type.ToString(), generator.GetString());
                return;
            }
        }
        
        public void OnCardEvent(CardEvent cardEvent)
        {
            // Only the exact value N suppresses card events; any other value, an empty one
            // included, shows them.
            if (GlobalVariable.Configuration.Card_Status_Info == "N")
            {
                return;
            }

            parentForm.SetStatus("Dankort handling:  " + cardEvent.Type.ToString());
            parentForm.RestoreProgramWindow();

            var generator = GlobalVariable.CreateGenerator();
            generator.AddPair("STATUS_DANKORT_HANDLING", "cardEvent");
            generator.AddPair("STATUS_TYPE", cardEvent.Type.ToString());
            generator.AddPair("TIMESTAMP", cardEvent.Timestamp.ToString());
            generator.AddPair("TERMINAL_ID", cardEvent.TerminalId.ToString());
            generator.AddPair("TERMINAL_INFO", cardEvent.EcrId.ToString());
            parentForm.SetOutput("Dankort handling:  " + cardEvent.Type.ToString(), "Dankort handling:  " + cardEvent.Type.ToString(), generator.GetString());
        }

        public void OnTerminalMaintenanceEvent(MaintenanceEvent maintenanceEvent)
        {
            // This handler and the two after it only set a fixed status code and leave the window
            // as it is.
            parentForm.SetStatus("Fejlkode: 104CCX");
        }

        public void OnBarcodeScanEvent(BarcodeScanEvent barcodeScanEvent)
        {
            parentForm.SetStatus("Fejlkode: 105CCX");
        }

        public void OnAccountSearchEvent(AccountSearchEvent accountSearchEvent)
        {
            parentForm.SetStatus("Fejlkode: 106CCX");
        }

        //VIM Error Event
        public void OnVimError(VimErrorEvent vimErrorEvent)
        {
            // VIM errors always restore the window and show the message; the detail report is
            // added only when Fejl_Status_Info is J.
            parentForm.SetStatus("VIM fejlkode:  " + vimErrorEvent.ErrorMessage.ToString());
            parentForm.RestoreProgramWindow();

            if (GlobalVariable.Configuration.Fejl_Status_Info == "J")
            {
                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("STATUS_VIM_FEJL", "VIM_Event");
                generator.AddPair("FEJL_TYPE", vimErrorEvent.ToString());
                generator.AddPair("EXEPTION", vimErrorEvent.Exception.ToString());
                generator.AddPair("FEJL_BESKRIVELSE", vimErrorEvent.ErrorMessage.ToString());
                generator.AddPair("TERMINAL_INFO", "");
                parentForm.SetOutput("VIM fejlkode:  " + vimErrorEvent.ErrorMessage.ToString(), "VIM fejlkode:  " + vimErrorEvent.ErrorMessage.ToString(), generator.GetString());
            }
        }
    }
}
