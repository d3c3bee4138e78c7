/*
 * Logs the terminal out with the configured ECR id and reports the result to the manager. Unlike
 * the other listener classes, Logout neither clears the form nor calls BeginOperation before it
 * sends the request.
 */
using System.Text;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;

using VimNetWork.Output;

namespace VimNetWork
{
    public class VIMLogout : ILogoutResultListener,  //mandatory answer listener
                                  IResultListener,     //XML serialization error
                                  ITimeoutListener                        //timeout during processing
    {
        private IMainForm parentForm;
        private IVimApi terminalApi;
        private readonly VIMManager _manager;

        public VIMLogout(VIMManager manager, IMainForm parentForm)
        {
            _manager = manager;
            this.parentForm = parentForm;
            terminalApi = manager.TerminalApi;
        }

        #region Logout methods

        /// <summary>
        /// Sets only the ECR id; no other logout parameters are built.
        /// </summary>
        private LogoutParameters CreateLogoutParameters()
        {
            // Use builder class to build message parameters
            return new LogoutParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .Build();
        }

        

        public void Logout()
        {
            LogoutParameters parameters = CreateLogoutParameters();
            terminalApi.Logout(parameters, this);
        }

        #endregion

        #region ILogoutResultListener members

        public void OnSuccess(LogoutResult result)
        {
            // Blocks the thread that delivers this callback for Delay_msek milliseconds before the
            // status and minimize steps run.
            System.Threading.Thread.Sleep(GlobalVariable.Configuration.Delay_msek);
            parentForm.SetStatus("Logget ud.");
            parentForm.MinimizeIfNeeded();
            // The payload holds CMD with the manager's most recent command and OUTPUT set to
            // LOGOUT_OK, and is passed with result code LOGOUT.
            var generator = GlobalVariable.CreateGenerator();
            generator.AddPair("CMD", _manager.MostRecentCommand);
            generator.AddPair("OUTPUT", "LOGOUT_OK");
            _manager.FinishOperation("LOGOUT", generator.GetString());

        }

        public void OnFailure(LogoutFailureResult result)
        {
            FailureErrorType failureReason = result.Error;
            string text = result.AdditionalReason;

            // A failure shows the error type in the status and goes through FailOperation, still
            // with code LOGOUT but with OUTPUT set to LOGOUT_FEJL.
            parentForm.SetStatus("Der opstod en fejl: " + failureReason.ToString());
            var generator = GlobalVariable.CreateGenerator();
            generator.AddPair("CMD", _manager.MostRecentCommand);
            generator.AddPair("OUTPUT", "LOGOUT_FEJL");
            _manager.FailOperation("LOGOUT", generator.GetString());
        }

        #endregion

        #region ITimeoutListener members

        /// <summary>
        /// A timeout reports nothing to the form or the manager.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
        }

        #endregion
    }
}
