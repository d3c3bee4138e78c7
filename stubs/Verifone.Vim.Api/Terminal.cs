// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the VIM instance and the terminal's behaviour. Every answer is computed from the request and from
// the terminal's own journal of this run, and arrives on a worker thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Common.BalanceInquiry;
using Verifone.Vim.Api.Common.PaymentInstrumentData;
using Verifone.Vim.Api.Common.Receipt;
using Verifone.Vim.Api.Common.Token;
using Verifone.Vim.Api.Common.TransactionTotals;
using Verifone.Vim.Api.Configuration;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.DeviceRequests.Input;
using Verifone.Vim.Api.DeviceRequests.Print;
using Verifone.Vim.Api.Events;
using Verifone.Vim.Api.Listeners;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using PaymentInstrument = Verifone.Vim.Api.Common.PaymentInstrumentData.PaymentInstrumentData;

namespace Verifone.Vim.Api
{
    internal sealed class StandInVim : IVim
    {
        internal static StandInVim Current;
        private readonly VimConfig _config;
        private readonly object _logGate = new object();
        private ITerminalConnectListener _connectListener;
        internal readonly List<IVimListener> Listeners = new List<IVimListener>();
        internal StandInTerminalApi Terminal;
        internal volatile bool Closed;

        public StandInVim(VimConfig config)
        {
            _config = config;
            Directory.CreateDirectory(config.LogLocation);
            Log("CreateVim, currency " + config.DefaultCurrency + ", log level " + config.LogLevel);
        }

        internal CurrencyType Currency => _config.DefaultCurrency;

        public void SetTerminalConnectListener(ITerminalConnectListener listener) => _connectListener = listener;

        public void AddVimListener(IVimListener listener) => Listeners.Add(listener);

        public void Initialise()
        {
            Closed = false;
            Current = this;
            Log("Initialise");
            Worker(() =>
            {
                var accepted = false;
                _connectListener.OnTerminalConnect(new TerminalConnectEvent(() => accepted = true));
                if (!accepted)
                    return;
                Terminal = new StandInTerminalApi(this);
                Log("Terminal " + Terminal.TerminalInformation + " accepted");
                _connectListener.OnTerminalReady(new TerminalReadyEvent(Terminal));
            });
        }

        public void UnInitialise()
        {
            Log("UnInitialise");
            Closed = true;
            Terminal?.CancelOpen();
            if (Current == this)
                Current = null;
        }

        internal void Worker(Action work)
        {
            Task.Run(() =>
            {
                try { work(); }
                catch (Exception e) { Log("listener failed: " + e); }
            });
        }

