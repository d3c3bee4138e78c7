/*
 * Logs in to a payment terminal through the Verifone VIM API and reports the outcome. Login builds
 * the parameters, clears the form's output, opens an operation on the shared VIMManager and passes
 * itself as the listener. The API then calls back OnSuccess, OnFailure or OnTimeout. Each callback
 * builds a key/value result holding the manager's most recent command, then ends the operation
 * with FinishOperation on success or FailOperation otherwise. Success also stores version text in
 * GlobalVariable and passes the terminal serial to the license manager.
 */
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;

namespace VimNetWork
{
    public class VIMLogin : ILoginResultListener, ITimeoutListener, IResultListener
    {
        readonly IMainForm _parent;
        readonly VIMManager _manager;

        public VIMLogin(VIMManager manager, IMainForm parentForm)
        {
            _manager = manager;
            _parent = parentForm;
        }

        /// <summary>
        /// The software version here is the same GlobalConstants value as the OBRAREL2VIM_VERSION
        /// reported in OnSuccess.
        /// </summary>
        public LoginParameters CreateLoginParameters()
        {
            // The serial sent is the configured value after a fixed label, so a configured 42
            // becomes "GlobalUniqueEcrID: 42". The capability list and the Danish language are
            // fixed here rather than read from configuration.
            return new LoginParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .SoftwareManufacturer(GlobalConstants.OBRAREL_DATA)
                .SoftwareName(GlobalConstants.SoftwareName)
                .SoftwareVersion(GlobalConstants.SoftwareVersion)
                .EcrSerial("GlobalUniqueEcrID: " + GlobalVariable.Configuration.OBRAREL_EcrIDSnr)
                .AddEcrCapability(EcrCapabilitiesType.CARD_ENTRY_FEATURE)
                .AddEcrCapability(EcrCapabilitiesType.EMV_DATA)
                .AddEcrCapability(EcrCapabilitiesType.SIGNATURE)
                .AddEcrCapability(EcrCapabilitiesType.DCC)
                .AddEcrCapability(EcrCapabilitiesType.SURCHARGE_DISCLOSURE)
                .AddEcrCapability(EcrCapabilitiesType.CARD_VERIFICATION)
                .AddEcrCapability(EcrCapabilitiesType.SAF)
                .EcrLanguage(LanguageType.DA)
                .Build();
        }

        public void Login()
        {
            var loginParameters = CreateLoginParameters();

            _parent.ClearOutput();
            _parent.SetStatus("Login på terminal");

            // The operation is opened before the API call, so a callback's FinishOperation or
            // FailOperation has a begun operation to end.
            _manager.BeginOperation(true);
            _manager.TerminalApi.Login(loginParameters, this);
        }

        public void OnSuccess(LoginResult result)
        {
            var loginmanufacturer = result.TerminalSoftwareManufacturer;
            var loginname = result.TerminalSoftwareName;
            var loginver = result.TerminalSoftwareVersion;
            // Separates the three parts with three and then four spaces. For example, version 1.2,
            // manufacturer M and name N give "1.2   M    N". This text is reused below as
            // TERMINAL_SOFTWARE_VER.
            GlobalVariable.TerminalSoftwareVer = loginver + "   " + loginmanufacturer + "    " + loginname;
            GlobalVariable.VimVersion = Verifone.Vim.Api.VimInfo.VimVersion;
            var terminalSerialNumber = result.TerminalSerialNumber;
            var capabilities = result.TerminalCapabilities;
            var terminalGlobalStatus = result.TerminalGlobalStatus;
            _parent.SetStatus("Logget ind i terminal " + terminalSerialNumber);

            // Blocks the callback for the configured number of milliseconds before licensing and
            // reporting. A value of 0 adds no real wait.
            System.Threading.Thread.Sleep(GlobalVariable.Configuration.Delay_msek);

            var deviceInfo = new Licensing.DeviceInfo {TerminalSerialNumber = terminalSerialNumber};

            _manager.LicenseManager.LoginSucceeded(deviceInfo);
            _parent.MinimizeIfNeeded();

            // TERMINALNR_REGISTRERET comes from configuration and TERMINALNR_DRIFT from the
            // terminal actually logged into, so a reader of the output can compare the expected
            // and actual terminal.
            var generator = GlobalVariable.CreateGenerator();
            generator.AddPair("CMD", _manager.MostRecentCommand);
            generator.AddPair("OUTPUT", "LOGIN_OK");
            generator.AddPair("TERMINAL_SOFTWARE_VER", GlobalVariable.TerminalSoftwareVer);
            generator.AddPair("OBRAREL2VIM_VERSION", GlobalConstants.SoftwareVersion);
            generator.AddPair("VIM_API_VERSION", GlobalVariable.VimVersion);
            generator.AddPair("BUTIK", GlobalVariable.Configuration.Firmanavn);
            generator.AddPair("BUTIK_CVRNR", GlobalVariable.Configuration.CVR_Nummer);
            generator.AddPair("ECR_ID", GlobalVariable.Configuration.OBRAREL_EcrID);
            generator.AddPair("TERMINALNR_REGISTRERET", GlobalVariable.Configuration.Terminal_ID);
            generator.AddPair("TERMINALNR_DRIFT", deviceInfo.TerminalSerialNumber);

            _manager.FinishOperation("LOGIN", generator.GetString());
        }

        /// <summary>
        /// The error type appears only in the status line. The result sent to FailOperation carries
        /// just the command and LOGIN_FEJL.
        /// </summary>
        public void OnFailure(LoginFailureResult result)
        {
            FailureErrorType error = result.Error;
            var reason = result.AdditionalReason;

            _parent.SetStatus("Der opstod en fejl: " + error);

            var generator = GlobalVariable.CreateGenerator();
            generator.AddPair("CMD", _manager.MostRecentCommand);
            generator.AddPair("OUTPUT", "LOGIN_FEJL");

            _manager.FailOperation("LOGIN_FEJL", generator.GetString());
        }

        /// <summary>
        /// The timeout reason is not reported. The output has the same shape as a failure, with
        /// LOGIN_TIMEOUT in place of LOGIN_FEJL.
        /// </summary>
        public void OnTimeout(TimeoutReason reason)
        {
            _parent.SetStatus("Terminalen har timet ud");

            var generator = GlobalVariable.CreateGenerator();
            generator.AddPair("CMD", _manager.MostRecentCommand);
            generator.AddPair("OUTPUT", "LOGIN_TIMEOUT");

            _manager.FailOperation("LOGIN_TIMEOUT", generator.GetString());
        }
    }
}
