// Stand-in for the maker's receipt printing program, which JALVEREL starts after each output
// when print_kvittering is "J". There is no printer here: it leaves a line in its own log.
using System;
using System.IO;

static class Program
{
    static void Main()
    {
        File.AppendAllText("OBRAREL2VIM_Print.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Print startet, ingen printer (stand-in)" + Environment.NewLine);
    }
}