        internal void Log(string line)
        {
            lock (_logGate)
                File.AppendAllText(Path.Combine(_config.LogLocation, "VIM_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + line.Replace("\n", " | ") + Environment.NewLine);
        }
    }

    internal sealed class StandInTerminalApi : ITerminal, IVimApi
    {
        private static readonly CultureInfo Danish = CultureInfo.GetCultureInfo("da-DK");
        private readonly StandInVim _vim;
        private readonly object _gate = new object();
        private IVimApiListener _apiListener;
        private OpenRequest _open;
        private int _serviceIds, _terminalTransactionIds, _batchNumber = 1;
        private bool _loggedIn;
        private string _lastReceipt, _newestTransactionServiceId;
        private readonly Dictionary<string, ResultBase> _outcomes = new Dictionary<string, ResultBase>();
        private readonly List<TransactionResult> _batch = new List<TransactionResult>();
        private readonly List<TransactionResult> _stored = new List<TransactionResult>();
        private readonly HashSet<string> _reversed = new HashSet<string>();

        public StandInTerminalApi(StandInVim vim)
        {
            _vim = vim;
            TerminalInformation = new TerminalInformation { SerialNumber = StandInTerminal.SerialNumber, Model = "Stand-in terminal" };
        }

        public TerminalInformation TerminalInformation { get; }

        private string Serial => TerminalInformation.SerialNumber;

        public IVimApi GetVimApi(IVimApiListener listener)
        {
            _apiListener = listener;
            return this;
        }

        // ---------------- requests ----------------

        public void Login(LoginParameters p, ILoginResultListener l)
        {
            Run("Login " + p.SoftwareName + " " + p.SoftwareVersion + " ECR " + p.EcrId, l, false, req =>
            {
                if (string.IsNullOrEmpty(p.EcrId))
                    return Reply(req, Fill(new LoginFailureResult { Error = FailureErrorType.NotAllowed, AdditionalReason = "ECR id mangler" }, p, req), l.OnFailure);
                lock (_gate)
                    _loggedIn = true;
                var result = Fill(new LoginResult
                {
                    TerminalSoftwareManufacturer = "Stand-in",
                    TerminalSoftwareName = TerminalInformation.Model,
                    TerminalSoftwareVersion = typeof(StandInTerminalApi).Assembly.GetName().Version.ToString(),
                    TerminalSerialNumber = Serial,
                    TerminalGlobalStatus = "OK",
                }, p, req);
                result.TerminalCapabilities.AddRange(p.EcrCapabilities);
                return Reply(req, result, l.OnSuccess);
            }, (e, r) => l.OnFailure(new LoginFailureResult { Error = e, AdditionalReason = r }));
        }

        public void Logout(LogoutParameters p, ILogoutResultListener l)
        {
            Run(p.ToString(), l, true, req =>
            {
                lock (_gate)
                    _loggedIn = false;
                return Reply(req, Fill(new LogoutResult(), p, req), l.OnSuccess);
            }, (e, r) => l.OnFailure(new LogoutFailureResult { Error = e, AdditionalReason = r }));
        }

        public void StartTransaction(TransactionParameters p, ITransactionResultListener l)
        {
            Run(p.ToString(), l, true, req => Transaction(p, l, req), (e, r) => l.OnFailure(TransactionFailure(p, null, e, r)));
        }

        public void Abort(AbortParameters p)
        {
            _vim.Log("-> Abort ECR " + p.EcrId);
            lock (_gate)
                if (_open != null && _open.Waiting == "card")
                    _open.Cancelled.Set();
        }

        public void ResetContext(ResetContextParameters p, IResetContextResultListener l)
        {
            string sid;
            lock (_gate)
            {
                sid = (++_serviceIds).ToString();
                _open?.Cancelled.Set();
            }
            _vim.Log("-> " + sid + " " + p);
            var result = new ResetContextResult { EcrId = p.EcrId, TerminalId = Serial, ServiceId = sid };
            _vim.Worker(() =>
            {
                _vim.Log("<- " + result);
                l.OnSuccess(result);
            });
        }

        public void TransactionStatus(TransactionStatusParameters p, ITransactionStatusResultListener l)
        {
            Run(p.ToString(), l, true, req =>
            {
                ResultBase outcome;
                string newest;
                lock (_gate)
                {
                    _outcomes.TryGetValue(p.ReferenceServiceId ?? "", out outcome);
                    newest = _newestTransactionServiceId;
                }
                if (outcome == null && newest != null)
                    return Reply(req, Fill(new TransactionStatusFailureResult
                    {
                        Error = FailureErrorType.NotAllowed,
                        AdditionalReason = "Ukendt service id " + p.ReferenceServiceId + ", nyeste transaktion har service id " + newest
                    }, p, req), l.OnFailure);
                return Reply(req, Fill(new TransactionStatusResult
                {
                    TransactionResult = outcome as TransactionResult,
                    TransactionFailureResult = outcome as TransactionFailureResult
                }, p, req), l.OnSuccess);
            }, (e, r) => l.OnFailure(new TransactionStatusFailureResult { Error = e, AdditionalReason = r }));
        }

        public void StartAdmin(AdminParameters p, IAdminResultListener l)
        {
            Run(p.ToString(), l, true, req =>
            {
                string text, failure = null;
                switch (p.ServiceIdentification)
                {
                    case ServiceIdentificationType.REPRINT:
                        lock (_gate)
                            text = _lastReceipt;
                        if (text == null)
                            failure = "Ingen kvittering at genudskrive";
                        break;
                    case ServiceIdentificationType.X_REPORT:
                        text = TotalsReport("X-RAPPORT", false);
                        break;
                    case ServiceIdentificationType.UPLOAD_STORED_TRANSACTIONS:
                        lock (_gate)
                        {
                            text = "OFFLINE TRANSAKTIONER SENDT\nAntal: " + _stored.Count + "\nBeløb: DKK " + Money(_stored.Sum(t => t.AuthorizedAmount));
                            _stored.Clear();
                        }
                        break;
                    // A real gateway connection test makes the terminal contact its payment host.
                    // This stub never contacts anything: it always prints the network test text
                    // and then answers with a NotAllowed failure.
                    case ServiceIdentificationType.GATEWAY_CONNECTION_TEST:
                        text = "NETVÆRKSTEST\nStand-in terminalen har ingen vært at forbinde til";
                        failure = "Ingen vært at forbinde til";
                        break;
                    default:
                        text = TotalsReport(p.ServiceIdentification == ServiceIdentificationType.Z_REPORT ? "Z-RAPPORT" : "AFSTEMNING", true);
                        break;
                }
                if (text != null)
                    Print(l, DocumentType.Report, PrintFormatType.FORMATTED_TEXT, text, false);
                if (failure != null)
                    return Reply(req, Fill(new AdminFailureResult { Error = FailureErrorType.NotAllowed, AdditionalReason = failure }, p, req), l.OnFailure);
                return Reply(req, Fill(new AdminResult { ServiceIdentification = p.ServiceIdentification }, p, req), l.OnSuccess);
            }, (e, r) => l.OnFailure(new AdminFailureResult { Error = e, AdditionalReason = r }));
        }

        public void StartReconciliation(ReconciliationParameters p, IReconciliationResultListener l)
        {
            Run(p.ToString(), l, true, req =>
            {
                Display(l, "Afstemning af batch " + _batchNumber);
                var result = Fill(new ReconciliationResult { ReconciliationType = p.ReconciliationType }, p, req);
                lock (_gate)
                {
                    result.TransactionTotals.AddRange(Totals());
                    CloseBatch();
                }
                return Reply(req, result, l.OnSuccess);
            }, (e, r) => l.OnFailure(new ReconciliationFailureResult { Error = e, AdditionalReason = r }));
        }

        public void GetCardInfo(CardInfoParameters p, ICardInfoResultListener l)
        {
            Run(p.ToString(), l, true, req =>
            {
                Display(l, "Indsæt eller tap kort");
                if (!WaitForCard(req, p.EcrId))
                    return Reply(req, Fill(new CardInfoFailureResult { Error = FailureErrorType.Cancelled, AdditionalReason = "Afbrudt før kortet blev læst", EcrTransactionId = p.EcrTransactionId }, p, req), l.OnFailure);
                return Reply(req, Fill(new CardInfoResult { EcrTransactionId = p.EcrTransactionId, PaymentInstrumentData = PresentedCard() }, p, req), l.OnSuccess);
            }, (e, r) => l.OnFailure(new CardInfoFailureResult { Error = e, AdditionalReason = r, EcrTransactionId = p.EcrTransactionId }));
        }

        public void StartBalanceInquiry(BalanceInquiryParameters p, IBalanceInquiryResultListener l)
        {
            Run(p.ToString(), l, true, req =>
            {
                Display(l, "Indsæt eller tap kort");
                if (!WaitForCard(req, p.EcrId))
                    return Reply(req, Fill(new BalanceInquiryFailureResult { Error = FailureErrorType.Cancelled, AdditionalReason = "Afbrudt før kortet blev læst" }, p, req), l.OnFailure);
                PaymentAccountStatus status;
                lock (_gate)
                    status = new PaymentAccountStatus { PaymentInstrumentData = PresentedCard(), CurrentBalance = StandInTerminal.CardBalance, CurrencyType = _vim.Currency };
                return Reply(req, Fill(new BalanceInquiryResult { PaymentAccountStatus = status }, p, req), l.OnSuccess);
            }, (e, r) => l.OnFailure(new BalanceInquiryFailureResult { Error = e, AdditionalReason = r }));
        }

        // ---------------- transactions ----------------

        private Action Transaction(TransactionParameters p, ITransactionResultListener l, OpenRequest req)
        {
            Action Fail(FailureErrorType error, string reason, string receipt = null)
            {
                var failure = TransactionFailure(p, req.ServiceId, error, reason);
                if (receipt != null)
                    failure.Receipts.Add(TextReceipt(DocumentType.CustomerReceipt, receipt));
                lock (_gate)
                    Record(req.ServiceId, failure);
                return Reply(req, failure, l.OnFailure);
            }

            if (p.TransactionType != TransactionType.Payment)
            {
                var password = Ask(req, InputRequestType.Password, "Indtast adgangskode");
                if (password?.Text == null)
                    return Fail(FailureErrorType.Cancelled, "Adgangskode ikke indtastet");
                if (password.Text != StandInTerminal.MerchantPassword)
                    return Fail(FailureErrorType.NotAllowed, "Forkert adgangskode");
            }

            TransactionResult original = null;
            if (p.TransactionType == TransactionType.Reversal)
            {
                lock (_gate)
                {
                    original = _outcomes.Values.OfType<TransactionResult>().FirstOrDefault(t => t.TransactionType != TransactionType.Reversal
                        && t.TerminalId == p.TerminalId && t.TerminalTransactionId.Id == p.TerminalTransactionId?.Id);
                    if (original == null)
                        return Fail(FailureErrorType.NotAllowed, "Transaktionen findes ikke på terminalen");
                    if (original.AuthorizedAmount != p.Amount)
                        return Fail(FailureErrorType.NotAllowed, "Beløbet svarer ikke til transaktionen");
                    if (_reversed.Contains(original.TerminalTransactionId.Id))
                        return Fail(FailureErrorType.NotAllowed, "Transaktionen er allerede annulleret");
                }
            }
            else
            {
                Display(l, (p.TransactionType == TransactionType.Payment ? "Køb DKK " : "Retur DKK ") + Money(p.Amount), "Indsæt eller tap kort");
                if (!WaitForCard(req, p.EcrId))
                    return Fail(FailureErrorType.Cancelled, "Afbrudt før kortet blev læst");
            }

            string approvalCode = null;
            if (p.ForceOffline)
            {
                approvalCode = Ask(req, InputRequestType.ApprovalAccepted, "Indtast offline godkendelseskode")?.Text;
                if (string.IsNullOrEmpty(approvalCode))
                    return Fail(FailureErrorType.Cancelled, "Ingen offline godkendelseskode");
            }

            var title = p.TransactionType == TransactionType.Payment ? "KØB" : p.TransactionType == TransactionType.Refund ? "RETUR" : "ANNULLERING";
            var card = original?.PaymentInstrumentData ?? PresentedCard();
            // With a real card, the issuer's host approves or declines a payment. This stub
            // decides locally instead, comparing the amount with StandInTerminal.CardBalance. A
            // 150.00 payment against a balance of 100.00 is therefore declined here with a
            // declined receipt, and no host is asked.
            if (p.TransactionType == TransactionType.Payment && p.Amount > StandInTerminal.CardBalance)
                return Fail(FailureErrorType.Declined, "Afvist: beløbet overstiger kortets saldo",
                    title + " AFVIST\n" + card.CardData.PaymentBrand + " " + card.CardData.MaskedPan + "\nBeløb: DKK " + Money(p.Amount) + "\nSTATUS:116\n");

            var result = Fill(new TransactionResult
            {
                TransactionType = p.TransactionType,
                AuthorizedAmount = p.Amount,
                Currency = p.TransactionType == TransactionType.Reversal ? original.Currency : p.Currency,
                EcrTransactionId = p.EcrTransactionId ?? original?.EcrTransactionId,
                PaymentInstrumentData = card,
            }, p, req);
            lock (_gate)
                result.TerminalTransactionId = new TransactionId((++_terminalTransactionIds).ToString("D6"), DateTime.Now);
            // With a real card, the approval code is issued by the authorising host. Here it is
            // computed from the service id and the amount, unless an offline code was typed in.
            // For example, service id 3 and amount 12.50 give (3 * 7919 + 1250) % 1000000, which
            // is 25007 and is formatted as 025007.
            result.ApprovalCode = approvalCode ?? ((int.Parse(req.ServiceId) * 7919 + (int)(p.Amount * 100)) % 1000000).ToString("D6");
            foreach (var request in p.TokenRequests)
            {
                var token = new Token { Type = request.Type, SchemeId = request.SchemeId, Value = "TKN" + (card.CardData.MaskedPan.GetHashCode() & 0x7fffffff), Expiry = DateTime.Now.AddYears(3).ToString("MMyy"), EnrolmentStatus = "Enrolled" };
                result.Tokens.Add(token);
                result.TokenResponses.Add(new TokenResponse { TokenRequest = request, Result = TokenResultType.Success, Token = token });
            }

            string Receipt(string copy) => title + "\n" + copy + "\nTerminal: " + Serial + "\n" + card.CardData.PaymentBrand + " " + card.CardData.MaskedPan
                + "\nBeløb: DKK " + Money(p.Amount) + "\nGodkendelseskode: " + result.ApprovalCode + "\nTerminal trans: " + result.TerminalTransactionId.Id
                + "\nECR trans: " + result.EcrTransactionId?.Id + (p.ForceOffline ? "\nOFFLINE" : "") + "\nSTATUS:000\n";

            if (p.TransactionType == TransactionType.Payment && StandInTerminal.CardNeedsSignature)
            {
                Print(l, DocumentType.MerchantReceipt, PrintFormatType.Text, Receipt("FORRETNINGENS KOPI") + "\nUnderskrift: ____________________\n", true);
                if (Ask(req, InputRequestType.ContinueCancel, "Godkend kundens underskrift")?.Confirmation != ConfirmType.Confirm)
                    return Fail(FailureErrorType.Cancelled, "Underskriften blev afvist");
            }

            result.Receipts.Add(TextReceipt(DocumentType.CustomerReceipt, Receipt("KUNDENS KOPI")));
            if (p.TransactionType == TransactionType.Refund)
                result.Receipts.Add(TextReceipt(DocumentType.MerchantReceipt, Receipt("FORRETNINGENS KOPI")));

            lock (_gate)
            {
                var sign = p.TransactionType == TransactionType.Payment ? -1 : 1;
                if (original != null)
                {
                    sign = original.TransactionType == TransactionType.Payment ? 1 : -1;
                    _reversed.Add(original.TerminalTransactionId.Id);
                }
                // A real terminal keeps no card balance. This stub moves
                // StandInTerminal.CardBalance itself: a payment subtracts the amount, and a refund
                // adds it. A reversal undoes its original, adding the amount back for a reversed
                // payment and subtracting it for a reversed refund.
                StandInTerminal.CardBalance += sign * p.Amount;
                Record(req.ServiceId, result);
                _batch.Add(result);
                if (p.ForceOffline)
                    _stored.Add(result);
                _lastReceipt = result.Receipts.Last().Content.Text.PlainText;
            }
            return Reply(req, result, l.OnSuccess);
        }

        private TransactionFailureResult TransactionFailure(TransactionParameters p, string sid, FailureErrorType error, string reason)
        {
            return new TransactionFailureResult
            {
                EcrId = p.EcrId, TerminalId = Serial, ServiceId = sid, Error = error, AdditionalReason = reason,
                TransactionType = p.TransactionType, EcrTransactionId = p.EcrTransactionId, TerminalTransactionId = p.TerminalTransactionId
            };
        }

        private void Record(string sid, ResultBase outcome)
        {
            _outcomes[sid] = outcome;
            _newestTransactionServiceId = sid;
        }

        // ---------------- totals ----------------

        private List<TransactionTotal> Totals()
        {
            return _batch.GroupBy(t => new { t.PaymentInstrumentData.CardData.PaymentBrand, t.Currency }).Select(g =>
            {
                var total = new TransactionTotal { PaymentInstrumentType = PaymentInstrumentType.Card, HostReconciliationId = _batchNumber.ToString(), CardBrand = g.Key.PaymentBrand, PaymentCurrency = g.Key.Currency };
                total.PaymentTotals.AddRange(g.GroupBy(t => t.TransactionType).Select(k => new PaymentTotal
                {
                    TransactionTotalType = (TransactionTotalType)Enum.Parse(typeof(TransactionTotalType), k.Key.ToString()),
                    TransactionCount = k.Count(),
                    TransactionAmount = k.Sum(t => t.AuthorizedAmount)
                }));
                return total;
            }).ToList();
        }

        private string TotalsReport(string title, bool close)
        {
            lock (_gate)
            {
                var text = title + "\nTerminal: " + Serial + "\nBatch: " + _batchNumber + "\n";
                foreach (var total in Totals())
                {
                    text += total.CardBrand + " " + total.PaymentCurrency + "\n";
                    foreach (var kind in total.PaymentTotals)
                        text += "  " + kind.TransactionTotalType + ": " + kind.TransactionCount + " stk. DKK " + Money(kind.TransactionAmount) + "\n";
                }
                if (_batch.Count == 0)
                    text += "Ingen transaktioner\n";
                if (close)
                {
                    CloseBatch();
                    text += "Batch lukket\n";
                }
                return text;
            }
        }

        private void CloseBatch()
        {
            _batch.Clear();
            _batchNumber++;
        }

        // ---------------- device events ----------------

        internal void Raise(StandInEvent kind, string text)
        {
            _vim.Log("event " + kind + " " + text);
            try
            {
                switch (kind)
                {
                    case StandInEvent.ConnectionLost:
                    case StandInEvent.ConnectionReestablished:
                        var type = kind == StandInEvent.ConnectionLost ? ConnectionChangedType.Lost : ConnectionChangedType.Reestablished;
                        _vim.Listeners.ForEach(l => l.OnConnectionChangedEvent(new ConnectionChangedEvent { Type = type, TerminalId = Serial, TerminalInformation = TerminalInformation }));
                        break;
                    case StandInEvent.CommunicationError:
                        _vim.Listeners.ForEach(l => l.OnCommunicationErrorEvent(new CommunicationErrorEvent { Type = CommunicationErrorType.NoResponse, TerminalId = Serial, Details = text ?? "Intet svar fra terminalen" }));
                        break;
                    case StandInEvent.VimError:
                        var message = text ?? "Fejl i VIM";
                        _apiListener?.OnVimError(new VimErrorEvent { ErrorMessage = message, Exception = new InvalidOperationException(message) });
                        break;
                    case StandInEvent.Maintenance:
                        _vim.Listeners.ForEach(l => l.OnTerminalMaintenanceEvent(new MaintenanceEvent { TerminalId = Serial }));
                        break;
                    case StandInEvent.BarcodeScan:
                        _vim.Listeners.ForEach(l => l.OnBarcodeScanEvent(new BarcodeScanEvent { TerminalId = Serial }));
                        break;
                    case StandInEvent.AccountSearch:
                        _vim.Listeners.ForEach(l => l.OnAccountSearchEvent(new AccountSearchEvent { TerminalId = Serial }));
                        break;
                    case StandInEvent.RequestTimeout:
                        OpenRequest open;
                        lock (_gate)
                        {
                            open = _open;
                            if (open == null)
                                return;
                            open.TimedOut = true;
                            open.Cancelled.Set();
                        }
                        (open.Listener as ITimeoutListener)?.OnTimeout(TimeoutReason.ResponseTimeout);
                        break;
                }
            }
            catch (Exception e)
            {
                _vim.Log("listener failed: " + e);
            }
        }

        internal void CancelOpen()
        {
            lock (_gate)
                _open?.Cancelled.Set();
        }

        // ---------------- helpers ----------------

        private sealed class OpenRequest
        {
            public OpenRequest(string serviceId, object listener)
            {
                ServiceId = serviceId;
                Listener = listener;
            }

            public readonly string ServiceId;
            public readonly object Listener;
            public readonly ManualResetEventSlim Cancelled = new ManualResetEventSlim();
            public volatile string Waiting;
            public volatile bool TimedOut;
        }

        private sealed class InputAnswer : IInputReceiver
        {
            public readonly ManualResetEventSlim Given = new ManualResetEventSlim();
            public string Text;
            public ConfirmType? Confirmation;

            public void InputText(string text) { Text = text; Given.Set(); }
            public void InputConfirmation(ConfirmType confirm) { Confirmation = confirm; Given.Set(); }
            public void InputCancel() { Confirmation = ConfirmType.Cancel; Given.Set(); }
        }

        private sealed class PrintAnswer : IPrintReceiver
        {
            public void PrintSuccess() { }
        }

        /// <summary>
        /// Opens a request unless the terminal is closed, busy or (where needed) not logged in, and
        /// runs it on a worker; the request is closed before its answer is delivered.
        /// </summary>
        private void Run(string request, object listener, bool needsLogin, Func<OpenRequest, Action> work, Action<FailureErrorType, string> refuse)
        {
            OpenRequest req = null;
            FailureErrorType error = FailureErrorType.NotAllowed;
            string reason = null, sid;
            lock (_gate)
            {
                sid = (++_serviceIds).ToString();
                if (_vim.Closed)
                    (error, reason) = (FailureErrorType.DeviceNotFound, "VIM er afsluttet");
                else if (_open != null)
                    (error, reason) = (FailureErrorType.DeviceBusy, "Terminalen venter på " + (_open.Waiting ?? "svar") + " i service " + _open.ServiceId);
                else if (needsLogin && !_loggedIn)
                    reason = "Terminalen er ikke logget ind";
                else
                    _open = req = new OpenRequest(sid, listener);
            }
            _vim.Log("-> " + sid + " " + request);
            _vim.Worker(() =>
            {
                if (req == null)
                {
                    _vim.Log("<- " + sid + " refused: " + error + " " + reason);
                    refuse(error, reason);
                    return;
                }
                Action answer;
                try { answer = work(req); }
                finally
                {
                    lock (_gate)
                        if (_open == req)
                            _open = null;
                }
                if (!req.TimedOut)
                    answer();
            });
        }

        private Action Reply<T>(OpenRequest req, T result, Action<T> deliver)
        {
            return () =>
            {
                _vim.Log("<- " + req.ServiceId + " " + result);
                deliver(result);
            };
        }

        private T Fill<T>(T result, RequestParameters p, OpenRequest req) where T : ResultBase
        {
            result.EcrId = p.EcrId;
            result.TerminalId = Serial;
            result.ServiceId = req.ServiceId;
            return result;
        }

        private bool WaitForCard(OpenRequest req, string ecrId)
        {
            req.Waiting = "card";
            // A real terminal waits here for a cardholder to present a physical card. This stub
            // treats the card as presented once CardDelayMilliseconds pass without cancellation.
            // For example, with the default 300 ms, an Abort or ResetContext after 100 ms cancels
            // the read, while no cancellation means a CardInserted event is raised after 300 ms.
            // The card reported is always the one set in StandInTerminal, not one read from a
            // device.
            var cancelled = req.Cancelled.Wait(StandInTerminal.CardDelayMilliseconds);
            req.Waiting = null;
            if (!cancelled)
                _vim.Listeners.ForEach(l => l.OnCardEvent(new CardEvent { Type = CardEventType.CardInserted, TerminalId = Serial, EcrId = ecrId ?? "" }));
            return !cancelled;
        }

        /// <summary>Asks the till for input and waits for it; null when the request was cancelled meanwhile.</summary>
        private InputAnswer Ask(OpenRequest req, InputRequestType type, string prompt)
        {
            var inputListener = req.Listener as IInputRequestListener;
            if (inputListener == null)
                return null;
            var answer = new InputAnswer();
            req.Waiting = "input";
            _vim.Log("   " + req.ServiceId + " input request " + type + ": " + prompt);
            inputListener.OnInputRequest(new InputRequestData
            {
                InputType = type,
                DeviceType = DeviceType.CashierDisplay,
                TimeoutInSeconds = 120,
                MaxLength = 20,
                DisplayOutput = new DisplayOutput(DeviceType.CashierDisplay, prompt)
            }, answer);
            var given = WaitHandle.WaitAny(new[] { answer.Given.WaitHandle, req.Cancelled.WaitHandle }) == 0;
            req.Waiting = null;
            if (!given)
            {
                inputListener.OnInputRequestAborted(new InputRequestAbortedData { InputType = type, Reason = "Forespørgslen blev afbrudt" });
                return null;
            }
            return answer;
        }

        private void Display(object listener, params string[] lines)
        {
            var data = new DisplayRequestData();
            data.DisplayOutput.AddRange(lines.Select(line => new DisplayOutput(DeviceType.CustomerDisplay, line)));
            (listener as IDisplayRequestListener)?.OnDisplayRequest(data);
        }

        private void Print(object listener, DocumentType type, PrintFormatType format, string text, bool signature)
        {
            (listener as IPrintRequestListener)?.OnPrintRequest(new PrintRequestData
            {
                DocumentType = type,
                SignatureRequired = signature,
                Content = new PrintContent { Format = format, Text = new PrintText { PlainText = text } }
            }, new PrintAnswer());
        }

        private static Receipt TextReceipt(DocumentType type, string text)
        {
            return new Receipt { DocumentType = type, Content = new ReceiptContent { Format = ReceiptFormatType.Text, Text = new TextContent { PlainText = text } } };
        }

        private static PaymentInstrument PresentedCard()
        {
            return new PaymentInstrument
            {
                PaymentInstrumentType = PaymentInstrumentType.Card,
                CardData = new CardData { EntryMode = EntryModeType.Chip, PaymentBrand = StandInTerminal.CardBrand, MaskedPan = StandInTerminal.MaskedPan, CardCountryCode = StandInTerminal.CardCountryCode }
            };
        }

        private static string Money(decimal amount) => amount.ToString("N2", Danish);
    }
}
