// Stand-in for the maker's licence registration client, which JALVEREL starts after each login.
// There is no registration server here, so it always refuses: it writes no
// OBRAREL2VIM_Registrering_Status.txt, only a line in its own log.
using System;
using System.IO;

static class Program
{
    static int Main()
    {
        var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Registrering afvist: stand-in uden registreringsserver ("
            + (File.Exists("OBRAREL2VIM_Registrering.TXT") ? "OBRAREL2VIM_Registrering.TXT læst" : "OBRAREL2VIM_Registrering.TXT mangler") + ")";
        File.AppendAllText("OBRAREL2VIM_Registrering.log", line + Environment.NewLine);
        Console.WriteLine(line);
        return 1;
    }
}
