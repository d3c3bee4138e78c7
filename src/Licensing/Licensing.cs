/*
 * Reads and checks a license status file, and writes a registration report when LoginSucceeded is
 * called. RefreshLicenseFromDisk parses the status file into the shared GlobalVariable license
 * level and day count. RefreshLicenseAndDisplayError calls it and turns the result into a message
 * box and a true/false go-ahead. LoginSucceeded writes the report from
 * GlobalVariable.Configuration and the device serial, then starts the registration helper, and on
 * failure writes the same report marked as not registered. Every file is named by a relative path,
 * so each resolves against the process's current directory.
 */
using System;
using System.Diagnostics;
using System.IO;

using VimNetWork.Output;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;

namespace VimNetWork.Licensing
{
    /// <summary>
    /// Carries the terminal serial number that the report writes as TERMINALNR_DRIFT.
    /// </summary>
    public class DeviceInfo
    {
        public String TerminalSerialNumber { get; set; }
    }
    
    public class LicenseManager
    {
        private bool _licenseCheckCompleted;
        
        /// <summary>
        /// Writes the report, then starts the helper programs, then marks the check completed. If
        /// either step throws, the catch rewrites the same report file with TIDSNR set to a fixed
        /// not-registered text, so a report already written before a failed helper start is
        /// overwritten. An exception from the error write itself is not caught and leaves this
        /// method.
        /// </summary>
        public void LoginSucceeded(DeviceInfo device)
        {
            try
            {
                WriteOutputFile(device);
                LaunchHelperTool();
                _licenseCheckCompleted = true;
            }
            catch 
            {
                WriteOutputErrorFile(device);
            }

        }

        /// <summary>
        /// Sets GlobalVariable.Licens_Niv_OK and Licens_Reg_Days from the status file. Every
        /// failure path sets level 99 and days 0, so callers can treat 99 as an unreadable or
        /// rejected file. These paths are a missing file, no pattern match, a checksum mismatch, or
        /// any parse exception such as a month of 13 or a number too large for int.
        /// </summary>
        public void RefreshLicenseFromDisk()
        {
            try
            {
                String line = File.ReadAllText("OBRAREL2VIM_Registrering_Status.txt");
                line = line.Trim();

                // The pattern is not anchored, so it takes the first NIV/DATO/KODE run anywhere in
                // the trimmed text and ignores whatever surrounds it.
                Regex rx = new Regex(@"NIV: (\d+) DATO: (\d\d\d\d-\d\d-\d\d) KODE: (\d+)");
                Match match = rx.Match(line);
                if (!match.Success) { GlobalVariable.Licens_Niv_OK = 99; GlobalVariable.Licens_Reg_Days = 00; return; };

                int niv = int.Parse(match.Groups[1].Value);
                DateTime rightDate = DateTime.ParseExact(match.Groups[2].Value, "yyyy-MM-dd", CultureInfo.CurrentCulture);
                int numberInFile = int.Parse(match.Groups[3].Value);

                // The expected code is the product of year, month and day, times 25, minus their
                // sum. The KODE value must equal it exactly, or the file is rejected the same way
                // as an unreadable one.
                int test = ((rightDate.Year * rightDate.Month * rightDate.Day) * 25) - (rightDate.Year + rightDate.Month + rightDate.Day);
                if (numberInFile != test) { GlobalVariable.Licens_Niv_OK = 99; GlobalVariable.Licens_Reg_Days = 00; return; };

                GlobalVariable.Licens_Niv_OK = niv;
                // Whole days since the file's date, truncated toward zero by the int cast: 20.9
                // elapsed days gives 20. A date later than now gives zero or a negative count.
                GlobalVariable.Licens_Reg_Days = (int)(DateTime.Now - rightDate).TotalDays;
            }
            catch (Exception)
            {
                GlobalVariable.Licens_Niv_OK = 99;
                GlobalVariable.Licens_Reg_Days = 00;
            }
        }

