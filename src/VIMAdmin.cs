/*
 * Runs terminal admin services (receipt reprint, reconciliation, X and Z reports, upload of stored
 * transactions and a gateway connection test) through the VIM terminal API, and reports how each
 * one ends to the manager. Each start method clears the form output, sets a status text, resets
 * _structuredOutput, calls BeginOperation(true) and then calls StartAdmin with this object as the
 * listener. While a service runs, formatted print requests are written to the current operation
 * and also packed into _structuredOutput, which OnSuccess passes to FinishOperation. Failures,
 * aborted input and timeouts each end the operation with their own result code and an empty
 * payload.
 */
using System.Linq;
using System.Text;
using VimNetWork.Output;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;

namespace VimNetWork
{
    public class VIMAdmin : IAdminResultListener,              //always needed 
                            IInputRequestListener,          //get any MSR data from card reader
                            IDisplayRequestListener,        //get any display request from VeriFone device
                            IPrintRequestListener,          //get any Receipt data from VeriFone device

                            ITimeoutListener,
                            IResultListener

    {
        // A reference to the main form
        private readonly IMainForm _parent;

        // Terminal Api - used to communicate with VIM application
        private readonly IVimApi _terminalApi;
        private readonly VIMManager _manager;

        /// <summary>
        /// Holds key/value text built from the latest formatted print request of the running admin
        /// service; because it is reset to null at each start, a service that prints nothing
        /// finishes with null.
        /// </summary>
        private string _structuredOutput;

        public VIMAdmin(VIMManager manager, IMainForm parent)
        {
            _manager = manager;
            _terminalApi = manager.TerminalApi;
            _parent = parent;
        }

        #region Admin Methods

        /// <summary>
        /// Every admin call uses the configured ECR id; only the service type changes, and the
        /// calling start method picks it.
        /// </summary>
        public AdminParameters CreateAdminParameters(ServiceIdentificationType type)
        {
            // Use builder class to build message parameters
            return new AdminParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .ServiceIdentification(type)
                .Build();
        }

        #endregion

        /// <summary>
        /// When the license check fails, each of the four licensed start methods returns before it
        /// touches the form or the manager, so no operation is begun and StartAdmin is not called.
        /// </summary>
        public void PrintLastReceipt()
        {
            if (!_manager.LicenseManager.RefreshLicenseAndDisplayError("Sidste kvittering"))
                return;
            _parent.ClearOutput();
            _parent.SetStatus("Sidste kvittering");
            // Resetting before BeginOperation keeps a receipt from the previous admin call out of
            // this call's result.
            _structuredOutput = null;
            _manager.BeginOperation(true);
            
            AdminParameters parameters = CreateAdminParameters(ServiceIdentificationType.REPRINT);
            _terminalApi.StartAdmin(parameters, this);

        }

        /// <summary>
        /// Requests reconciliation as an admin service type, whereas VIMReconciliation starts one
        /// through the separate reconciliation API.
        /// </summary>
        public void StartAdminReconciliation()
        {
            if (!_manager.LicenseManager.RefreshLicenseAndDisplayError("Afslut dag ADMIN"))
                return;
            _parent.ClearOutput();
            _parent.SetStatus("Afslut dag (Admin)");
            _structuredOutput = null;
            _manager.BeginOperation(true);

            AdminParameters parameters = CreateAdminParameters(ServiceIdentificationType.RECONCILIATION);
            _terminalApi.StartAdmin(parameters, this);
        }

        public void PrintZReport()
        {
            if (!_manager.LicenseManager.RefreshLicenseAndDisplayError("Z-Rapport"))
                return;
            _parent.ClearOutput();
            _parent.SetStatus("Z-Rapport");
            _structuredOutput = null;
            _manager.BeginOperation(true);

            AdminParameters parameters = CreateAdminParameters(ServiceIdentificationType.Z_REPORT);
            _terminalApi.StartAdmin(parameters, this);

        }

        public void PrintXReport()
        {
            if (!_manager.LicenseManager.RefreshLicenseAndDisplayError("X-Rapport"))
                return;
            _parent.ClearOutput();
            _parent.SetStatus("X-Rapport");
            _structuredOutput = null;
            _manager.BeginOperation(true);

            AdminParameters parameters = CreateAdminParameters(ServiceIdentificationType.X_REPORT);
            _terminalApi.StartAdmin(parameters, this);

        }

        /// <summary>
        /// Unlike the report and reprint methods, this method and GateWayConnectionTest run without
        /// a license check.
        /// </summary>
        public void SendOfflineTransactions()
        {
            _parent.ClearOutput();
            _parent.SetStatus("Sender offline tranaktioner");
            _structuredOutput = null;
            _manager.BeginOperation(true);

            AdminParameters parameters = CreateAdminParameters(ServiceIdentificationType.UPLOAD_STORED_TRANSACTIONS);
            _terminalApi.StartAdmin(parameters, this);
        }

        public void GateWayConnectionTest()
        {
            _parent.ClearOutput();
            _parent.SetStatus("Netværkstest");
            _structuredOutput = null;
            _manager.BeginOperation(true);

            AdminParameters parameters = CreateAdminParameters(ServiceIdentificationType.GATEWAY_CONNECTION_TEST);
            _terminalApi.StartAdmin(parameters, this);
        }

        #region IAdminResultListener members

        /// <summary>
        /// Clears the shared error text and then finishes with whatever _structuredOutput holds at
        /// this point, which is null if no formatted print request arrived.
        /// </summary>
        public void OnSuccess(AdminResult adminResult)
        {
            _parent.SetStatus("Handling er gennemført. ");
            // No errors
            GlobalVariable.ErrorResultText = "";
            _manager.FinishOperation("ADMIN_OK", _structuredOutput);
            
        }

        public void OnFailure(AdminFailureResult result)
        {
            FailureErrorType failureReason = result.Error;
            string text = result.AdditionalReason;

            // Error found, so set the error string
            GlobalVariable.ErrorResultText = result.ToString();
            // The manager gets FailOperation with an empty payload, so any print text collected in
            // _structuredOutput is not passed on.
            _parent.SetStatus("Admin Fejl  " + result?.ToString());
            _manager.FailOperation("ADMIN_FEJL", "");

        }

        #endregion

        #region IDisplayRequestListener members

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            // Passes each display output's plain text to SetStatus, in the order the terminal
            // sends them.
            foreach (var display in requestData.DisplayOutput)
            {
                 _parent.SetStatus(display.Content.Text.PlainText);
            }
        }

