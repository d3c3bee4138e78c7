// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the shared value types and enums that parameters, results and requests carry.
using System;
using System.Collections.Generic;

namespace Verifone.Vim.Api.Common
{
    public enum CurrencyType { DKK }
    public enum FailureErrorType { Cancelled, DeviceBusy, DeviceNotFound, Declined, NotAllowed }
    public enum TimeoutReason { ResponseTimeout }
    public enum ConfirmType { Confirm, Cancel }
    public enum EcrCapabilitiesType { CARD_ENTRY_FEATURE, EMV_DATA, SIGNATURE, DCC, SURCHARGE_DISCLOSURE, CARD_VERIFICATION, SAF }
    public enum LanguageType { DA }
    public enum TransactionStatusType { ONLY_ONE_TRANSACTION }
    public enum ServiceIdentificationType { REPRINT, RECONCILIATION, Z_REPORT, X_REPORT, UPLOAD_STORED_TRANSACTIONS, GATEWAY_CONNECTION_TEST }
    public enum ReconciliationType { BATCH }
    public enum LoyaltyHandlingType { NONE }
    public enum TransactionType { Payment, Refund, Reversal }
    public enum DocumentType { CustomerReceipt, MerchantReceipt, Report }
    public enum DeviceType { CashierDisplay, CustomerDisplay, Printer }
    public enum EntryModeType { Chip }

    public class TransactionId
    {
        public TransactionId(string id, DateTime timestamp)
        {
            Id = id;
            Timestamp = timestamp;
        }

        public string Id { get; }
        public DateTime Timestamp { get; }

        public override string ToString() => Id + " (" + Timestamp.ToString("yyyy-MM-dd HH:mm:ss") + ")";
    }
}

namespace Verifone.Vim.Api.Common.PaymentInstrumentData
{
    public enum PaymentInstrumentType { Card, CARD = Card, Alternative }

    public class PaymentInstrumentData
    {
        public PaymentInstrumentType PaymentInstrumentType { get; set; }
        public CardData CardData { get; set; }
        public AlternativePaymentData AlternativePaymentData { get; set; }

        public override string ToString() => PaymentInstrumentType + " " + CardData;
    }

    public class CardData
    {
        public EntryModeType EntryMode { get; set; }
        public string PaymentBrand { get; set; }
        public string MaskedPan { get; set; }
        public string CardCountryCode { get; set; }
        public SensitiveCardData SensitiveCardData { get; set; }

        public override string ToString() => PaymentBrand + " " + MaskedPan + " (" + CardCountryCode + ", " + EntryMode + ")";
    }

    public class SensitiveCardData
    {
        public string Pan { get; set; }
        public string TrackData { get; set; }
    }

    public class AlternativePaymentData
    {
        public string AlternativePaymentBrand { get; set; }
        public EntryModeType EntryMode { get; set; }
        public string ProviderTransactionId { get; set; }
    }
}

namespace Verifone.Vim.Api.Common.Receipt
{
    public enum ReceiptFormatType { Text }

    public class TextContent
    {
        public string PlainText { get; set; }
    }

    public class ReceiptContent
    {
        public ReceiptFormatType Format { get; set; }
        public TextContent Text { get; set; }
    }

    public class Receipt
    {
        public DocumentType DocumentType { get; set; }
        public bool SignatureRequired { get; set; }
        public ReceiptContent Content { get; set; }
    }
}

namespace Verifone.Vim.Api.Common.Token
{
    public enum TokenType { Debit }
    public enum TokenResultType { Success, ACCEPTED = Success, Failure }

    public class TokenRequest
    {
        public TokenType Type { get; private set; }
        public string SchemeId { get; private set; }

        public class Builder
        {
            private readonly TokenRequest _request = new TokenRequest();

            public Builder Type(TokenType type)
            {
                _request.Type = type;
                return this;
            }

            public TokenRequest Build() => _request;
        }
    }

    public class Token
    {
        public TokenType Type { get; set; }
        public string Value { get; set; }
        public string Expiry { get; set; }
        public string SchemeId { get; set; }
        public string EnrolmentStatus { get; set; }
    }

    public class TokenResponse
    {
        public TokenRequest TokenRequest { get; set; }
        public TokenResultType Result { get; set; }
        public Token Token { get; set; }
        public string Error { get; set; }
        public string AdditionalReason { get; set; }
    }
}

namespace Verifone.Vim.Api.Common.Loyalty
{
    public class LoyaltyAccountId
    {
        public string LoyaltyId { get; set; }
        public EntryModeType EntryModeType { get; set; }
        public string IdentificationType { get; set; }
        public string IdentificationSupportType { get; set; }
    }

    public class LoyaltyAccount
    {
        public string LoyaltyBrand { get; set; }
        public LoyaltyAccountId LoyaltyAccountId { get; set; }
    }
}

namespace Verifone.Vim.Api.Common.TransactionTotals
{
    using Verifone.Vim.Api.Common.PaymentInstrumentData;

    public enum TransactionTotalType { Payment, Refund, Reversal }

    public class PaymentTotal
    {
        public TransactionTotalType TransactionTotalType { get; set; }
        public int TransactionCount { get; set; }
        public decimal TransactionAmount { get; set; }
    }

    public class TransactionTotal
    {
        public PaymentInstrumentType PaymentInstrumentType { get; set; }
        public string HostReconciliationId { get; set; }
        public string CardBrand { get; set; }
        public CurrencyType PaymentCurrency { get; set; }
        public List<PaymentTotal> PaymentTotals { get; set; } = new List<PaymentTotal>();
    }
}

namespace Verifone.Vim.Api.Common.BalanceInquiry
{
    public class PaymentAccountStatus
    {
        public PaymentInstrumentData.PaymentInstrumentData PaymentInstrumentData { get; set; }
        public decimal CurrentBalance { get; set; }
        public CurrencyType CurrencyType { get; set; }
    }
}