        /// <summary>
        /// Refreshes from disk and returns true only when the level is neither 9 nor 99 and the day
        /// count is at most 20. Levels 9 and 99 show a message and ask the application to exit. An
        /// age over 20 days shows a warning naming infotext as the command that will not run,
        /// without exiting.
        /// </summary>
        public Boolean RefreshLicenseAndDisplayError(String infotext)
        {
            void ShowMessage(String text)
            {
                // A TopMost form that is never shown is used as the owner, so the message box
                // comes up above other windows.
                var wrapper = new Form() { TopMost = true };
                MessageBox.Show(wrapper, text, "Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            RefreshLicenseFromDisk();

            if (GlobalVariable.Licens_Niv_OK == 9)
            {
                ShowMessage("JALVEREL Licensen er spærret og kan ikke benyttes. \n\n" +
                   "Kode:  " + GlobalVariable.Licens_Niv_OK + "\n\n" +
                   " Fejlen kan bl.a. skyldes manglende registrering. \n\n" +
                   " Kontakt forhandler for hjælp. \n\n" +
                   "Tryk på OK for at afslutte program.");

                // Application.Exit only asks the message loops to close and then returns, so false
                // is still handed back and the caller must not go on with the command.
                Application.Exit();
                return false;
                
            }

            if (GlobalVariable.Licens_Niv_OK == 99)
            {
                ShowMessage("JALVEREL Licensen har fejl i registrering." +
                   " Kode:  " + GlobalVariable.Licens_Niv_OK + "\n\n" +
                   " Fejlen kan bl.a. skyldes følgende.  \n\n" +
                   " Filen OBRAREL2VIM_Registrering_Status.txt er ikke i JALVEREL mappen. Afslut program og start igen.  .\n\n" +
                   "Der er rettet manuelt filen OBRAREL2VIM_Registrering_Status.txt i JALVEREL mappen. Afslut program og start igen.  .\n\n" +
                   "Kontakt forhandler for hjælp. \n\n" +
                   "Tryk på OK for at afslutte program.");

                Application.Exit();
                return false;
            }

            // Reached only for levels other than 9 and 99; exactly 20 days still passes.
            if (GlobalVariable.Licens_Reg_Days > 20)
            {
                ShowMessage("JALVEREL Licensen har ikke været opdateret i " + GlobalVariable.Licens_Reg_Days + " dage.\n\n" +
                   " Programmet OBRAREL2VIM_Registrering.exe skal være installeret mappen med JALVEREL.EXE.  \n\n" +
                   " Der skal foretages en LOGIN på Dankort terminalen en gang i døgnet.\n\n" +
                   "BEMÆRK! Kommando   >>  " + infotext + "  <<  udføres ikke.\n\n" +
                   " Kontakt forhandler for hjælp. " +
                   "Tryk på OK for at fortsætte.");

                return false;
            }
            return true;
        }


        /// <summary>
        /// Always uses TextOutputGenerator, not GlobalVariable.CreateGenerator, so the report is in
        /// the dotted text layout whatever format the other reports use. TIDSNR takes
        /// GlobalVariable.LicensResultText, and File.WriteAllText replaces any earlier report.
        /// </summary>
        private void WriteOutputFile(DeviceInfo deviceInfo)
        {
            var generator = new TextOutputGenerator();  //ALTID

            generator.AddPair("FORHANDLER", GlobalVariable.Configuration.Forhandler);
            generator.AddPair("FORHANDLER_CVRNR", GlobalVariable.Configuration.Forh_CVR_Nummer);
            generator.AddPair("BUTIK", GlobalVariable.Configuration.Firmanavn);
            generator.AddPair("BUTIK_CVRNR", GlobalVariable.Configuration.CVR_Nummer);
            generator.AddPair("CVR_LICENSKODE", GlobalVariable.Configuration.CVR_SNR_Nummer);
            generator.AddPair("TID_LICENSKODE", GlobalVariable.Configuration.TID_SNR_Nummer);
            generator.AddPair("ECR_ID", GlobalVariable.Configuration.OBRAREL_EcrID);
            generator.AddPair("TERMINALNR_REGISTRERET", GlobalVariable.Configuration.Terminal_ID);
            generator.AddPair("TERMINALNR_DRIFT", deviceInfo.TerminalSerialNumber);
            // The timestamp separates every part, down to milliseconds, with underscores.
            generator.AddPair("DATO", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
            generator.AddPair("TIDSNR", GlobalVariable.LicensResultText);
            generator.AddPair("OBRAREL2VIM_VERSION", GlobalConstants.SoftwareVersion);
            generator.AddPair("TERMINAL_SOFTWARE_VER", GlobalVariable.TerminalSoftwareVer);

            var output = generator.GetString();

            File.WriteAllText("OBRAREL2VIM_Registrering.TXT", output);
        }
        
        /// <summary>
        /// Same fields and file as WriteOutputFile except TIDSNR, which is a fixed not-registered
        /// marker instead of LicensResultText.
        /// </summary>
        private void WriteOutputErrorFile(DeviceInfo deviceInfo)
        {
            var generator = new TextOutputGenerator();  //ALTID

            generator.AddPair("FORHANDLER", GlobalVariable.Configuration.Forhandler);
            generator.AddPair("FORHANDLER_CVRNR", GlobalVariable.Configuration.Forh_CVR_Nummer);
            generator.AddPair("BUTIK", GlobalVariable.Configuration.Firmanavn);
            generator.AddPair("BUTIK_CVRNR", GlobalVariable.Configuration.CVR_Nummer);
            generator.AddPair("CVR_LICENSKODE", GlobalVariable.Configuration.CVR_SNR_Nummer);
            generator.AddPair("TID_LICENSKODE", GlobalVariable.Configuration.TID_SNR_Nummer);
            generator.AddPair("ECR_ID", GlobalVariable.Configuration.OBRAREL_EcrID);
            generator.AddPair("TERMINALNR_REGISTRERET", GlobalVariable.Configuration.Terminal_ID);
            generator.AddPair("TERMINALNR_DRIFT", deviceInfo.TerminalSerialNumber);
            generator.AddPair("DATO", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
            generator.AddPair("TIDSNR", "IKKE REGISTRERET");
            generator.AddPair("OBRAREL2VIM_VERSION", GlobalConstants.SoftwareVersion);
            generator.AddPair("TERMINAL_SOFTWARE_VER", GlobalVariable.TerminalSoftwareVer);

            var output = generator.GetString();

            File.WriteAllText("OBRAREL2VIM_Registrering.TXT", output);
        }

        /// <summary>
        /// Starts the registration helper by relative name, then the configured Start_Program when
        /// that is not an empty string. Process.Start throws when a program cannot be started,
        /// which sends LoginSucceeded into its error path.
        /// </summary>
        private void LaunchHelperTool()
        {
            Process.Start(@"OBRAREL2VIM_Registrering.EXE");
            if (GlobalVariable.Configuration.Start_Program != "")
            {
                Process.Start(GlobalVariable.Configuration.Start_Program);
            }
        }
    }
}
