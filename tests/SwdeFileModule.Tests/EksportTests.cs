/*
 * These tests import the sample SWDE through Projekt.Import, select the first parcel and let a
 * RecordsClassifier gather the records related to it, either through FullAllTables or through
 * Forwarding. They then export through SaveToSwde and compare the record header lines, the demo
 * markings and the closing line. They also re-import the export and check the HTML report,
 * including after a second refresh. The reasoning tree's choices are saved, read back into a fresh
 * classifier and checked against the export they produce. Each test that builds a second
 * classifier on the same projection calls TideUpTheBase on the first one beforehand.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using Xunit;

namespace SwdeFileModule.Tests
{
    /// <summary>
    /// Jobs 8 to 10: the export with related records, its report, and the saved reasoning choices.
    /// </summary>
    public class EksportTests
    {
        /// <summary>
        /// The filter has a single subfilter: parcels whose G5IDD contains "0001.". In the sample
        /// that is parcel DZ1 only.
        /// </summary>
        static RecordsClassifier FirstParcel(BaseProjection projection)
        {
            FilterNode node = new FilterNode(projection, "eksport", "działka 1");
            node.SubFilters.Add(FiltryTests.Parcels(projection, new LIKEFieldSelector(FiltryTests.Pole(projection, "G5DZE", "G5IDD"), "0001.")));
            return new RecordsClassifier(node, "", true);
        }

        /// <summary>
        /// The file is split on CRLF, so a CRLF after the last line would leave an empty last
        /// entry; the check that the last line is "SWDEX;" therefore also shows that the export
        /// ends without a line break.
        /// </summary>
        static string[] Export(BaseProjection projection, RecordsClassifier classifier)
        {
            string file = projection.MainDir + "wynik.swd";
            DataBaseOperationProvider.SaveToSwde(file, projection.MainDir + "plik.swd", projection, classifier);
            return File.ReadAllText(file, Encoding.GetEncoding("ISO-8859-2")).Split(new[] { "\r\n" }, System.StringSplitOptions.None);
        }

        /// <summary>
        /// A header is the part of a record line before its first ';'. For example,
        /// "RO,,G5DZE,1,DZ1,1;..." gives "RO,,G5DZE,1,DZ1,1".
        /// </summary>
        static string[] Headers(string[] lines)
        {
            return lines.Where(l => l.StartsWith("R")).Select(l => l.Split(';')[0]).ToArray();
        }

        [Fact]
        public void ExportCarriesTheChosenAndRelatedRecordsOnly()
        {
            BaseProjection projection = Projekt.Import();
            RecordsClassifier classifier = FirstParcel(projection);
            classifier.FullAllTables();
            string[] lines = Export(projection, classifier);

            // The expected order is the dictionary records (RD) first, then the two points of the
            // parcel, then the parcel. No other parcel and no building appears.
            Assert.Equal(new[] { "RD,,G5OBR,1,OBR1,1", "RD,,G5JDR,1,JDR1,1", "RP,,G5PKT,1,PKT1,1", "RP,,G5PKT,2,PKT2,1", "RO,,G5DZE,1,DZ1,1" }, Headers(lines));
            Assert.Contains("NS,ZR,Testy 1.0;", lines);
            Assert.DoesNotContain("NS,ZN,Starostwo Powiatowe w Lubinie;", lines);
            Assert.Contains("SO;", lines);
            // Every record line carries the demo mark, some text values are replaced or cut short,
            // and G5NRP keeps its value.
            Assert.All(lines.Where(l => l.StartsWith("R")), l => Assert.Contains("; WERSJA DEMONSTRACYJNA", l));
            Assert.Contains("D,G5NAZ,D,WERSJA DEMONSTRACYJNA - wpis usunięto", lines);
            Assert.Contains("D,G5OFU,D,WERSJA DEM", lines);
            Assert.Contains("D,G5NRP,D,1;", lines);
            Assert.Equal("SWDEX;", lines.Last());

            // A source that ends without its closing lines: the caller hears of it, and what was
            // written so far is in the file.
            string source = File.ReadAllText(projection.MainDir + "plik.swd", Encoding.GetEncoding("ISO-8859-2"));
            // The copy is cut before its last "\r\nSX;", so the source lacks its closing lines.
            File.WriteAllText(projection.MainDir + "urwany.swd", source.Substring(0, source.LastIndexOf("\r\nSX;")), Encoding.GetEncoding("ISO-8859-2"));
            // The missing end surfaces as a NullReferenceException.
            Assert.Throws<System.NullReferenceException>(() => DataBaseOperationProvider.SaveToSwde(projection.MainDir + "urwany_wynik.swd", projection.MainDir + "urwany.swd", projection, classifier));
            // The export written up to that point, including the parcel record, is still on disk.
            Assert.Contains(File.ReadAllLines(projection.MainDir + "urwany_wynik.swd", Encoding.GetEncoding("ISO-8859-2")), l => l.StartsWith("RO,,G5DZE,1,DZ1,1;"));

            // Projekt.Import takes LF-separated text, as the sample edits below show, so the CRLF
            // export is converted before it is imported again.
            BaseProjection again = Projekt.Import(File.ReadAllText(projection.MainDir + "wynik.swd", Encoding.GetEncoding("ISO-8859-2")).Replace("\r\n", "\n"));
            Assert.Equal(new[] { "1DZE", "DZ1" }, ImportTests.Rows(again, "select [_ID],[_IDR] from [G5DZE]").Single());
            Assert.Equal(2, ImportTests.Rows(again, "select * from [G5PKT]").Count);
            again.Dispose();
            projection.Dispose();
        }

        [Fact]
        public void ReportCountsAndAreasOfTheExport()
        {
            BaseProjection projection = Projekt.Import();
            RecordsClassifier classifier = FirstParcel(projection);
            classifier.FullAllTables();
            Export(projection, classifier);
            string file = projection.MainDir + "raport.html";
            classifier.RefreshGenerating().Generate(file, projection);
            string html = File.ReadAllText(file, Encoding.GetEncoding("windows-1250"));
            // The report is read as windows-1250, and each row gives a count followed by further
            // figures. For parcels these are 1 and 9600, then 2 and 12100.
            Assert.Contains("<tr><td><center>Obręby ewidencyjne</center></td><td><center>1</center></td><td><center>&mdash;</center></td><td><center>2</center></td>", html);
            Assert.Contains("<tr><td><center>Punkty graniczne</center></td><td><center>2</center></td>", html);
            Assert.Contains("<tr><td><center>Działki ewidencyjne</center></td><td><center>1</center></td><td><center>9600</center></td><td><center>2</center></td><td><center>12100</center></td></tr>", html);
            Assert.DoesNotContain("Budynki", html);
            // No table whose name starts with Ultimate_Table_2 is left in the database after the
            // report.
            Assert.DoesNotContain(ImportTests.Rows(projection, "select name from sqlite_master"), r => r[0].StartsWith("Ultimate_Table_2"));

            // After a refresh the same classifier exports and reports anew.
            classifier.FullAllTables();
            // The second pass, after a new FullAllTables, must give the same parcel row as the
            // first.
            Export(projection, classifier);
            classifier.RefreshGenerating().Generate(file, projection);
            Assert.Contains("<tr><td><center>Działki ewidencyjne</center></td><td><center>1</center></td><td><center>9600</center></td>", File.ReadAllText(file, Encoding.GetEncoding("windows-1250")));
            projection.Dispose();
        }

        [Fact]
        public void RelationCyclesEndAndEveryRecordFindsItsKey()
        {
            // The edited sample adds a G5ADR address that points to the parcel through G5RDZE,
            // while the parcel points back to it through G5RADR, which forms a cycle. It also
            // blanks the IDR of point 1, giving "RP,,G5PKT,1,,1".
            string swde = Projekt.Sample()
                .Replace("SX;\nST;", "W,G5RADR;Adres\nSX;\nST;")
                .Replace("WE,G5RKRG;\n", "WE,G5RKRG;\nWR,G5RADR;\n")
                .Replace("SX;\nSO;", "T,G5ADR,RD;Adres\nWR,G5RDZE;\nX;\nSX;\nSO;")
                .Replace("RO,,G5DZE,1,DZ1,1;", "RD,,G5ADR,1,ADR1,1;\nWG,G5RDZE,G5DZE,1;\nX;\nRO,,G5DZE,1,DZ1,1;")
                .Replace("WG,G5RKRG,G5PKT,2;", "WG,G5RKRG,G5PKT,2;\nWG,G5RADR,G5ADR,1;")
                .Replace("RP,,G5PKT,1,PKT1,1;", "RP,,G5PKT,1,,1;");
            BaseProjection projection = Projekt.Import(swde);
            string[] expected = { "RD,,G5OBR,1,OBR1,1", "RD,,G5JDR,1,JDR1,1", "RP,,G5PKT,1,,1", "RP,,G5PKT,2,PKT2,1", "RD,,G5ADR,1,ADR1,1", "RO,,G5DZE,1,DZ1,1" };

            RecordsClassifier classifier = FirstParcel(projection);
            classifier.FullAllTables();
            // Even with the cycle, the gathering ends, and the address is exported once, after the
            // points and ahead of the parcel.
            Assert.Equal(expected, Headers(Export(projection, classifier)));

            // The first classifier is tidied before a new one is built on the same projection.
            classifier.TideUpTheBase();
            RecordsClassifier forward = FirstParcel(projection);
            // Walking forward from G5DZE must give exactly the same records as FullAllTables.
            forward.Forwarding("G5DZE");
            Assert.Equal(expected, Headers(Export(projection, forward)));
            projection.Dispose();
        }

        [Fact]
        public void SavedReasoningChoicesFollowRecordsBackward()
        {
            BaseProjection projection = Projekt.Import();
            RecordsClassifier classifier = FirstParcel(projection);
            TableReasoningNode root = classifier.MReasoningNodes.Single();
            // The root's children are listed in this order, and G5JDR appears twice. Only the
            // first child is checked as Forward and selected; G5BUD starts unselected and is
            // reached through G5RDZE.
            Assert.Equal(new[] { "G5JDR", "G5PKT", "G5OBR", "G5BUD", "G5JDR", "G5OGR" }, root.Nodes.Select(n => n.TableName));
            Assert.Equal(new object[] { Reasoning.Forward, true }, new object[] { root.Nodes[0].MReasoning, root.Nodes[0].Selected });
            TableReasoningNode buildings = root.Nodes.Single(n => n.TableName == "G5BUD");
            Assert.False(buildings.Selected);
            Assert.Equal("G5RDZE", buildings.Relation);
            buildings.Selected = true;
            string file = projection.MainDir + "wnioskowanie.bin";
            // The tree is saved with G5BUD switched on.
            new ReasoningNodesSerializer().SerializeObject(file, new ReasoningNodes(classifier.MReasoningNodes));

            classifier.TideUpTheBase();
            RecordsClassifier next = FirstParcel(projection);
            // Adapt copies the saved choices onto the fresh tree: G5BUD becomes selected, and
            // G5OGR stays as it was saved, unselected.
            new ReasoningNodes(next.MReasoningNodes).Adapt(new ReasoningNodesSerializer().DeSerializeObject(file));
            Assert.True(next.MReasoningNodes[0].Nodes.Single(n => n.TableName == "G5BUD").Selected);
            Assert.False(next.MReasoningNodes[0].Nodes.Single(n => n.TableName == "G5OGR").Selected);
            // The file is overwritten with a System.Version, a type from outside the library,
            // which DeSerializeObject must refuse.
            using (Stream stream = File.Create(file))
                new BinaryFormatter().Serialize(stream, new System.Version(1, 0));
            Assert.Throws<SerializationException>(() => new ReasoningNodesSerializer().DeSerializeObject(file));
            // The refused read leaves the adapted choices in place. With G5BUD selected, the
            // export adds building BUD1 and its points 3 and 4 to the first test's five records.
            next.FullAllTables();
            Assert.Equal(new[] { "RD,,G5OBR,1,OBR1,1", "RD,,G5JDR,1,JDR1,1", "RP,,G5PKT,1,PKT1,1", "RP,,G5PKT,2,PKT2,1", "RP,,G5PKT,3,PKT3,1", "RP,,G5PKT,4,PKT4,1",
                "RO,,G5DZE,1,DZ1,1", "RO,,G5BUD,1,BUD1,1" }, Headers(Export(projection, next)));
            projection.Dispose();
        }
    }
}
