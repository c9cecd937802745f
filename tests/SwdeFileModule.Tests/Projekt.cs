using System;
using System.IO;
using Xunit;

// The library keeps its state in statics (the open SO section, the inserters, the dictionaries).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwdeFileModule.Tests
{
    /// <summary>
    /// Does the caller's part once, as the example program does, and makes project folders.
    /// </summary>
    public static class Projekt
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        static Projekt()
        {
            General.GeneralDirectory = Bin;
            General.PROGRAM_Version = "Testy 1.0";
            TableType.Dictionary = new ExcelDictionary(Bin + @"slowniki\slownik_identyfikatorow.xls");
            TableType.ObrebyDictionary = new ExcelDictionary(Bin + @"slowniki\slownik_obrebow.xls");
            TableType.Relations = new RelationDictionary(Bin + @"slowniki\relacje.txt");
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "swde_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Imports an SWDE text (the shipped example when none is given) into a new folder.
        /// </summary>
        public static BaseProjection Import(string swdeText = null)
        {
            string dir = NewFolder();
            string file = Bin + "przyklad.swd";
            if (swdeText != null)
            {
                file = dir + "../" + Path.GetFileName(dir.TrimEnd(Path.DirectorySeparatorChar)) + ".swd";
                File.WriteAllText(file, swdeText.Replace("\n", "\r\n"), System.Text.Encoding.GetEncoding("ISO-8859-2"));
            }
            ErrorContainer.Init(dir);
            return new BaseProjection(dir, file);
        }

        public static string Sample()
        {
            return File.ReadAllText(Bin + "przyklad.swd", System.Text.Encoding.GetEncoding("ISO-8859-2")).Replace("\r\n", "\n");
        }
    }
}
