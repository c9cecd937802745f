// Example caller of SwdeFileModule: does a caller's part (settings and dictionaries), imports the
// SWDE file named on the command line into a project folder and prints what it made; with
// TYPE ATTRIBUTE TEXT it exports the chosen records to wynik.swd with a report raport.html.
using System;
using System.Collections.Generic;
using System.IO;
using SwdeFileModule;

namespace SwdeFileModule.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly two or five arguments are accepted; any other count prints the usage line
            // and exits with code 1.
            if (args.Length != 2 && args.Length != 5)
            {
                Console.WriteLine("Użycie: Example.exe PLIK.swd FOLDER_PROJEKTU [TYP ATRYBUT TEKST]");
                return 1;
            }
            // These are static settings that the import reads. The dictionary paths are built by
            // plain concatenation, so GeneralDirectory must end with a separator, as BaseDirectory
            // does.
            General.GeneralDirectory = AppDomain.CurrentDomain.BaseDirectory;
            General.PROGRAM_Version = "Przykład 1.0";
            TableType.Dictionary = new ExcelDictionary(General.GeneralDirectory + @"slowniki\slownik_identyfikatorow.xls");
            TableType.ObrebyDictionary = new ExcelDictionary(General.GeneralDirectory + @"slowniki\slownik_obrebow.xls");
            TableType.Relations = new RelationDictionary(General.GeneralDirectory + @"slowniki\relacje.txt");

            // The trailing separator lets every later path be written as dir plus a file name, as
            // in bledy.txt, the layers, wynik.swd and raport.html.
            string dir = Path.GetFullPath(args[1]) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            // The error log is set up in the project folder before the import, so a failed import
            // can point the user at bledy.txt there.
            ErrorContainer.Init(dir);
            BaseProjection projection = new BaseProjection(dir, Path.GetFullPath(args[0]));
            // A null MOutBase marks a failed import; the program then exits with code 2 and builds
            // nothing else.
            if (projection.MOutBase == null)
            {
                Console.WriteLine("Import się nie powiódł, zob. " + dir + "bledy.txt");
                return 2;
            }

            foreach (BaseMirrorTableType mirror in projection.MirrorCollection.Values)
            {
                projection.Command.CommandText = "select Count(*) from [" + mirror.TableName + "]";
                // The reader is closed before the next loop pass, because every count reuses the
                // same projection Command.
                var reader = projection.Command.ExecuteReader();
                reader.Read();
                Console.WriteLine("tabela " + mirror.TableName + ": " + reader.GetValue(0) + " rekordów");
                reader.Close();
            }
            // A layer is listed only when the table names one and its file exists in the project
            // folder.
            foreach (BaseMirrorTableType mirror in projection.MirrorCollection.Values)
                if (mirror.LayerName != null && File.Exists(dir + mirror.LayerName))
                    Console.WriteLine("warstwa " + dir + mirror.LayerName);

            if (args.Length == 5)
            {
                // The records of TYPE whose ATTRIBUTE contains TEXT, with the records they relate to.
                RecordValueSelector selector = new RecordValueSelector(null, args[2], projection);
                // This is a LIKE selector on the chosen attribute of the chosen table. For
                // example, the arguments "G5DZE G5IDD 0001." select parcels whose G5IDD contains
                // "0001.".
                selector.Values.Add(new KeyValuePair<string, FieldSelector>(args[3],
                    new LIKEFieldSelector(projection.MirrorCollection[args[2]].InMemoryTableType.FieldAttributes[args[3]], args[4])));
                // The filter's description is the last three arguments joined by spaces, for
                // example "G5DZE G5IDD 0001.".
                FilterNode node = new FilterNode(projection, "przykład", string.Join(" ", args, 2, 3));
                node.SubFilters.Add(selector);
                RecordsClassifier classifier = new RecordsClassifier(node, "", true);
                // FullAllTables fills the classifier before the export and the report read it, in
                // the same order the tests use.
                classifier.FullAllTables();
                // The source read for the export is plik.swd in the project folder, not the path
                // given on the command line.
                DataBaseOperationProvider.SaveToSwde(dir + "wynik.swd", dir + "plik.swd", projection, classifier);
                classifier.RefreshGenerating().Generate(dir + "raport.html", projection);
                Console.WriteLine("eksport " + dir + "wynik.swd");
                Console.WriteLine("raport " + dir + "raport.html");
            }
            // The projection is disposed before the error log is closed.
            projection.Dispose();
            ErrorContainer.Close();
            return 0;
        }
    }
}
