// Example caller of SwdeFileModule: does a caller's part (settings and dictionaries), imports the
// SWDE file named on the command line into a project folder and prints what it made.
using System;
using System.IO;
using SwdeFileModule;

namespace SwdeFileModule.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 5)
            {
                Console.WriteLine("Użycie: Example.exe PLIK.swd FOLDER_PROJEKTU [TYP ATRYBUT TEKST]");
                return 1;
            }
            General.GeneralDirectory = AppDomain.CurrentDomain.BaseDirectory;
            General.PROGRAM_Version = "Przykład 1.0";
            TableType.Dictionary = new ExcelDictionary(General.GeneralDirectory + @"slowniki\slownik_identyfikatorow.xls");
            TableType.ObrebyDictionary = new ExcelDictionary(General.GeneralDirectory + @"slowniki\slownik_obrebow.xls");
            TableType.Relations = new RelationDictionary(General.GeneralDirectory + @"slowniki\relacje.txt");

            string dir = Path.GetFullPath(args[1]) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            ErrorContainer.Init(dir);
            BaseProjection projection = new BaseProjection(dir, Path.GetFullPath(args[0]));
            if (projection.MOutBase == null)
            {
                Console.WriteLine("Import się nie powiódł, zob. " + dir + "bledy.txt");
                return 2;
            }

            foreach (BaseMirrorTableType mirror in projection.MirrorCollection.Values)
            {
                projection.Command.CommandText = "select Count(*) from [" + mirror.TableName + "]";
                var reader = projection.Command.ExecuteReader();
                reader.Read();
                Console.WriteLine("tabela " + mirror.TableName + ": " + reader.GetValue(0) + " rekordów");
                reader.Close();
            }
            foreach (BaseMirrorTableType mirror in projection.MirrorCollection.Values)
                if (mirror.LayerName != null && File.Exists(dir + mirror.LayerName))
                    Console.WriteLine("warstwa " + dir + mirror.LayerName);
            projection.Dispose();
            ErrorContainer.Close();
            return 0;
        }
    }
}
