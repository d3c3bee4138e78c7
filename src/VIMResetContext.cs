/*
 * Sends a reset-context request for the configured ECR id to the terminal and reports success in
 * the form's status. It takes the terminal API from VIMManager when constructed, so it must be
 * built after TerminalApi is set, as OnTerminalReady does. It does not call BeginOperation or
 * FinishOperation, so the manager's operation tracking and IsBusy are not affected by a reset. The
 * success callback is the only one that acts; the failure, display, input, print and timeout
 * callbacks take no action.
 */
using Verifone.Vim.Api.Listeners;

namespace VimNetWork
{
    public class VIMResetContext : IResetContextResultListener, IInputRequestListener, IDisplayRequestListener, IPrintRequestListener, ITimeoutListener
    {
        private Verifone.Vim.Api.IVimApi _terminalApi;
        private IMainForm _parent;

        public VIMResetContext(VIMManager manager, IMainForm parent)
        {
            // Copied once; a new terminal handle needs a new instance.
            _terminalApi = manager.TerminalApi;
            _parent = parent;
        }

        private Verifone.Vim.Api.Parameters.ResetContextParameters CreateResetContextParameters()
        {
            return new Verifone.Vim.Api.Parameters.ResetContextParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .Build();
        }

        public void ResetContext()
        {
            // Passes this object as the listener, so the result arrives at OnSuccess or OnFailure
            // below.
            _terminalApi.ResetContext(CreateResetContextParameters(), this);
        }

        public void OnSuccess(Verifone.Vim.Api.Results.ResetContextResult result)
        {
            var ecrId = result.EcrId;
            var terminalId = result.TerminalId;
            var serviceId = result.ServiceId;

            // Only the status text changes; the result ids are read and not passed on.
            _parent.SetStatus("Gennemført");
        }

        public void OnFailure(Verifone.Vim.Api.Results.ResetContextFailureResult result)
        {
            var error = result.Error;
            var additionalReason = result.AdditionalReason;
        }

        public void OnDisplayRequest(Verifone.Vim.Api.DeviceRequests.Display.DisplayRequestData requestData)
        {
        }

        public void OnInputRequest(Verifone.Vim.Api.DeviceRequests.Input.InputRequestData requestData, Verifone.Vim.Api.DeviceRequests.Input.IInputReceiver inputReceiver)
        {
        }

        public void OnInputRequestAborted(Verifone.Vim.Api.DeviceRequests.Input.InputRequestAbortedData inputRequestAbortedData)
        {
        }

        public void OnPrintRequest(Verifone.Vim.Api.DeviceRequests.Print.PrintRequestData requestData, Verifone.Vim.Api.DeviceRequests.Print.IPrintReceiver printReceiver)
        {
        }

        public void OnTimeout(Verifone.Vim.Api.Common.TimeoutReason timeoutReason)
        {
        }
    }
}
