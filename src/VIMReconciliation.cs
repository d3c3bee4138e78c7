/*
 * Runs a batch reconciliation through the terminal API's reconciliation call and shows its totals
 * on the form. StartReconciliation clears the output, begins an operation and starts the request
 * with this object as the listener. OnSuccess writes one output line for each payment total of
 * each card brand, then finishes with AFSLUT_DAG_OK and an empty payload. OnFailure ends the
 * operation through FailOperation. Display text from the terminal goes to SetOutput rather than to
 * the status line.
 */
using System.Linq;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.TransactionTotals;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;

using VimNetWork.Output;

namespace VimNetWork
{
    public class VIMReconciliation : IReconciliationResultListener,  //always needed 
                                     IInputRequestListener,          //get any MSR data from card reader
                                     IDisplayRequestListener,        //get any display request from VeriFone device
                                     IPrintRequestListener,          //get any Receipt data from VeriFone device
                                     ITimeoutListener,
                                     IResultListener

    {
        // Terminal Api - used to communicate with VIM application
        private IVimApi _terminalApi;
        private readonly VIMManager _manager;

        // A reference to the main form
        private IMainForm _parent;

        public VIMReconciliation(VIMManager manager, IMainForm parent)
        {
            _manager = manager;
            _terminalApi = manager.TerminalApi;
            _parent = parent;
        }



        /// <summary>
        /// Uses the batch type with the configured ECR id; VIMAdmin instead offers reconciliation
        /// as an admin service type.
        /// </summary>
        ReconciliationParameters CreateReconciliationParameters()
        {
            return new ReconciliationParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .ReconciliationType(ReconciliationType.BATCH)
                .Build();
        }

        public void StartReconciliation()
        {
            _parent.ClearOutput();
            _parent.SetStatus("Sender Afslut dag");
            _manager.BeginOperation(true);
            ReconciliationParameters parameters = CreateReconciliationParameters();
            _terminalApi.StartReconciliation(parameters, this);
        }


        #region IReconciliationResultListener members
        
        /// <summary>
        /// A result with no totals writes no lines but still finishes as AFSLUT_DAG_OK.
        /// </summary>
        public void OnSuccess(ReconciliationResult result)
        {
            //output items for ReconciliationResult and OnSuccess
            var recoType = result.ReconciliationType;

            // Write reconciliation totals
            // Results for all card brands
            foreach (TransactionTotal transactionTotal in result.TransactionTotals)
            {
                var instType = transactionTotal.PaymentInstrumentType;
                var hostId = transactionTotal.HostReconciliationId;
                var cardName = transactionTotal.CardBrand;
                var currency = transactionTotal.PaymentCurrency;

                
                // Write totals recon results
                foreach (PaymentTotal paymentTotal in transactionTotal.PaymentTotals)
                {
                    TransactionTotalType paymentType = paymentTotal.TransactionTotalType;
                    int count = paymentTotal.TransactionCount;
                    decimal amount = paymentTotal.TransactionAmount;
                    // Writes one line per payment total. For example, brand BRAND, currency DKK,
                    // amount 1250.50 and 3 transactions give "BRAND: <type> DKK 1250.50
                    // (transaktioner: 3)", where <type> is the enum value's name. The amount is
                    // formatted with the current culture, so a Danish culture prints 1250,50.
                    _parent.SetOutput(string.Format("{0}: {1} {2} {3} (transaktioner: {4})", cardName, paymentType, currency, amount, count), "", "");
                }
            }
            _manager.FinishOperation("AFSLUT_DAG_OK", "");
        }

        public void OnFailure(ReconciliationFailureResult result)
        {
            //output the fields for fail result
            FailureErrorType failureReason = result.Error;
            string text = result.AdditionalReason;
            // The manager gets code AFSLUT_DAG_FEJL with an empty payload through FailOperation.
            _manager.FailOperation("AFSLUT_DAG_FEJL", "");
        }

        #endregion

        #region IDisplayRequestListener members

        public void OnDisplayRequest(DisplayRequestData requestData)
        {
            foreach (DisplayOutput output in requestData.DisplayOutput)
            {
                // Each display output becomes its own SetOutput call, with empty second and third
                // arguments.
                _parent.SetOutput(output.Content.Text.PlainText, "", "");
            }
        }

        #endregion

        #region IInputRequestListener members

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
        }

        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
        }

        #endregion

        #region IPrintRequestListener members

        /// <summary>
        /// Print requests are not acknowledged through printReceiver.
        /// </summary>
        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
        }

        #endregion

        #region ITimeoutListener members

        /// <summary>
        /// A timeout calls neither FinishOperation nor FailOperation, so the operation begun in
        /// StartReconciliation is not ended here.
        /// </summary>
        public void OnTimeout(Verifone.Vim.Api.Common.TimeoutReason timeoutReason)
        {
        }

        #endregion
    }
}
