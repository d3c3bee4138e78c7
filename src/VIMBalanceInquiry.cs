/*
 * Runs a balance inquiry on the payment terminal through the Verifone VIM API. StartTransaction
 * builds parameters carrying the configured ECR ID and passes this object as the listener. The API
 * then reports the outcome through OnSuccess or OnFailure, and its display, input, print and
 * timeout requests through the other handlers on the same instance.
 */
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using Verifone.Vim.Api.Common.BalanceInquiry;
using Verifone.Vim.Api.Common.PaymentInstrumentData;

namespace VimNetWork
{
    // ***************************************************************************
    public class VIMBalanceInquiry : IBalanceInquiryResultListener, IInputRequestListener, IDisplayRequestListener,
        IPrintRequestListener, ITimeoutListener
    {
        /// <summary>
        /// Read from VIMManager.TerminalApi once in the constructor; that reference is the one
        /// every later inquiry uses.
        /// </summary>
        private IVimApi _terminalApi;

        public VIMBalanceInquiry(VIMManager manager)
        {
            _terminalApi = manager.TerminalApi;
        }

        // ***************************************************************************

        private BalanceInquiryParameters CreateBalanceInquiryParameters()
        {
            // Only the ECR ID is set, so Configuration.OBRAREL_EcrID must be loaded before
            // StartTransaction.
            return new BalanceInquiryParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .Build();
        }

        // ***************************************************************************
        public void StartTransaction()
        {
            // Parameters are rebuilt on each call, so a changed ECR ID in the configuration
            // applies to the next inquiry.
            _terminalApi.StartBalanceInquiry(CreateBalanceInquiryParameters(), this);
        }

        // ***************************************************************************

        public void OnSuccess(BalanceInquiryResult result)
        {
            // Reads the IDs from the result, then the card's instrument type through
            // PaymentAccountStatus.PaymentInstrumentData, then the current balance and its
            // currency.
            var ecrId = result.EcrId;
            var terminalId = result.TerminalId;

            PaymentAccountStatus paymentAccountStatus = result.PaymentAccountStatus;

            PaymentInstrumentData paymentInstrumentData = paymentAccountStatus.PaymentInstrumentData;
            var paymentInstrumentType = paymentInstrumentData.PaymentInstrumentType;

            var remainingBalance = paymentAccountStatus.CurrentBalance;
            var currencyType = paymentAccountStatus.CurrencyType;
        }

        // ***************************************************************************

        public void OnFailure(BalanceInquiryFailureResult result)
        {
            // Reads the error and the additional reason from the failure result.
            var error = result.Error;
            var additionalReason = result.AdditionalReason;
        }

        // ***************************************************************************
        public void OnDisplayRequest(DisplayRequestData displayRequestData)
        {
        }

        // ***************************************************************************
        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
        }

        // ***************************************************************************
        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
        }

        // ***************************************************************************
        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
        }

        // ***************************************************************************
        public void OnTimeout(Verifone.Vim.Api.Common.TimeoutReason timeoutReason)
        {
        }
    }
}
