/*
 * Asks the terminal for the status of one earlier transaction and puts the answer into the
 * manager's current operation output. A new query begins a manager operation and starts with
 * reference id "1". If the terminal refuses, the id it names in its reason is queried once more
 * inside the same operation, and a second refusal or any timeout ends the operation as failed. A
 * success callback always finishes the operation as TRANS_STATUS_OK, whether or not the
 * transaction itself succeeded.
 */
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Results;
using System;
using System.Linq;

namespace VimNetWork
{
    public class VIMTransactionStatus : ITransactionStatusResultListener, ITimeoutListener
    {
        private Verifone.Vim.Api.IVimApi _terminalApi;
        private IMainForm _parent;
        private readonly VIMManager _manager;
        /// <summary>
        /// Whether the single follow-up query has been made; reset on each new query.
        /// </summary>
        private bool _retried;

        public VIMTransactionStatus(VIMManager manager, IMainForm parent)
        {
            _manager = manager;
            // Copied at construction, so this must be built after TerminalApi is set.
            _terminalApi = manager.TerminalApi;
            _parent = parent;
        }

        private Verifone.Vim.Api.Parameters.TransactionStatusParameters CreateTransactionStatusParameters(Verifone.Vim.Api.Common.TransactionStatusType orgTransactionType, string orgTransactionServiceId)
        {
            return new Verifone.Vim.Api.Parameters.TransactionStatusParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .ReferenceServiceId(orgTransactionServiceId)
                .TransactionStatusType(orgTransactionType)
                .Build();
        }

        public void TransactionStatus(string transactionId = null)
        {
            // A null id starts a new operation. The retry path passes an id and skips
            // BeginOperation, so output keeps collecting in the same CurrentOperation.
            if (transactionId == null) // only on new operation
            {
                transactionId = "1";
                _retried = false;
                _manager.BeginOperation(true);
            }
            _parent.SetStatus("Status kontrol start...");
            // Asks for exactly one transaction, identified by the reference service id.
            var parameters = CreateTransactionStatusParameters(Verifone.Vim.Api.Common.TransactionStatusType.ONLY_ONE_TRANSACTION, transactionId);
            _terminalApi.TransactionStatus(parameters, this);
        }

        public void OnSuccess(Verifone.Vim.Api.Results.TransactionStatusResult statusResult)
        {
            // Only a successful transaction adds its result to the output; a failed one adds
            // nothing but still finishes below.
            if (statusResult.IsTransactionSuccess)
            {
                var result = statusResult.TransactionResult;
                _manager.CurrentOperation.WriteOutput("Status kontrol...\n" + result);
            }
            else
            {
                var failureResult = statusResult.TransactionFailureResult;
            }
            
            _manager.FinishOperation("TRANS_STATUS_OK", "");
        }

        public void OnFailure(Verifone.Vim.Api.Results.TransactionStatusFailureResult result)
        {
            var error = result.Error;
            var additionalReason = result.AdditionalReason;
            // The last space-separated word of the reason is taken as the id, so a reason ending
            // in "42" queries "42", and a reason with no spaces is used whole.
            var namedTransactionId = additionalReason.Split(' ').Last();

            // Written before the retry decision, so both refusals appear in the output.
            _manager.CurrentOperation.WriteOutput("Status kontrol fejl:  " + additionalReason);

            // One more query, with the id that the refusal names; a second refusal ends it.
            if (_retried)
            {
                _manager.FailOperation("TRANS_STATUS_FEJL", "");
                return;
            }
            _retried = true;
            TransactionStatus(namedTransactionId);
        }

        public void OnTimeout(Verifone.Vim.Api.Common.TimeoutReason reason)
        {
            // A timeout ends the operation at once, with no follow-up query.
            _parent.SetStatus("Status kontrol Timeout:  " + reason);
            _manager.FailOperation("TRANS_STATUS_TIMEOUT", "");
        }
    }
}
