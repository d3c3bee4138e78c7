/*
 * Defines what the terminal code needs from the main window: status text, output display, window
 * restore and minimize, and exit.
 */
namespace VimNetWork
{
    public interface IMainForm
    {
        void RestoreProgramWindow();

        void SetStatus(string text);

        void ClearOutput();

        void SetOutput(string text, string CMDTXT, string CMDDATA);

        void MinimizeIfNeeded();

        void ExitApplication();
    }
}
