// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// the device side that a real terminal holds in itself. The program never reads it; tests and
// tries set it and raise device-side events through it.
using System.Threading.Tasks;

namespace Verifone.Vim.Api
{
    public enum StandInEvent { ConnectionLost, ConnectionReestablished, CommunicationError, VimError, Maintenance, BarcodeScan, AccountSearch, RequestTimeout }

    public static class StandInTerminal
    {
        public static string SerialNumber { get; set; } = "400123456";

        /// <summary>The card that is presented when the terminal waits for one.</summary>
        public static string CardBrand { get; set; } = "Dankort";
        public static string MaskedPan { get; set; } = "5019********1234";
        public static string CardCountryCode { get; set; } = "208";
        public static bool CardNeedsSignature { get; set; }
        public static decimal CardBalance { get; set; } = 10000m;

        /// <summary>The merchant's password that refunds and reversals ask for.</summary>
        public static string MerchantPassword { get; set; } = "1234";

        /// <summary>How long the terminal waits before the card is presented.</summary>
        public static int CardDelayMilliseconds { get; set; } = 300;

        /// <summary>Raises a device-side event, on a worker thread, to the listeners of the VIM instance initialised last.</summary>
        public static Task RaiseEvent(StandInEvent kind, string text = null)
        {
            var terminal = StandInVim.Current?.Terminal;
            return terminal == null ? Task.CompletedTask : Task.Run(() => terminal.Raise(kind, text));
        }
    }
}
