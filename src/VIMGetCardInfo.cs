/*
 * Reads card data from the terminal without a payment. GetCardInfo clears the form, begins an
 * operation and calls the terminal API's GetCardInfo with this object as the listener. When the
 * result holds a card instrument, the brand and masked PAN are written to the current operation
 * and packed as KORTNAVN and KORTNUMMER into a payload for FinishOperation. That payload carries
 * only the masked PAN, never the full PAN or the track data. Every successful result then ends
 * with FinishOperation("KORTINFO_OK", ""); the display, input, print and timeout callbacks do
 * nothing.
 */
using System;
using System.Linq;
using System.Text;
using Verifone.Vim.Api;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.Loyalty;
using Verifone.Vim.Api.Common.PaymentInstrumentData;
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
    public class VIMGetCardInfo : 
        ICardInfoResultListener,   //always needed 
        IInputRequestListener,     //get any MSR data from card reader
        IDisplayRequestListener,   //get any display request from VeriFone device
        IPrintRequestListener,     //get any Receipt data from VeriFone device
        ITimeoutListener,
        IResultListener
    {
        // Terminal Api - used to communicate with VIM application
        private IVimApi _terminalApi;

        // A reference to the main form
        private IMainForm _parent;
        private readonly VIMManager _manager;

        public VIMGetCardInfo(VIMManager manager, IMainForm parent)
        {
            _manager = manager;
            _terminalApi = manager.TerminalApi;
            _parent = parent;
        }

        

        #region Card info Methods

        /// <summary>
        /// Every request uses the fixed id string "126" with the current local time, so requests
        /// differ only in their timestamp; loyalty handling is turned off.
        /// </summary>
        private CardInfoParameters CreateCardInfoParameters()
        {
            // Use builder class to build message parameters
            return new CardInfoParameters.Builder()
                .EcrId(GlobalVariable.Configuration.OBRAREL_EcrID)
                .EcrTransactionId(new TransactionId("126", DateTime.Now))
                .LoyaltyHandling(LoyaltyHandlingType.NONE)
                .Build();
        }
        #endregion


        public void GetCardInfo()
        {
            _parent.ClearOutput();
            _parent.SetStatus("Venter på Kort information");
            _manager.BeginOperation(true);
            _terminalApi.GetCardInfo(CreateCardInfoParameters(), this);
        }

        #region ICardInfoResultListener members

        public void OnSuccess(CardInfoResult result)
        {
            string ecrId = result.EcrId;
            string terminalId = result.TerminalId;

            TransactionId ecrTransactionId = result.EcrTransactionId;
            TransactionId terminalTransactionId = result.TerminalTransactionId;

            PaymentInstrumentData paymentInstrumentData = result.PaymentInstrumentData;
            // Because of the null-conditional, a missing instrument is handled like a non-card
            // one: no output is written and no KORT_INFORMATION payload is built.
            if (paymentInstrumentData?.PaymentInstrumentType == PaymentInstrumentType.CARD)
            {
                CardData cardData = paymentInstrumentData.CardData;

                var entryMode = cardData.EntryMode;
                var paymentBrand = cardData.PaymentBrand;
                var maskedPan = cardData.MaskedPan;

                // Sensitive data is read only when it is present; it goes into locals and is never
                // added to the output or the payload.
                if (cardData.SensitiveCardData != null)
                {
                    var pan = cardData.SensitiveCardData.Pan;
                    var trackData = cardData.SensitiveCardData.TrackData;
                }
                // If CurrentOperation is null, the ?. skips the write, but the payload is still
                // built and finished.
                _manager.CurrentOperation?.WriteOutput(cardData.PaymentBrand + "\n" + cardData.MaskedPan);

                var generator = GlobalVariable.CreateGenerator();
                generator.AddPair("CMD", _manager.MostRecentCommand);

                generator.AddPair("KORTNAVN", cardData.PaymentBrand);
                generator.AddPair("KORTNUMMER", cardData.MaskedPan);
                // For a card result this is the first of two FinishOperation calls in this method;
                // the second one, at the end, carries an empty payload.
                _manager.FinishOperation("KORT_INFORMATION", generator.GetString());
                

            }
            foreach (LoyaltyAccount loy in result.LoyaltyAccounts)
            {
                //loyalty brand
                var brand = loy.LoyaltyBrand;

                //card-scheme-level loyalty identification
                LoyaltyAccountId id = loy.LoyaltyAccountId;
                var loyaltyNo   = id.LoyaltyId;
                var entryMode   = id.EntryModeType;
                var idType      = id.IdentificationType;
                var idSupport   = id.IdentificationSupportType;
            }

            //outputs the response tokens
            foreach (Token tok in result.Tokens)
            {
                var tokenType = tok.Type;
                var value = tok.Value;
                var expiry = tok.Expiry;
                var scheme = tok.SchemeId; //("in CASE of scheme scope tokens");
                var enrolmentStatus = tok.EnrolmentStatus;
            }

            foreach (TokenResponse token in result.TokenResponses)
            { //handle tokens
                var scheme = token.TokenRequest.SchemeId;    //("in CASE of scheme scope tokens");

                var res = token.Result;
                if (res == TokenResultType.ACCEPTED)
                {
                    var toks = token.Token;
                }
                else
                {
                    var error = token.Error;
                    if (token.AdditionalReason != null)
                    {
                        var ad = token.AdditionalReason;
                    }
                }
            }
            _manager.FinishOperation("KORTINFO_OK", "");
        }

        /// <summary>
        /// Ends through FinishOperation rather than FailOperation, with code KORTINFO_FEJL and an
        /// empty payload.
        /// </summary>
        public void OnFailure(CardInfoFailureResult result)
        {
            FailureErrorType failureReason = result.Error;
            string text = result.AdditionalReason;

            TransactionId ecrTransactionId = result.EcrTransactionId;
            TransactionId terminalTransactionId = result.TerminalTransactionId;
            _manager.FinishOperation("KORTINFO_FEJL", "");
        }

        #endregion

        #region IDisplayRequestListener members

        /// <summary>
        /// Terminal display text is not shown during card reading.
        /// </summary>
        public void OnDisplayRequest(DisplayRequestData requestData)
        {
        }

        #endregion

        #region IInputRequestListener members

        public void OnInputRequest(InputRequestData requestData, IInputReceiver inputReceiver)
        {
        }

        public void OnInputRequestAborted(InputRequestAbortedData inputRequestAbortedData)
        {
        }

        #endregion

        #region IPrintRequestListener members

        /// <summary>
        /// Unlike in VIMAdmin, print requests here are never acknowledged through printReceiver.
        /// </summary>
        public void OnPrintRequest(PrintRequestData requestData, IPrintReceiver printReceiver)
        {
        }

        #endregion

        #region ITimeoutListener members

        /// <summary>
        /// A timeout calls neither FinishOperation nor FailOperation, so the operation begun in
        /// GetCardInfo is not ended here.
        /// </summary>
        public void OnTimeout(TimeoutReason timeoutReason)
        {
        }

        #endregion
    }
}
