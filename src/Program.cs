/*
 * Starts the application: loads the JSON configuration and the error-code list from the working
 * directory, creates the configured folders, sets admin mode from the first argument, then runs
 * the main form through SingleInstanceApplication. The configuration must be loaded before
 * CreateFolders, which reads its folder paths.
 */
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Forms;

namespace VimNetWork
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            GlobalVariable.Configuration = JsonConvert.DeserializeObject<VIMConfiguration>(File.ReadAllText("JALVEREL.json"));
            GlobalVariable.ParseErrorCodes(File.ReadAllLines("OBRAREL2VIM_Koder.txt"));

            try
            {
                CreateFolders();
            }
            catch (Exception)
            {
                MessageBox.Show(@"Der opstod en fejl under oprettelsen af mapper til input og output. Check at du har skriveadgang til disken.");
                return;
            }

			// True only when the first argument is admin in any letter case, such as ADMIN; with
			// no arguments it is false.
			GlobalVariable.AdminMode = (args.Length > 0 && string.Equals("admin", args[0], System.StringComparison.InvariantCultureIgnoreCase));
			
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var main = new DDBVIM_Main_Form {ShowInTaskbar = true};

            SingleInstanceApplication.Run(main, StartupNextInstanceHandler);
        }

        static void CreateFolders()
        {
            var cfg = GlobalVariable.Configuration;

            var locations = new[]
            {
                cfg.From_pos_map,
                cfg.To_pos_map,
                cfg.nota_arkiv_map,
                cfg.vim_Log_arkiv_map,
                cfg.To_pos_map_info
            };

            foreach (var location in locations)
            {
                // Relative configured paths resolve against the working directory. CreateDirectory
                // leaves existing folders in place, and any exception here reaches the message box
                // in Main, which then exits.
                var fullFolder = Path.Combine(Environment.CurrentDirectory, location);
                Directory.CreateDirectory(fullFolder);
            }
        }

        static void StartupNextInstanceHandler(object sender, StartupNextInstanceEventArgs e)
        {
        }
    }
}
