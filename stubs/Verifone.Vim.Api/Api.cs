// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the entry points (factory, configuration, the VIM instance and the terminal's API).
using System.IO;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Configuration;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;

namespace Verifone.Vim.Api
{
    public interface IVim
    {
        void SetTerminalConnectListener(ITerminalConnectListener listener);
        void AddVimListener(IVimListener listener);
        void Initialise();
        void UnInitialise();
    }

    public interface ITerminal
    {
        TerminalInformation TerminalInformation { get; }
        IVimApi GetVimApi(IVimApiListener listener);
    }

    public interface IVimApi
    {
        void Login(LoginParameters parameters, ILoginResultListener listener);
        void Logout(LogoutParameters parameters, ILogoutResultListener listener);
        void StartTransaction(TransactionParameters parameters, ITransactionResultListener listener);
        void Abort(AbortParameters parameters);
        void ResetContext(ResetContextParameters parameters, IResetContextResultListener listener);
        void TransactionStatus(TransactionStatusParameters parameters, ITransactionStatusResultListener listener);
        void StartAdmin(AdminParameters parameters, IAdminResultListener listener);
        void StartReconciliation(ReconciliationParameters parameters, IReconciliationResultListener listener);
        void GetCardInfo(CardInfoParameters parameters, ICardInfoResultListener listener);
        void StartBalanceInquiry(BalanceInquiryParameters parameters, IBalanceInquiryResultListener listener);
    }

    public class TerminalInformation
    {
        public string SerialNumber { get; internal set; }
        public string Model { get; internal set; }

        public override string ToString() => Model + " serienummer " + SerialNumber;
    }

    public static class VimFactory
    {
        public static IVim CreateVim(VimConfig config) => new StandInVim(config);
    }

    public static class VimInfo
    {
        public static string VimVersion => typeof(VimInfo).Assembly.GetName().Version + " (stand-in)";
    }
}

namespace Verifone.Vim.Api.Configuration
{
    public enum VimLogLevel { DEBUG }

    public class VimConfig
    {
        public string LogLocation { get; private set; }
        public VimLogLevel LogLevel { get; private set; }
        public CurrencyType DefaultCurrency { get; private set; }

        public class Builder
        {
            private readonly VimConfig _config = new VimConfig { LogLocation = Directory.GetCurrentDirectory() };

            public Builder LogLocation(string folder) { _config.LogLocation = folder; return this; }
            public Builder LogLevel(VimLogLevel level) { _config.LogLevel = level; return this; }
            public Builder DefaultCurrency(CurrencyType currency) { _config.DefaultCurrency = currency; return this; }
            public VimConfig Build() => _config;
        }
    }
}