        #endregion

        #region IInputRequestListener members

        /// <summary>
        /// No input is supplied to the terminal from this class.
        /// </summary>
        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
        }

        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
            // An aborted input ends the operation through FinishOperation rather than
            // FailOperation, with code ADMIN_AFVIST and no payload.
            GlobalVariable.ErrorResultText = inputRequestAbortedData.ToString();
            _manager.FinishOperation("ADMIN_AFVIST", "");
        }

        #endregion

        #region IPrintRequestListener members

        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            var docType = requestData.DocumentType;
            var content = requestData.Content;

            var format = content.Format; //also: EncodingLevel, BarCodeData, 
            // Only formatted text is captured; print requests in other formats are still
            // acknowledged below.
            if (format == PrintFormatType.FORMATTED_TEXT)
            {
                var text = content.Text.PlainText;
                _manager.CurrentOperation.WriteOutput(text);
                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("CMD", _manager.MostRecentCommand);
                // Each formatted print overwrites _structuredOutput, so with two receipts only the
                // last one's text reaches OnSuccess, while both go to WriteOutput. Values get a
                // leading newline: the text "TOTAL 100" is stored as "\nTOTAL 100", and an empty
                // error text becomes "\n\n".
                generator.AddPair("OUTPUT", "\n" + text);
                // ERROR takes the global error text as it stands when the print arrives; this
                // class clears that text only in OnSuccess.
                generator.AddPair("ERROR", "\n" + GlobalVariable.ErrorResultText + "\n");
                _structuredOutput = generator.GetString();
            }

            // Acknowledges every print request as successful, whatever its format.
            printReceiver.PrintSuccess();
        }

        #endregion

        #region ITimeoutListener members

        public void OnTimeout(TimeoutReason timeoutReason)
        {
            // Like an aborted input, a timeout ends through FinishOperation, here with code
            // ADMIN_TIMEOUT and an empty payload.
            GlobalVariable.ErrorResultText = timeoutReason.ToString();
            _manager.FinishOperation("ADMIN_TIMEOUT", "");
        }

        #endregion
    }
}
