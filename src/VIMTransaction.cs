/*
 * Runs payment, refund and reversal transactions against a connected payment terminal and turns
 * their outcomes into key/value output for the caller. The Start methods check the amount, store
 * it in øre in GlobalVariable.Belob2Terminal, begin an operation on the manager and pass request
 * parameters to the terminal API, with this object as the listener. The API then calls back here:
 * OnSuccess and OnFailure parse the text receipts, build output with a generator and close the
 * operation through FinishOperation or FailOperation. OnInputRequest either answers a password
 * prompt from a password stored earlier, or keeps the receiver and closes the operation so the UI
 * can reply later through the Send*Input methods. _inputReceiver, _refundPassword and
 * _lastSuccessfulResult carry state between calls, and a reversal only works after an earlier
 * OnSuccess.
 */
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.PaymentInstrumentData;
using Verifone.Vim.Api.Common.Receipt;
using Verifone.Vim.Api.Common.Token;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using VimNetWork.Output;

namespace VimNetWork
{
    /// <summary>
    /// Contains the functionality responsible for interacting with VIM CoTi PAY API. This includes:
    /// <list type="bullet">
    /// <item><description>
    /// Initiating transactions (i.e. send a transaction request to the connected VIM CoTi PAY device)
    /// </description></item>
    /// <item><description>
    /// Providing input for transactions through the implemented listener interfaces
    /// </description></item>
    /// </list>
    /// </summary>
    /// <seealso cref="ITransactionResultListener"/>
    /// <seealso cref="IInputRequestListener"/>
    /// <seealso cref="IDisplayRequestListener"/>
    /// <seealso cref="IPrintRequestListener"/>
    /// <seealso cref="ITimeoutListener"/>
    public class VIMTransaction  : 
        ITransactionResultListener,
        IInputRequestListener,
        IDisplayRequestListener,
        IPrintRequestListener,
        ITimeoutListener,
        IResultListener,
        IResetContextResultListener

