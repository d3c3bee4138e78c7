/*
 * Holds process-wide static state shared by the input runners and services: the loaded
 * configuration, the ECR transaction ID, window and licence values, and an error-code table.
 * ParseErrorCodes fills the table and GetErrorText reads it. CreateGenerator picks the receipt
 * output generator from Configuration.kvitteringFormat, so Configuration must be assigned before
 * generators are created or runners run.
 */
using System;
using System.Collections.Generic;
using VimNetWork.Output;
using System.Configuration;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.IO.Ports;


namespace VimNetWork
{
    public class ErrorText
    {
        public string Code { get; set; }
        public string TextDanish { get; set; }
        public string TextEnglish { get; set; }
    }
    public static class GlobalVariable
    {
        /// <summary>
        /// Set by the pay runners from each payment, refund or reversal command before the terminal
        /// operation starts.
        /// </summary>
        public static string ECRTransID { get; set; }
      
      
        public static string ParmTransTemp { get; set; }


        public static string ErrorResultText { get; set; }
        public static string LicensResultText { get; set; }
      
       

        public static VIMConfiguration Configuration { get; set; }

        public static string DKTransID = null;
        public static bool AdminMode { get; set; }

        public static int Belob2Terminal { get; set; }
        public static int FormLeft { get; set; }
        public static int FormTop { get; set; }
      

        public static int Licens_Niv_OK { get; set; }
        public static int Licens_Reg_Days { get; set; }

        public static string TerminalSoftwareVer { get; set; }
        public static string VimVersion { get; set; }

        /// <summary>
        /// Starts empty, so GetErrorText answers every code with the unknown-error fallback until
        /// ParseErrorCodes has run.
        /// </summary>
        static Dictionary<string, ErrorText> ErrorCodes = new Dictionary<string, ErrorText>();

        /// <summary>
        /// Replaces the whole table rather than merging into it. Each line is split on ';' into
        /// code, English text and Danish text, so "E01;Declined;Afvist" maps code E01. Lines with
        /// fewer than three fields are skipped, extra fields are ignored, and a repeated code keeps
        /// its last line.
        /// </summary>
        public static void ParseErrorCodes(string[] lines)
        {
            ErrorCodes = new Dictionary<string, ErrorText>();
            
            foreach (var line in lines)
            {
                var parts = line.Split(';');
                if (parts.Length >= 3) // Sørg for at linjen har nok felter
                {
                    var error = new ErrorText
                    {
                        Code = parts[0],
                        TextEnglish = parts[1],
                        TextDanish = parts[2]
                    };
                    ErrorCodes[error.Code] = error;
                }
            }
        }

        /// <summary>
        /// A code not in the table yields a new fallback object carrying that code, and the
        /// fallback is not added to the table.
        /// </summary>
        public static ErrorText GetErrorText(string code)
        {
            if (ErrorCodes.TryGetValue(code, out var error))
            {
                return error;
            }

            return new ErrorText
            {
                Code = code,
                TextEnglish = "Unknown error",
                TextDanish = "Ukendt fejl"
            };
        }
           
        public static IStructuredOutputGenerator CreateGenerator()
        {
           
            // Matching is exact and case-sensitive, so a setting of "txt" reaches the exception
            // below.
            if (GlobalVariable.Configuration.kvitteringFormat.ToString() == "TXT")
            {
                return new TextOutputGenerator();
            }

            if (GlobalVariable.Configuration.kvitteringFormat == "XML")
            {
                return new XmlOutputGenerator();
            }

            // ELMENIA also read as XML
            if (GlobalVariable.Configuration.kvitteringFormat == "ELMENIA")
            {
                return new XmlOutputGenerator();
            }

            if (GlobalVariable.Configuration.kvitteringFormat == "JSON")
            {
                return new JsonOutputGenerator();
            }


            throw new Exception("Ugyldigt format: " + GlobalVariable.Configuration.kvitteringFormat);
        }
    }
}
