/*
 * Runs a form as a single-instance Windows Forms application: the first launch shows the form, and
 * later launches raise StartupNextInstance, which goes to the given handler.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows.Forms;
namespace VimNetWork
{    
    class SingleInstanceApplication : WindowsFormsApplicationBase
    {
        private SingleInstanceApplication()
        {
            this.IsSingleInstance = true;
        }
        public static void Run(Form f, StartupNextInstanceEventHandler startupHandler)
        {
            SingleInstanceApplication app = new SingleInstanceApplication();

            app.MainForm = f;
            app.StartupNextInstance += startupHandler;

            app.Run(System.Environment.GetCommandLineArgs());
        }
    }

	
}   