        {
        #region Private fields
        /// <summary>
        /// The main form of the application.
        /// </summary>

        private readonly IMainForm _parent;

        /// <summary>
        /// The instance of VIM API that is returned once the device connection has been established.
        /// </summary>

        private readonly IVimApi _terminalApi;

        /// <summary>
        /// Every Start and Send*Input call begins an operation on the manager. Callbacks end it
        /// with FinishOperation or FailOperation and write receipt text through CurrentOperation,
        /// which may be null at that point.
        /// </summary>
        private readonly VIMManager _manager;

        /// <summary>
        /// The InputReceiver which was given with OnInputRequest to receive any user input. Used when the terminal requests user input.
        /// </summary>
        private IInputReceiver _inputReceiver;

        /// <summary>
        /// Set by StartRefund and StartReversal and used up by the first Password input request.
        /// OnInputRequest clears it after answering, so a later password prompt gets an empty
        /// string.
        /// </summary>
        private string _refundPassword;

        /// <summary>
        /// Replaced on every successful transaction. StartReversal uses it to check the amount,
        /// CreateReversalParameters takes the terminal ids from it, and OnSuccess reads payment
        /// fields from it after assigning it.
        /// </summary>
        private TransactionResult _lastSuccessfulResult;
        #endregion
        #region Public methods - Constructor
        /// <summary>
        /// Constructor for VIMTransaction.
        /// </summary>
        /// <param name="manager">Manager holding the VIM instance that is currently connected to the device.</param>
        /// <param name="parent">Reference to the main form.</param>
        public VIMTransaction(VIMManager manager, IMainForm parent)
        {
            // The API is read from the manager once, here, so this instance keeps calling the API
            // object the manager held at construction time.
            _manager = manager;
            _terminalApi = manager.TerminalApi;
            _parent = parent;
        }

        #endregion

        #region Private methods - Request generation
        /// <summary>
        /// Create the parameters for payment request
        /// </summary>
        /// <param name="amount">The amount requested.</param>
        /// <param name="forceOffline">Whether the payment is forced offline.</param>
        /// <returns><see cref="TransactionParameters"/> object with information about the transaction.</returns>
        private TransactionParameters CreatePaymentParameters(decimal amount, bool forceOffline = false)
        {
            // The ECR transaction id combines GlobalVariable.ECRTransID with the current local
            // time. The currency is always DKK, and a debit token is requested with each purchase.
            return new TransactionParameters.PurchaseBuilder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .EcrTransactionId(new TransactionId(GlobalVariable.ECRTransID.ToString(), DateTime.Now))
                .Amount(amount)
                .Currency(CurrencyType.DKK)
                .AddTokenRequest(new TokenRequest.Builder()
                    .Type(TokenType.Debit)
                    .Build())
                .ForceOffline(forceOffline)
                .Build();
        }

        /// <summary>
        /// Built the same way as a purchase, except that it uses the refund builder and has no
        /// force-offline flag.
        /// </summary>
        private TransactionParameters CreateRefundParameters(decimal amount)
        {
            return new TransactionParameters.RefundBuilder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .EcrTransactionId(new TransactionId(GlobalVariable.ECRTransID.ToString(), DateTime.Now))
                .Amount(amount)
                .Currency(CurrencyType.DKK)
                .AddTokenRequest(new TokenRequest.Builder()
                    .Type(TokenType.Debit)
                    .Build())
                .Build();
        }

        /// <summary>
        /// Create the parameters for reversal request
        /// </summary>
        /// <returns><see cref="TransactionParameters"/> object with information about the reversal.</returns>
        public TransactionParameters CreateReversalParameters()
        {
            // The reversal refers to the previous success by terminal id and terminal transaction
            // id and reverses its full authorized amount. _lastSuccessfulResult must be non-null
            // here; StartReversal checks this before calling.
            return new TransactionParameters.ReversalBuilder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .TerminalId(_lastSuccessfulResult.TerminalId)
                .TerminalTransactionId(_lastSuccessfulResult.TerminalTransactionId)
                .Amount(_lastSuccessfulResult.AuthorizedAmount)
                .Build();
        }


        /// <summary>
        /// Create the parameters for an abort request
        /// </summary>
        /// <returns><see cref="TransactionParameters"/> object.</returns>
        private AbortParameters CreateAbortParameters()
        {
            // An abort carries only the ECR id and identifies no particular transaction.
            return new AbortParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .Build();
        }
        /// <summary>
        /// Like the abort parameters, a context reset carries only the ECR id.
        /// </summary>
        public ResetContextParameters CreateResetContextParameters()
        {
            return new ResetContextParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .Build();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// True from the moment OnInputRequest stores a receiver for a ContinueCancel or
        /// ApprovalAccepted prompt until a Send*Input call or OnInputRequestAborted clears it.
        /// </summary>
        public bool IsWaitingForInput => _inputReceiver != null;
        #endregion

        #region Public methods - Methods related to starting of transactions and aborting them
        /// <summary>
        /// Start payment transaction with given amount and currency
        /// </summary>
        public void StartPayment(decimal amount, bool forceOffline = false)
        {
            // Zero and negative amounts are both rejected before any terminal or global state is
            // touched.
            if(amount <= decimal.Zero)
            {
                _parent.SetStatus("Beløbet skal være positivt.");
                _parent.MinimizeIfNeeded();
                return;
            }
            // Converts kroner to øre for the output fields. The cast truncates: 12.50 gives 1250,
            // and 12.345 gives 1234.
            GlobalVariable.Belob2Terminal = (int)(amount * 100);
            _parent.ClearOutput();
            _parent.SetStatus("Starter betaling...");
            // A purchase passes false for dontCancelOnTimeout, while refunds, reversals and input
            // replies pass true.
            _manager.BeginOperation(false);
            // Passing this registers the class as the listener, so results and prompts for this
            // transaction arrive through the callback methods below.
            _terminalApi.StartTransaction(CreatePaymentParameters(amount, forceOffline), this);
        }

        /// <summary>
        /// Uses the same amount validation and øre conversion as StartPayment, and additionally
        /// keeps the password for the terminal's later password prompt.
        /// </summary>
        public void StartRefund(decimal amount, string password)
        {
            if (amount <= decimal.Zero)
            {
                _parent.SetStatus("Beløbet skal være positivt.");
                _parent.MinimizeIfNeeded();
                return;
            }
            GlobalVariable.Belob2Terminal = (int)(amount * 100);
            _parent.ClearOutput();
            _parent.SetStatus("Starter udbetaling...");
            _manager.BeginOperation(dontCancelOnTimeout: true);

            // Stored rather than sent now, because the terminal asks for it through OnInputRequest
            // with InputType Password during the refund.
            _refundPassword = password;

            _terminalApi.StartTransaction(CreateRefundParameters(amount), this);
        }

        /// <summary>
        /// The amount the caller passes is used only to compare against the last successful result
        /// and to fill Belob2Terminal. The reversal request itself takes its amount from that
        /// result.
        /// </summary>
        public void StartReversal(decimal amount, string password)
        {
            if (amount <= decimal.Zero)
            {
                _parent.SetStatus("Beløbet skal være positivt.");
                _parent.MinimizeIfNeeded();
                return;
            }
            // Without an earlier success there is nothing to reference, and
            // CreateReversalParameters would have no terminal ids to use.
            if (_lastSuccessfulResult == null)
            {
                _parent.SetStatus("Ingen transaktion til at annullere.");
                _parent.MinimizeIfNeeded();
                return;
            }
            else if (amount != _lastSuccessfulResult.AuthorizedAmount)
            {
                // An exact decimal match is required. With a last authorized amount of 100.00, a
                // request for 99.99 or 100.01 stops here.
                _parent.SetStatus("Beløb matcher ikke seneste transaktion.");
                _parent.MinimizeIfNeeded();
                return;
            }
            else
            {
                // OnSuccess checks this marker to write the reversal form of the type and card
                // fields instead of reading card data.
                GlobalVariable.ParmTransTemp = "CMD_ANNULLER";
                _parent.ClearOutput();
                _parent.SetStatus("Starter annullering..");

                // In øre, as in StartPayment.
                GlobalVariable.Belob2Terminal = (int)(amount * 100);
                _manager.BeginOperation(dontCancelOnTimeout: true);

                // Answered automatically in OnInputRequest when the terminal prompts for a
                // password.
                _refundPassword = password;  // cashier password

                // The reversal is sent through StartTransaction, so its outcome arrives through
                // the same OnSuccess and OnFailure callbacks as a purchase.
                _terminalApi.StartTransaction(CreateReversalParameters(), this);
            }
        }
        /// <summary>
        /// Abort transaction.
        /// </summary>
        public void AbortTransaction()
        {
            
            // The current operation is failed only when it allows cancelling. Otherwise it stays
            // open until a callback ends it.
            if (_manager.CurrentOperation != null && _manager.CurrentOperation.Cancelable)
            {
                _manager.FailOperation("TRANSAKTION_AFVIST", "");
            }

            // When a prompt is pending, the cancel goes back through its receiver instead of an
            // API abort, and SendCancelInput begins a new operation for the terminal's reply.
            if (IsWaitingForInput)  // TERMINAL REQUESTED INPUT
            {
                SendCancelInput();
            }
            else
            {
                var abortParameters = CreateAbortParameters();
                
                // The abort result is not tied to this class through a listener argument; any
                // outcome of the aborted transaction reaches OnFailure or OnSuccess.
                _terminalApi.Abort(abortParameters);
            }
        }
        /// <summary>
        /// Unlike AbortTransaction, this fails the current operation whether or not it is
        /// cancelable, before asking the terminal to reset.
        /// </summary>
        public void ResetContext()
        {
            
            if (_manager.CurrentOperation != null)
            {
                _manager.FailOperation("TRANSAKTION_RESET", "");
            }

            
            var resetContextParameters = CreateResetContextParameters();
                // The reset result comes back to the empty ResetContextResult callbacks at the end
                // of the class.
                _terminalApi.ResetContext(resetContextParameters, this);

        }
        #endregion

        #region Public methods - Methods related to sending input to the API while the transaction is in progress
        /// <summary>
        /// Returns textual input to the callback of input request.
        /// </summary>
        public void SendTextInput(string text)
        {
            // With no pending prompt the call is silently ignored, and no operation is begun.
            if (_inputReceiver == null)  // check if TERMINAL requested input
            {
                // exit
                return;
            }
            // A new operation is begun because OnInputRequest finished the previous one when it
            // handed the prompt to the UI.
            _manager.BeginOperation(dontCancelOnTimeout: true);

            _inputReceiver.InputText(text);
            // The receiver is cleared after one use, so a repeated call does nothing and
            // IsWaitingForInput turns false.
            _inputReceiver = null;
        }

        /// <summary>
        /// Returns confirmation input to the callback of input request.
        /// </summary>
        public void SendConfirmationInput(bool confirm)
        {
            if (_inputReceiver == null)  // check if TERMINAL requested input
            {
                // exit
                return;
            }
            _manager.BeginOperation(dontCancelOnTimeout: true);
            // true maps to Confirm and false to Cancel; the receiver is then dropped, as in
            // SendTextInput.
            _inputReceiver.InputConfirmation(confirm ? ConfirmType.Confirm : ConfirmType.Cancel);
            _inputReceiver = null;
        }

        /// <summary>
        /// Returns a cancellation to the callback of input request.
        /// </summary>
        public void SendCancelInput()
        {
            if (_inputReceiver == null)  // check if TERMINAL requested input
            {
                // exit
                return;
            }
            // Begins an operation and answers the prompt with a cancel; AbortTransaction reaches
            // this when a prompt is pending.
            _manager.BeginOperation(dontCancelOnTimeout: true);

            _inputReceiver.InputCancel();
            _inputReceiver = null;
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Handle the successful result of a transaction.
        /// </summary>
        /// <param name="result"> <see cref="TransactionResult"/></param>
        /// <remarks>https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/transaction-api#transactionresult </remarks>
        public void OnSuccess(TransactionResult result)
        {
            // The status is shown before the output is built, so the UI shows success even if
            // building the output fails.
            _parent.SetStatus("Transaktion er Gennemført");

            var transactionType = result.TransactionType;
            var authorizedAmount = result.AuthorizedAmount;

            // Truncated to whole øre like Belob2Terminal, so the TOTAL/BELOB_MODTAGET and *_SENDT
            // fields can be compared directly.
            var authorizedAmountInOre = (int)(authorizedAmount * 100);
            var cashbackAmount = result.CashbackAmount;
            var tipAmount = result.TipAmount;
            TransactionId ecrTransactionId = result.EcrTransactionId;
            var terminalTransactionId = result.TerminalTransactionId;
            var autCode = result.ApprovalCode;

            // Stored first, so the _lastSuccessfulResult reads further down refer to this same
            // result, and it becomes the target of any later StartReversal.
            _lastSuccessfulResult = result;

            var receiptFromVIM = "";

            var paymentInstrumentData = result.PaymentInstrumentData;
            // The null-conditional access means that missing PaymentInstrumentData matches neither
            // branch.
            if (paymentInstrumentData?.PaymentInstrumentType == PaymentInstrumentType.Card)
            {
                var cardData = paymentInstrumentData.CardData;
                var entryMode = cardData.EntryMode;
                var paymentBrand = cardData.PaymentBrand;
                var maskedPan = cardData.MaskedPan;
            }
            else if (paymentInstrumentData?.PaymentInstrumentType == PaymentInstrumentType.Alternative)
            {
                var alternativePaymentData = paymentInstrumentData.AlternativePaymentData;
                var alternativePaymentType = alternativePaymentData.AlternativePaymentBrand;
                var entryMode = alternativePaymentData.EntryMode;
                var providerTransactionId = alternativePaymentData.ProviderTransactionId;
            }

            //https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/receiptapi
            var receipts = result.Receipts;
            var statusCode = "---";
            // Every text receipt is written to the operation output, but receiptFromVIM and
            // statusCode keep only the last one. With no text receipt the status stays "---".
            foreach (var receipt in receipts)
            {
                var documentType = receipt.DocumentType;
                var signatureRequired = receipt.SignatureRequired;
                var content = receipt.Content;
                var format = content.Format;
                if (format == ReceiptFormatType.Text)
                {
                    var text = content.Text;
                    receiptFromVIM = text.PlainText;
                    statusCode = ParseStatusCode(receiptFromVIM);

                    _manager.CurrentOperation?.WriteOutput(text.PlainText);
                    // The transaction type is compared by its enum name, and "==CUT==\n" follows
                    // each written refund receipt.
                    if (transactionType.ToString() == "Refund")
                    {
                        _manager.CurrentOperation?.WriteOutput("==CUT==\n");
                    }
                }
            }

            //https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/tokenizationapi
            var tokens = result.Tokens;
            foreach (var token in tokens)
            {
                var tokenType = token.Type;
                var value = token.Value;
                var expiry = token.Expiry;
                var schemeId = token.SchemeId;
                var enrolmentStatus = token.EnrolmentStatus;
            }

            var tokenResponses = result.TokenResponses;
            foreach (var tokenResponse in tokenResponses)
            {
                var tokenSchemeId = tokenResponse.TokenRequest.SchemeId;
                if (tokenResponse.Result == TokenResultType.Success)
                {
                    var token = tokenResponse.Token;
                }
                else
                {
                    var error = tokenResponse.Error;
                    var additionalReason = tokenResponse.AdditionalReason;
                }
            }

            //https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/error-codes#payment-status-code-field-41

            var errorText = GlobalVariable.GetErrorText(statusCode);

            // "ELMENIA" selects the first key layout. Any other value selects the second. The two use
            // different key names, for example TOTAL versus BELOB_MODTAGET.
            if (GlobalVariable.Configuration.kvitteringFormat == "ELMENIA")
            {
                // The two layouts share the status, card and receipt keys but differ in the amount
                // and id key names, and in STATUS being "0000" here against "000" in the other
                // layout.
                var generator = GlobalVariable.CreateGenerator();
                // The "-" key carries a fixed header value that marks a successful result;
                // OnFailure writes a different header under the same key.
                generator.AddPair("-", "0;0;0;0\r\n");
                generator.AddPair("TOTAL", authorizedAmountInOre);
                generator.AddPair("TOTAL_SENDT", GlobalVariable.Belob2Terminal);
                generator.AddPair("STATUS", "0000");
                generator.AddPair("STATUSKODE", statusCode);
                generator.AddPair("STATUSTXTDK", errorText.TextDanish);
                generator.AddPair("STATUSTXTEN", errorText.TextEnglish);

                // Set by StartReversal. A reversal therefore gets "???" as currency code and
                // "Cancel" as type, with empty card fields, whatever instrument the result
                // reports.
                if (GlobalVariable.ParmTransTemp == "CMD_ANNULLER")
                {
                    generator.AddPair("VALUTAKODE", "???");
                    generator.AddPair("TYPE","Cancel");
                    generator.AddPair("KORTNAVN", "");
                    generator.AddPair("KORTNUMMER", "");
                }
                else if (paymentInstrumentData?.PaymentInstrumentType == PaymentInstrumentType.Card)
                {
                    // When the instrument is a card, the country code from the card data is used
                    // as VALUTAKODE; the non-card branch below writes a fixed "208".
                    generator.AddPair("VALUTAKODE", _lastSuccessfulResult.PaymentInstrumentData.CardData.CardCountryCode.ToString());
                    generator.AddPair("TYPE", paymentInstrumentData.PaymentInstrumentType.ToString());
                    generator.AddPair("KORTNAVN", paymentInstrumentData.CardData.PaymentBrand.ToString());
                    generator.AddPair("KORTNUMMER", paymentInstrumentData.CardData.MaskedPan.ToString());
                }
                else
                {
                    // The non-card branch also runs when PaymentInstrumentData is null; its fields
                    // are then left blank.
                    generator.AddPair("VALUTAKODE", "208");
                    // Each null-conditional step turns a missing part into null, so for a result
                    // with no instrument data TYPE and KORTNAVN are null and KORTNUMMER is just
                    // "ID: ".
                    generator.AddPair("TYPE", _lastSuccessfulResult.PaymentInstrumentData?.AlternativePaymentData?.AlternativePaymentBrand.ToString());
                    generator.AddPair("KORTNAVN", _lastSuccessfulResult.PaymentInstrumentData?.PaymentInstrumentType.ToString());
                    generator.AddPair("KORTNUMMER", "ID: " + _lastSuccessfulResult.PaymentInstrumentData?.AlternativePaymentData?.ProviderTransactionId);
                }
                // The TERMINALID key is filled from the result's EcrId, and REFID and TID come
                // from the ECR transaction id built in the Create*Parameters methods.
                generator.AddPair("TERMINALID", result.EcrId.ToString());
                generator.AddPair("REFID", ecrTransactionId.Id.ToString());
                generator.AddPair("TID", ecrTransactionId.Timestamp.ToString());
                generator.AddPair("TRANSTYPE", transactionType.ToString());

                generator.AddPair("AUTCODE", autCode);
                generator.AddPair("CMD", _manager.MostRecentCommand);
                
                // ECRTRANSIDMEM is the id held in memory now, and ECRTRANSIDVIM is the id echoed
                // back in the result; the two differ if ECRTransID changed while the transaction
                // ran.
                generator.AddPair("ECRTRANSIDMEM", GlobalVariable.ECRTransID.ToString());
                generator.AddPair("ECRTRANSIDVIM", ecrTransactionId.Id.ToString());
                 

                // Only the exact value "J" selects CRLF around the receipt; any other value,
                // including null, selects bare line feeds.
                if (GlobalVariable.Configuration.Kvittering_CRLF == "J")
                {
                    generator.AddPair("KVITTERING", "\r\n" + receiptFromVIM + "\r\n");
                }
                else
                {
                    generator.AddPair("KVITTERING", "\n" + receiptFromVIM + "\n");
                }
                // Ends the operation as completed and hands it the whole generated string.
                _manager.FinishOperation("TRANSAKTION_GENNEMFØRT", generator.GetString());
            }
            else
            {
                // This layout starts with an explicit TRANSAKTION=OK pair instead of the "-"
                // header.
                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("TRANSAKTION", "OK");
                generator.AddPair("BELOB_MODTAGET", authorizedAmountInOre);
                generator.AddPair("BELOB_SENDT", GlobalVariable.Belob2Terminal);
                generator.AddPair("STATUS", "000");
                generator.AddPair("STATUSKODE", statusCode);
                generator.AddPair("STATUSTXTDK", errorText.TextDanish);
                generator.AddPair("STATUSTXTEN", errorText.TextEnglish);

                // Same reversal override as in the first layout, except that the type key is
                // BETTYPE and its value is "Reversal".
                if (GlobalVariable.ParmTransTemp == "CMD_ANNULLER")
                {
                    generator.AddPair("VALUTAKODE", "???");
                    generator.AddPair("BETTYPE", "Reversal");
                    generator.AddPair("KORTNAVN", "");
                    generator.AddPair("KORTNUMMER", "");
                }
                else if (paymentInstrumentData?.PaymentInstrumentType == PaymentInstrumentType.Card)
                {
                    generator.AddPair("VALUTAKODE", _lastSuccessfulResult.PaymentInstrumentData.CardData.CardCountryCode.ToString());
                    generator.AddPair("BETTYPE", paymentInstrumentData.PaymentInstrumentType.ToString());
                    generator.AddPair("KORTNAVN", paymentInstrumentData.CardData.PaymentBrand.ToString());
                    generator.AddPair("KORTNUMMER", paymentInstrumentData.CardData.MaskedPan.ToString());
                }
                else
                {
                    generator.AddPair("VALUTAKODE", "208");
                    generator.AddPair("BETTYPE", _lastSuccessfulResult.PaymentInstrumentData?.AlternativePaymentData?.AlternativePaymentBrand.ToString());
                    generator.AddPair("KORTNAVN", _lastSuccessfulResult.PaymentInstrumentData?.PaymentInstrumentType.ToString());
                    generator.AddPair("KORTNUMMER", "ID: " + _lastSuccessfulResult.PaymentInstrumentData?.AlternativePaymentData?.ProviderTransactionId);
                }
                // This layout names the ids ECRID and TRANSKLOKKEN, and the approval code key is
                // AUTKODE instead of AUTCODE.
                generator.AddPair("ECRID", result.EcrId.ToString());
                generator.AddPair("ECRTRANSIDMEM", GlobalVariable.ECRTransID.ToString());
                generator.AddPair("ECRTRANSIDVIM", ecrTransactionId.Id.ToString());
                generator.AddPair("TRANSKLOKKEN", ecrTransactionId.Timestamp.ToString());
                generator.AddPair("TRANSTYPE", transactionType.ToString());

                generator.AddPair("AUTKODE", autCode);
                generator.AddPair("CMD", _manager.MostRecentCommand);
                
                

                if (GlobalVariable.Configuration.Kvittering_CRLF == "J")
                {
                    generator.AddPair("KVITTERING", "\r\n" + receiptFromVIM + "\r\n");
                }
                else
                {
                    generator.AddPair("KVITTERING", "\n" + receiptFromVIM + "\n");
                   
                }
                // The same completion code is used for both layouts.
                _manager.FinishOperation("TRANSAKTION_GENNEMFØRT", generator.GetString());
            }         
        }

        /// <summary>
        /// Returns the three digits after the first "STATUS:" in the receipt, or "---" when there
        /// is none. For "...STATUS:051..." it returns "051"; "STATUS:51" does not match, because
        /// exactly three digits are required.
        /// </summary>
        private static string ParseStatusCode(string receipt)
        {
            // The pattern is unanchored, so the text may appear anywhere in the receipt, and the
            // match is case-sensitive.
            var regex = new Regex(@"STATUS:(\d\d\d)");
            var match = regex.Match(receipt);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            // The same "---" placeholder that OnSuccess and OnFailure start with, so GetErrorText
            // sees the same value whether the receipt was missing or had no status.
            return "---";
        }


        /// <summary>
        /// Handle the request results of a transaction.
        /// </summary>
        /// <param name="result"> <see cref="TransactionFailureResult"/></param>
        /// <remarks>https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/transaction-api#transactionfailureresult </remarks> 
        public void OnFailure(TransactionFailureResult result)
        {
            // Three failure kinds get their own status text; any other error shows its enum name
            // in the generic message.
            switch (result.Error)
            {
                case FailureErrorType.Cancelled:
                    _parent.SetStatus("Transaktion annulleret");
                    break;
                case FailureErrorType.DeviceBusy:
                    _parent.SetStatus("Terminal er optaget");
                    break;
                case FailureErrorType.DeviceNotFound:
                    _parent.SetStatus("Terminal er ikke fundet");
                    break;
                default:
                    _parent.SetStatus(string.Format("Transaktion mislykkedes ({0})", result.Error));
                    break;
            }

            var transactionType = result.TransactionType;
            var ecrTransactionId = result.EcrTransactionId;
            var terminalTransactionId = result.TerminalTransactionId;
            var errorType = result.Error;
            var additionalReason = result.AdditionalReason;

            

            //https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/receiptapi
            var receipts = result.Receipts;
            // The receipt handling matches OnSuccess: the last text receipt supplies the status
            // code and the KVITTERING text, and every text receipt is written out.
            var receiptFromVIM = "";
            var statusCode = "---";
            foreach (var receipt in receipts)
            {
                var documentType = receipt.DocumentType;
                var signatureRequired = receipt.SignatureRequired;
                var content = receipt.Content;
                var format = content.Format;
                if (format == ReceiptFormatType.Text)
                {
                    var text = content.Text;
                    receiptFromVIM = text.PlainText;
                    statusCode = ParseStatusCode(receiptFromVIM);

                    _manager.CurrentOperation?.WriteOutput(receiptFromVIM);
                    // Refund receipts are followed by the same cut marker as on success.
                    if (transactionType.ToString() == "Refund")
                    {
                        _manager.CurrentOperation?.WriteOutput("==CUT==\n");
                    }
                }
            }

            //https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/tokenizationapi
            var tokens = result.Tokens;
            foreach (var token in tokens)
            {
                var tokenType = token.Type;
                var value = token.Value;
                var expiry = token.Expiry;
                var schemeId = token.SchemeId;
                var enrolmentStatus = token.EnrolmentStatus;
            }

            var tokenResponses = result.TokenResponses;
            foreach (var tokenResponse in tokenResponses)
            {
                var tokenSchemeId = tokenResponse.TokenRequest.SchemeId;
                if (tokenResponse.Result == TokenResultType.Success)
                {
                    var token = tokenResponse.Token;
                }
                else
                {
                    var error = tokenResponse.Error;
                    var tokenAdditionalReason = tokenResponse.AdditionalReason;
                }
            }

            //https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/error-codes#payment-status-code-field-41

            var errorText = GlobalVariable.GetErrorText(statusCode);

            // Both failure layouts report zero received, STATUS "999", "???" currency and blank
            // card, reference and approval fields; only the statuskode and receipt come from the
            // terminal.
            if (GlobalVariable.Configuration.kvitteringFormat == "ELMENIA")
            {
                var generator = GlobalVariable.CreateGenerator();
                // The header value here differs from the one OnSuccess writes, which lets a reader
                // tell failure from success by the "-" key.
                generator.AddPair("-", "9;9;9;9\r\n");
                // The amount keys in this layout are spelled BELØB_* with Ø, whereas OnSuccess's
                // first layout uses TOTAL and TOTAL_SENDT.
                generator.AddPair("BELØB_MODTAGET", 0);
                generator.AddPair("BELØB_SENDT", GlobalVariable.Belob2Terminal);               
                generator.AddPair("STATUS", "999");
                generator.AddPair("STATUSKODE", statusCode);
                generator.AddPair("STATUSTXTDK", errorText.TextDanish);
                generator.AddPair("STATUSTXTEN", errorText.TextEnglish);
                generator.AddPair("VALUTAKODE", "???");
                generator.AddPair("TYPE", "");
                // EcrId is passed as-is here, whereas OnSuccess calls ToString on it.
                generator.AddPair("ECRID", result.EcrId);
                generator.AddPair("REFID", "");
                generator.AddPair("TID", "");
                generator.AddPair("TRANSTYPE", transactionType.ToString());
                generator.AddPair("KORTNAVN", "");
                generator.AddPair("KORTNUMMER", "");
                generator.AddPair("AUTKODE", "");
                generator.AddPair("CMD", _manager.MostRecentCommand);
                generator.AddPair("ECRTRANSIDMEM", GlobalVariable.ECRTransID.ToString());
                generator.AddPair("ECRTRANSIDVIM", "");

                if (GlobalVariable.Configuration.Kvittering_CRLF == "J")
                {
                    generator.AddPair("KVITTERING", "\r\n" + receiptFromVIM + "\r\n");
                }
                else
                {
                    generator.AddPair("KVITTERING", "\n" + receiptFromVIM + "\n");
                }
                // Ends the operation as failed. _lastSuccessfulResult is left unchanged, so a
                // reversal still refers to the last successful transaction.
                _manager.FailOperation("TRANSAKTION_FEJL", generator.GetString());
            }
            else
            {
                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("TRANSAKTION", "FEJL");
                generator.AddPair("BELOB_MODTAGET", 0);
                generator.AddPair("BELOB_SENDT", GlobalVariable.Belob2Terminal);
                // "999" is the failure status in both layouts, while the success STATUS is "0000"
                // or "000" depending on layout.
                generator.AddPair("STATUS", "999");
                generator.AddPair("STATUSKODE", statusCode);
                generator.AddPair("STATUSTXTDK", errorText.TextDanish);
                generator.AddPair("STATUSTXTEN", errorText.TextEnglish);
                generator.AddPair("VALUTAKODE", "???");
                generator.AddPair("BETTYPE", "");
                generator.AddPair("ECRID", result.EcrId);
                generator.AddPair("ECRTRANSIDMEM", GlobalVariable.ECRTransID.ToString());
                generator.AddPair("ECRTRANSIDVIM", "");
                generator.AddPair("TRANSKLOKKEN", "");
                generator.AddPair("TRANSTYPE", transactionType.ToString());
                generator.AddPair("KORTNAVN", "");
                generator.AddPair("KORTNUMMER", "");
                generator.AddPair("AUTKODE", "");
                generator.AddPair("CMD", _manager.MostRecentCommand);

                if (GlobalVariable.Configuration.Kvittering_CRLF == "J")
                {
                    generator.AddPair("KVITTERING", "\r\n" + receiptFromVIM + "\r\n");
                }
                else
                {
                    generator.AddPair("KVITTERING", "\n" + receiptFromVIM + "\n");
                }
                // Same failure code as the first layout; only the key names and the leading
                // TRANSAKTION=FEJL pair differ.
                _manager.FailOperation("TRANSAKTION_FEJL", generator.GetString());


            }

            
        }

        /// <summary>
        /// Handles a display message request from the terminal.
        /// Text content is passed to the UI as the current status.
        /// </summary>
        /// <param name="displayRequestData">The display request received from the terminal.</param> 
        ///https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/display-api
        public void OnDisplayRequest(DisplayRequestData displayRequestData)
        {
            // Each text output overwrites the status, so the last text entry in the request is the
            // one left showing. Other formats are skipped.
            foreach (var displayOutput in displayRequestData.DisplayOutput)
            {
                var deviceType = displayOutput.DeviceType;
                var content = displayOutput.Content;
                var format = content.Format;
                if (format == DisplayFormatType.Text)
                {
                    var text = content.Text.PlainText;

                    _parent.SetStatus("Terminal  " + text);
                }
            }



        }

        /// <summary>
        /// On Input Request Method
        /// https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/input-api
        /// </summary>
        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
            // The request fields are read into locals, and only InputType and the display text are
            // used for the decisions below.
            var inputType = requestData.InputType;
            var deviceType = requestData.DeviceType;
            var defaultInputString = requestData.DefaultInputString;
            var timeoutInSeconds = requestData.TimeoutInSeconds;
            var minLength = requestData.MinLength;
            var maxLength = requestData.MaxLength;

            var displayOutput = requestData.DisplayOutput;
            var displayDeviceType = displayOutput.DeviceType;
            var content = displayOutput.Content;
            var format = content.Format;
            if (format == DisplayFormatType.Text)
            {
                var text = content.Text.PlainText;
            }

            // Only these two prompt types are handed to the UI; for any other type than these and
            // Password, the receiver is not kept and no answer is sent from here.
            if (requestData.InputType == InputRequestType.ContinueCancel || requestData.InputType == InputRequestType.ApprovalAccepted)
            {
                // Kept so that AbortTransaction or a Send*Input call can answer later, which makes
                // IsWaitingForInput true.
                _inputReceiver = inputReceiver;

                // This assumes the display content is text and that an operation is current; there
                // is no null check as elsewhere.
                _manager.CurrentOperation.WriteOutput(requestData.DisplayOutput.Content.Text.PlainText);

                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("CMD", _manager.MostRecentCommand);
                generator.AddPair("OUTPUT", "\n" + requestData.DisplayOutput.Content.Text.PlainText);
                generator.AddPair("INPUT_TYPE", requestData.InputType.ToString());
                // The operation is finished with TRANSAKTION_INPUT so the caller gets the prompt
                // text and type, and the reply later arrives through SendConfirmationInput,
                // SendTextInput or SendCancelInput, each starting a new operation.
                _manager.FinishOperation("TRANSAKTION_INPUT", generator.GetString());

            }
            else if(requestData.InputType == InputRequestType.Password)
            {
                // Answered at once without involving the UI. A missing password is sent as an
                // empty string, and the stored value is cleared so it is used only once.
                inputReceiver.InputText(_refundPassword ?? string.Empty);
                _refundPassword = null;
            }
        }

        /// <summary>
        /// Called when the terminal aborts a pending input request.
        /// </summary>
        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
            // Drops the pending receiver so later Send*Input calls are ignored and
            // IsWaitingForInput becomes false.
            _inputReceiver = null;
        }



        /// <summary>
        /// Print Request is to request an application handle print locally, all terminal models support. 
        /// https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/print-api
        /// </summary>
        /// <param name="requestData"> Request data to be printed. <see cref="PrintRequestData"/></param>
        /// <param name="printReceiver"> A listener class for print request operation responses.  <see cref="IPrintReceiver"/></param>
        /// <remarks>https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/print-api/print-api-v-2    </remarks>
        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
            // The document type and content are read, but only the format and the signature flag
            // decide what happens.
            var documentType = requestData.DocumentType;
            //(Receipt/Invoice/etc)
            var content = requestData.Content;
            var format = content.Format;
            if (format == PrintFormatType.Text)
            {
                var text = content.Text.PlainText;

                // Only a text document that needs a signature has its text written to the
                // operation output; all other documents are acknowledged without output.
                if (requestData.SignatureRequired == true)
                {

                    _manager.CurrentOperation.WriteOutput(text);

                    printReceiver.PrintSuccess();
                    return;
                }
            }

            // Both paths call PrintSuccess exactly once, so the terminal always gets a successful
            // print reply.
            printReceiver.PrintSuccess();

        }
        #endregion
        /// <summary>
        /// On Timeout Method
        /// https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/timeout-api
        /// </summary>
        public void OnTimeout(TimeoutReason timeoutReason)
        {
            // Only the status text changes; the current operation is left as it is, and any end to
            // it comes from other callbacks.
            _parent.SetStatus("Timeout.");
        }

        /// <summary>
        /// On Reset Success Method
        /// https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/reset-context
        /// </summary>
        public void OnSuccess(ResetContextResult result)
        {
        }
        /// <summary>
        /// On Reset Failure Method
        /// https://verifone.cloud/docs/online-payment/online-payment-docs-terminal/api-reference-online-payment/reset-context
        /// </summary>
        public void OnFailure(ResetContextFailureResult result)
        {
        }
    }
}
