// Stand-in for the Verifone VIM API and the terminal behind it, written from this program's calls:
// what the terminal asks the till to show, print or answer during a request.
using System.Collections.Generic;
using Verifone.Vim.Api.Common;

namespace Verifone.Vim.Api.DeviceRequests.Display
{
    public enum DisplayFormatType { Text }

    public class DisplayText
    {
        public string PlainText { get; set; }
    }

    public class DisplayContent
    {
        public DisplayFormatType Format { get; set; }
        public DisplayText Text { get; set; }
    }

    public class DisplayOutput
    {
        public DisplayOutput(DeviceType deviceType, string text)
        {
            DeviceType = deviceType;
            Content = new DisplayContent { Format = DisplayFormatType.Text, Text = new DisplayText { PlainText = text } };
        }

        public DeviceType DeviceType { get; }
        public DisplayContent Content { get; }
    }

    public class DisplayRequestData
    {
        public List<DisplayOutput> DisplayOutput { get; } = new List<DisplayOutput>();
    }
}

namespace Verifone.Vim.Api.DeviceRequests.Input
{
    using Verifone.Vim.Api.DeviceRequests.Display;

    public enum InputRequestType { ContinueCancel, ApprovalAccepted, Password }

    public class InputRequestData
    {
        public InputRequestType InputType { get; set; }
        public DeviceType DeviceType { get; set; }
        public string DefaultInputString { get; set; } = "";
        public int TimeoutInSeconds { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public DisplayOutput DisplayOutput { get; set; }
    }

    public class InputRequestAbortedData
    {
        public InputRequestType InputType { get; set; }
        public string Reason { get; set; }

        public override string ToString() => "Input request " + InputType + " aborted: " + Reason;
    }

    public interface IInputReceiver
    {
        void InputText(string text);
        void InputConfirmation(ConfirmType confirm);
        void InputCancel();
    }
}

namespace Verifone.Vim.Api.DeviceRequests.Print
{
    public enum PrintFormatType { Text, FORMATTED_TEXT }

    public class PrintText
    {
        public string PlainText { get; set; }
    }

    public class PrintContent
    {
        public PrintFormatType Format { get; set; }
        public PrintText Text { get; set; }
    }

    public class PrintRequestData
    {
        public DocumentType DocumentType { get; set; }
        public bool SignatureRequired { get; set; }
        public PrintContent Content { get; set; }
    }

    public interface IPrintReceiver
    {
        void PrintSuccess();
    }
}
