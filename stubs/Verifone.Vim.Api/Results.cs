// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the answers that the terminal gives to each request.
using System;
using System.Collections.Generic;
using System.Linq;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.BalanceInquiry;
using Verifone.Vim.Api.Common.Loyalty;
using Verifone.Vim.Api.Common.Receipt;
using Verifone.Vim.Api.Common.Token;
using Verifone.Vim.Api.Common.TransactionTotals;
using PaymentInstrument = Verifone.Vim.Api.Common.PaymentInstrumentData.PaymentInstrumentData;

namespace Verifone.Vim.Api.Results
{
    public abstract class ResultBase
    {
        public string EcrId { get; internal set; }
        public string TerminalId { get; internal set; }
        public string ServiceId { get; internal set; }

        public override string ToString() => GetType().Name + " service " + ServiceId + " ECR " + EcrId + " terminal " + TerminalId;
    }

    public abstract class FailureResultBase : ResultBase
    {
        public FailureErrorType Error { get; internal set; }
        public string AdditionalReason { get; internal set; }

        public override string ToString() => base.ToString() + ": " + Error + " - " + AdditionalReason;
    }

    public class TransactionResult : ResultBase
    {
        public TransactionType TransactionType { get; internal set; }
        public decimal AuthorizedAmount { get; internal set; }
        public decimal CashbackAmount { get; internal set; }
        public decimal TipAmount { get; internal set; }
        public CurrencyType Currency { get; internal set; }
        public TransactionId EcrTransactionId { get; internal set; }
        public TransactionId TerminalTransactionId { get; internal set; }
        public string ApprovalCode { get; internal set; }
        public PaymentInstrument PaymentInstrumentData { get; internal set; }
        public List<Receipt> Receipts { get; } = new List<Receipt>();
        public List<Token> Tokens { get; } = new List<Token>();
        public List<TokenResponse> TokenResponses { get; } = new List<TokenResponse>();

        public override string ToString() => base.ToString() + "\n" + TransactionType + " " + AuthorizedAmount + " " + Currency
            + "\nECR transaktion " + EcrTransactionId + "\nTerminal transaktion " + TerminalTransactionId
            + "\nGodkendelse " + ApprovalCode + "\nKort " + PaymentInstrumentData;
    }

    public class TransactionFailureResult : FailureResultBase
    {
        public TransactionType TransactionType { get; internal set; }
        public TransactionId EcrTransactionId { get; internal set; }
        public TransactionId TerminalTransactionId { get; internal set; }
        public List<Receipt> Receipts { get; } = new List<Receipt>();
        public List<Token> Tokens { get; } = new List<Token>();
        public List<TokenResponse> TokenResponses { get; } = new List<TokenResponse>();

        public override string ToString() => base.ToString() + "\n" + TransactionType + " ECR transaktion " + EcrTransactionId;
    }

    public class LoginResult : ResultBase
    {
        public string TerminalSoftwareManufacturer { get; internal set; }
        public string TerminalSoftwareName { get; internal set; }
        public string TerminalSoftwareVersion { get; internal set; }
        public string TerminalSerialNumber { get; internal set; }
        public List<EcrCapabilitiesType> TerminalCapabilities { get; } = new List<EcrCapabilitiesType>();
        public string TerminalGlobalStatus { get; internal set; }
    }

    public class LoginFailureResult : FailureResultBase { }

    public class LogoutResult : ResultBase { }

    public class LogoutFailureResult : FailureResultBase { }

    public class ResetContextResult : ResultBase { }

    public class ResetContextFailureResult : FailureResultBase { }

    public class TransactionStatusResult : ResultBase
    {
        public bool IsTransactionSuccess => TransactionResult != null;
        public TransactionResult TransactionResult { get; internal set; }
        public TransactionFailureResult TransactionFailureResult { get; internal set; }
    }

    public class TransactionStatusFailureResult : FailureResultBase { }

    public class AdminResult : ResultBase
    {
        public ServiceIdentificationType ServiceIdentification { get; internal set; }
    }

    public class AdminFailureResult : FailureResultBase { }

    public class ReconciliationResult : ResultBase
    {
        public ReconciliationType ReconciliationType { get; internal set; }
        public List<TransactionTotal> TransactionTotals { get; } = new List<TransactionTotal>();

        public override string ToString() => base.ToString() + "\n" + string.Join("\n", TransactionTotals.Select(t =>
            t.CardBrand + " " + t.PaymentCurrency + ": " + string.Join(", ", t.PaymentTotals.Select(p => p.TransactionTotalType + " " + p.TransactionCount + " / " + p.TransactionAmount))));
    }

    public class ReconciliationFailureResult : FailureResultBase { }

    public class CardInfoResult : ResultBase
    {
        public TransactionId EcrTransactionId { get; internal set; }
        public TransactionId TerminalTransactionId { get; internal set; }
        public PaymentInstrument PaymentInstrumentData { get; internal set; }
        public List<LoyaltyAccount> LoyaltyAccounts { get; } = new List<LoyaltyAccount>();
        public List<Token> Tokens { get; } = new List<Token>();
        public List<TokenResponse> TokenResponses { get; } = new List<TokenResponse>();
    }

    public class CardInfoFailureResult : FailureResultBase
    {
        public TransactionId EcrTransactionId { get; internal set; }
        public TransactionId TerminalTransactionId { get; internal set; }
    }

    public class BalanceInquiryResult : ResultBase
    {
        public PaymentAccountStatus PaymentAccountStatus { get; internal set; }
    }

    public class BalanceInquiryFailureResult : FailureResultBase { }
}
