/*
 * Holds the program's settings as they are read from JSON with Newtonsoft.Json. Each property's
 * JsonProperty attribute names the key it is read from and written to. Renaming a C# property
 * therefore leaves the file format unchanged, while editing an attribute string changes it. All
 * properties are strings except Top, Left, Delay_msek and Minimize_Delay_msek, which are int, and
 * CommandlineSplit, which is char.
 */
namespace VimNetWork
{
	/// <summary>
	/// A plain data holder with public setters that checks no values, so the code that reads it
	/// must handle ranges and formats.
	/// </summary>
	public class VIMConfiguration
    {
        /// <summary>
        /// When a key is missing from the JSON, its string property stays null and its int property
        /// stays 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("terminal_id")]
        public string Terminal_ID { get; set; }

        [Newtonsoft.Json.JsonProperty("firmanavn")]
        public string Firmanavn { get; set; }

        [Newtonsoft.Json.JsonProperty("cvr_nummer")]
        public string CVR_Nummer { get; set; }

        [Newtonsoft.Json.JsonProperty("forhandler")]
        public string Forhandler { get; set; }

        [Newtonsoft.Json.JsonProperty("forh_cvr_nummer")]
        public string Forh_CVR_Nummer { get; set; }

        [Newtonsoft.Json.JsonProperty("cvr_snr_nummer")]
        public string CVR_SNR_Nummer { get; set; }

        [Newtonsoft.Json.JsonProperty("tid_snr_nummer")]
        public string TID_SNR_Nummer { get; set; }

        [Newtonsoft.Json.JsonProperty("password")]
        public string Password { get; set; }


        /// <summary>
        /// Used as the ECR id in every request that VIMAdmin, VIMGetCardInfo, VIMLogout and
        /// VIMReconciliation build.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("obrarel_ecrid")]
        public string OBRAREL_EcrID { get; set; }

        [Newtonsoft.Json.JsonProperty("obrarel_ecridsnr")]
        public string OBRAREL_EcrIDSnr { get; set; }

        [Newtonsoft.Json.JsonProperty("auto_Login")]
        public string Auto_Login { get; set; }

        [Newtonsoft.Json.JsonProperty("from_pos_map")]
        public string From_pos_map { get; set; }
        [Newtonsoft.Json.JsonProperty("from_pos_file")]
        public string From_pos_file { get; set; }

        [Newtonsoft.Json.JsonProperty("to_pos_map")]
        public string To_pos_map { get; set; }
        [Newtonsoft.Json.JsonProperty("to_pos_file_us")]
        public string To_pos_file_us { get; set; }
        [Newtonsoft.Json.JsonProperty("to_pos_file_ms")]
        public string To_pos_file_ms { get; set; }
        [Newtonsoft.Json.JsonProperty("to_pos_file_status")]
        public string To_pos_file_status { get; set; }
        [Newtonsoft.Json.JsonProperty("to_pos_map_info")]
        public string To_pos_map_info { get; set; }

        [Newtonsoft.Json.JsonProperty("nota_arkiv_map")]
        public string nota_arkiv_map { get; set; }

        /// <summary>
        /// The C# name differs from its key in case (vim_Log versus vim_log); the attribute key is
        /// the one that serialization writes.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("vim_log_arkiv_map")]
        public string vim_Log_arkiv_map { get; set; }


        [Newtonsoft.Json.JsonProperty("color_frame")]
        public string Color_Frame { get; set; }

        [Newtonsoft.Json.JsonProperty("color_back")]
        public string Color_Back { get; set; }

        [Newtonsoft.Json.JsonProperty("color_text")]
        public string Color_Text { get; set; }

        [Newtonsoft.Json.JsonProperty("top")]
        public int Top { get; set; }
        [Newtonsoft.Json.JsonProperty("left")]
        public int Left { get; set; }


        /// <summary>
        /// VIMLogout sleeps this many milliseconds before it reports a successful logout. A value
        /// of 0 gives no pause, -1 makes Thread.Sleep wait forever, and any other negative value
        /// makes it throw ArgumentOutOfRangeException.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("delay_msek")]
        public int Delay_msek { get; set; }

        [Newtonsoft.Json.JsonProperty("commandlineSplit")]
        public char CommandlineSplit { get; set; }

        [Newtonsoft.Json.JsonProperty("kvitteringFormat")]
        public string kvitteringFormat { get; set; }

        [Newtonsoft.Json.JsonProperty("minimize_delay_msek")]
        public int Minimize_Delay_msek { get; set; }

        [Newtonsoft.Json.JsonProperty("print_kvittering")]
        public string Print_Kvittering { get; set; }

        [Newtonsoft.Json.JsonProperty("fejl_status_info")]
        public string Fejl_Status_Info { get; set; }

        [Newtonsoft.Json.JsonProperty("card_status_info")]
        public string Card_Status_Info { get; set; }

        [Newtonsoft.Json.JsonProperty("skjul_info_popup")]
        public string Skjul_Info_Popup { get; set; }

        [Newtonsoft.Json.JsonProperty("dan_infofil")]
        public string Dan_InfoFil { get; set; }

        [Newtonsoft.Json.JsonProperty("dan_infofil_lbnr")]
        public string Dan_InfoFil_LbNr { get; set; }

        [Newtonsoft.Json.JsonProperty("dan_LogFil")]
        public string Dan_LogFil { get; set; }

        [Newtonsoft.Json.JsonProperty("auto_Login_Reboot")]
        public string Auto_Login_Reboot { get; set; }

        [Newtonsoft.Json.JsonProperty("start_Program")]
        public string Start_Program { get; set; }

        [Newtonsoft.Json.JsonProperty("kvittering_CRLF")]
        public string Kvittering_CRLF { get; set; }

        [Newtonsoft.Json.JsonProperty("log_CMD_MS")]
        public string Log_CMD_MS { get; set; }

        [Newtonsoft.Json.JsonProperty("minimize2Tray")]
        public string Minimize2Tray { get; set; }



    }
}
