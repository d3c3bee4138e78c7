// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the request parameters and their builders.
using System.Collections.Generic;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Token;

namespace Verifone.Vim.Api.Parameters
{
    public abstract class RequestParameters
    {
        public string EcrId { get; internal set; }

        public override string ToString() => GetType().Name + " ECR " + EcrId;
    }

    /// <summary>The common fluent part of every builder: the ECR id and Build.</summary>
    public abstract class RequestBuilder<TBuilder, TParameters>
        where TBuilder : RequestBuilder<TBuilder, TParameters>
        where TParameters : RequestParameters, new()
    {
        protected readonly TParameters Parameters = new TParameters();

        public TBuilder EcrId(string ecrId)
        {
            Parameters.EcrId = ecrId;
            return (TBuilder)this;
        }

        public TParameters Build() => Parameters;
    }

    public class TransactionParameters : RequestParameters
    {
        public TransactionType TransactionType { get; private set; }
        public TransactionId EcrTransactionId { get; private set; }
        public decimal Amount { get; private set; }
        public CurrencyType Currency { get; private set; }
        public List<TokenRequest> TokenRequests { get; } = new List<TokenRequest>();
        public bool ForceOffline { get; private set; }
        public string TerminalId { get; private set; }
        public TransactionId TerminalTransactionId { get; private set; }

        public override string ToString() => TransactionType + " " + Amount + " " + Currency + " ECR " + EcrId + " id " + EcrTransactionId?.Id
            + (ForceOffline ? " offline" : "") + (TerminalTransactionId != null ? " of " + TerminalTransactionId.Id : "");

        public abstract class AmountBuilder<TBuilder> : RequestBuilder<TBuilder, TransactionParameters> where TBuilder : AmountBuilder<TBuilder>
        {
            protected AmountBuilder(TransactionType type)
            {
                Parameters.TransactionType = type;
            }

            public TBuilder Amount(decimal amount)
            {
                Parameters.Amount = amount;
                return (TBuilder)this;
            }

            public TBuilder EcrTransactionId(TransactionId id)
            {
                Parameters.EcrTransactionId = id;
                return (TBuilder)this;
            }

            public TBuilder Currency(CurrencyType currency)
            {
                Parameters.Currency = currency;
                return (TBuilder)this;
            }

            public TBuilder AddTokenRequest(TokenRequest request)
            {
                Parameters.TokenRequests.Add(request);
                return (TBuilder)this;
            }
        }

        public class PurchaseBuilder : AmountBuilder<PurchaseBuilder>
        {
            public PurchaseBuilder() : base(TransactionType.Payment) { }

            public PurchaseBuilder ForceOffline(bool forceOffline)
            {
                Parameters.ForceOffline = forceOffline;
                return this;
            }
        }

        public class RefundBuilder : AmountBuilder<RefundBuilder>
        {
            public RefundBuilder() : base(TransactionType.Refund) { }
        }

        public class ReversalBuilder : AmountBuilder<ReversalBuilder>
        {
            public ReversalBuilder() : base(TransactionType.Reversal) { }

            public ReversalBuilder TerminalId(string terminalId)
            {
                Parameters.TerminalId = terminalId;
                return this;
            }

            public ReversalBuilder TerminalTransactionId(TransactionId id)
            {
                Parameters.TerminalTransactionId = id;
                return this;
            }
        }
    }

    public class AbortParameters : RequestParameters
    {
        public class Builder : RequestBuilder<Builder, AbortParameters> { }
    }

    public class ResetContextParameters : RequestParameters
    {
        public class Builder : RequestBuilder<Builder, ResetContextParameters> { }
    }

    public class LogoutParameters : RequestParameters
    {
        public class Builder : RequestBuilder<Builder, LogoutParameters> { }
    }

    public class BalanceInquiryParameters : RequestParameters
    {
        public class Builder : RequestBuilder<Builder, BalanceInquiryParameters> { }
    }

    public class LoginParameters : RequestParameters
    {
        public string SoftwareManufacturer { get; private set; }
        public string SoftwareName { get; private set; }
        public string SoftwareVersion { get; private set; }
        public string EcrSerial { get; private set; }
        public List<EcrCapabilitiesType> EcrCapabilities { get; } = new List<EcrCapabilitiesType>();
        public LanguageType EcrLanguage { get; private set; }

        public class Builder : RequestBuilder<Builder, LoginParameters>
        {
            public Builder SoftwareManufacturer(string text) { Parameters.SoftwareManufacturer = text; return this; }
            public Builder SoftwareName(string text) { Parameters.SoftwareName = text; return this; }
            public Builder SoftwareVersion(string text) { Parameters.SoftwareVersion = text; return this; }
            public Builder EcrSerial(string text) { Parameters.EcrSerial = text; return this; }
            public Builder AddEcrCapability(EcrCapabilitiesType capability) { Parameters.EcrCapabilities.Add(capability); return this; }
            public Builder EcrLanguage(LanguageType language) { Parameters.EcrLanguage = language; return this; }
        }
    }

    public class AdminParameters : RequestParameters
    {
        public ServiceIdentificationType ServiceIdentification { get; private set; }

        public override string ToString() => "Admin " + ServiceIdentification + " ECR " + EcrId;

        public class Builder : RequestBuilder<Builder, AdminParameters>
        {
            public Builder ServiceIdentification(ServiceIdentificationType type) { Parameters.ServiceIdentification = type; return this; }
        }
    }

    public class ReconciliationParameters : RequestParameters
    {
        public ReconciliationType ReconciliationType { get; private set; }

        public class Builder : RequestBuilder<Builder, ReconciliationParameters>
        {
            public Builder ReconciliationType(ReconciliationType type) { Parameters.ReconciliationType = type; return this; }
        }
    }

    public class CardInfoParameters : RequestParameters
    {
        public TransactionId EcrTransactionId { get; private set; }
        public LoyaltyHandlingType LoyaltyHandling { get; private set; }

        public class Builder : RequestBuilder<Builder, CardInfoParameters>
        {
            public Builder EcrTransactionId(TransactionId id) { Parameters.EcrTransactionId = id; return this; }
            public Builder LoyaltyHandling(LoyaltyHandlingType type) { Parameters.LoyaltyHandling = type; return this; }
        }
    }

    public class TransactionStatusParameters : RequestParameters
    {
        public string ReferenceServiceId { get; private set; }
        public TransactionStatusType TransactionStatusType { get; private set; }

        public override string ToString() => "TransactionStatus of service " + ReferenceServiceId + " ECR " + EcrId;

        public class Builder : RequestBuilder<Builder, TransactionStatusParameters>
        {
            public Builder ReferenceServiceId(string id) { Parameters.ReferenceServiceId = id; return this; }
            public Builder TransactionStatusType(TransactionStatusType type) { Parameters.TransactionStatusType = type; return this; }
        }
    }
}
