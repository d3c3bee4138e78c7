// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the events that the terminal raises to the listeners the program registered.
using System;

namespace Verifone.Vim.Api.Events
{
    public enum ConnectionChangedType { Lost, Reestablished }
    public enum CommunicationErrorType { NoResponse }
    public enum CardEventType { CardInserted }

    public class TerminalConnectEvent
    {
        private readonly Action _accept;

        internal TerminalConnectEvent(Action accept)
        {
            _accept = accept;
        }

        public void AcceptTerminal() => _accept();
    }

    public class TerminalReadyEvent
    {
        internal TerminalReadyEvent(ITerminal terminal)
        {
            Terminal = terminal;
        }

        public ITerminal Terminal { get; }
    }

    public abstract class DeviceEventBase
    {
        public DateTime Timestamp { get; internal set; } = DateTime.Now;
        public string TerminalId { get; internal set; }

        public override string ToString() => GetType().Name + " " + TerminalId + " " + Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public class ConnectionChangedEvent : DeviceEventBase
    {
        public ConnectionChangedType Type { get; internal set; }
        public TerminalInformation TerminalInformation { get; internal set; }
    }

    public class CommunicationErrorEvent : DeviceEventBase
    {
        public CommunicationErrorType Type { get; internal set; }
        public string Details { get; internal set; }
    }

    public class CardEvent : DeviceEventBase
    {
        public CardEventType Type { get; internal set; }
        public string EcrId { get; internal set; }
    }

    public class MaintenanceEvent : DeviceEventBase { }

    public class BarcodeScanEvent : DeviceEventBase { }

    public class AccountSearchEvent : DeviceEventBase { }

    public class VimErrorEvent
    {
        public string ErrorMessage { get; internal set; }
        public Exception Exception { get; internal set; }

        public override string ToString() => "VimErrorEvent: " + ErrorMessage;
    }
}
