// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the listener interfaces through which the terminal answers and reports.
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Results;

namespace Verifone.Vim.Api.Listeners
{
    public interface ITerminalConnectListener
    {
        void OnTerminalConnect(TerminalConnectEvent connectEvent);
        void OnTerminalReady(TerminalReadyEvent readyEvent);
    }

    public interface IVimListener
    {
        void OnConnectionChangedEvent(ConnectionChangedEvent connectionChangedEvent);
        void OnCommunicationErrorEvent(CommunicationErrorEvent communicationErrorEvent);
        void OnCardEvent(CardEvent cardEvent);
        void OnTerminalMaintenanceEvent(MaintenanceEvent maintenanceEvent);
        void OnBarcodeScanEvent(BarcodeScanEvent barcodeScanEvent);
        void OnAccountSearchEvent(AccountSearchEvent accountSearchEvent);
    }

    public interface IVimApiListener
    {
        void OnVimError(VimErrorEvent vimErrorEvent);
    }

    /// <summary>Marker for the objects that receive the answer of a request.</summary>
    public interface IResultListener
    {
    }

    public interface ITimeoutListener
    {
        void OnTimeout(TimeoutReason timeoutReason);
    }

    public interface IInputRequestListener
    {
        void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver);
        void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData);
    }

    public interface IDisplayRequestListener
    {
        void OnDisplayRequest(DisplayRequestData displayRequestData);
    }

    public interface IPrintRequestListener
    {
        void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver);
    }

    public interface ILoginResultListener
    {
        void OnSuccess(LoginResult result);
        void OnFailure(LoginFailureResult result);
    }

    public interface ILogoutResultListener
    {
        void OnSuccess(LogoutResult result);
        void OnFailure(LogoutFailureResult result);
    }

    public interface ITransactionResultListener
    {
        void OnSuccess(TransactionResult result);
        void OnFailure(TransactionFailureResult result);
    }

    public interface IResetContextResultListener
    {
        void OnSuccess(ResetContextResult result);
        void OnFailure(ResetContextFailureResult result);
    }

    public interface ITransactionStatusResultListener
    {
        void OnSuccess(TransactionStatusResult statusResult);
        void OnFailure(TransactionStatusFailureResult result);
    }

    public interface IAdminResultListener
    {
        void OnSuccess(AdminResult adminResult);
        void OnFailure(AdminFailureResult result);
    }

    public interface IReconciliationResultListener
    {
        void OnSuccess(ReconciliationResult result);
        void OnFailure(ReconciliationFailureResult result);
    }

    public interface ICardInfoResultListener
    {
        void OnSuccess(CardInfoResult result);
        void OnFailure(CardInfoFailureResult result);
    }

    public interface IBalanceInquiryResultListener
    {
        void OnSuccess(BalanceInquiryResult result);
        void OnFailure(BalanceInquiryFailureResult result);
    }
}
