/*
 * Holds the company name, product name and product version string as compile-time constants.
 */
using System;
using System.Text;

namespace VimNetWork
{
    public static class GlobalConstants
    {
        public const string OBRAREL_DATA = "OBRAREL DATA ApS";
        public const string SoftwareName = "OBRAREL2VIM Integration";
        public const string SoftwareVersion = "1.15 #01.12";
    }
}
