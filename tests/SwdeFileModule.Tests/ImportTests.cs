/*
 * Tests of importing the sample SWDE data into a project folder: the SQLite tables with their
 * _MultiAttributes and _MultiRelations side tables, the saved configuration, the shapefile layers,
 * the dictionaries and the error log. Most tests call Projekt.Import, some on a sample edited with
 * string Replace to add unusual records, then inspect the folder through Rows and the
 * NetTopologySuite shapefile reader.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace SwdeFileModule.Tests
{
    /// <summary>
    /// Jobs 1, 2 and 14: the import into a project folder, its layers and the error log.
    /// </summary>
    public class ImportTests
    {
        /// <summary>
        /// Every value is turned to text with ToString, so numbers come back as strings and NULL as
        /// an empty string; the reader is closed so the shared command can run the next query.
        /// </summary>
        public static List<string[]> Rows(BaseProjection projection, string sql)
        {
            projection.Command.CommandText = sql;
            var reader = projection.Command.ExecuteReader();
            List<string[]> rows = new List<string[]>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i).ToString()).ToArray());
            reader.Close();
            return rows;
        }

        [Fact]
        public void ImportMakesTablesSideTablesConfigurationAndLayers()
        {
            BaseProjection projection = Projekt.Import();
            string dir = projection.MainDir;

            // Mirror keys come back sorted by table code.
            Assert.Equal(new[] { "G5BUD", "G5DZE", "G5JDR", "G5OBR", "G5OGR", "G5PKT" }, projection.MirrorCollection.Keys);
            // G5DZE columns in order: _ID, _IDR, G5IDD, G5PEW, then the values of the single
            // relations G5RJDR and G5ROBR.
            Assert.Equal(new[] { "1DZE|DZ1|021101_1.0001.1|9600|JDR1|1OBR", "2DZE|DZ2|021101_1.0002.2|2500|JDR2|2OBR" },
                Rows(projection, "select * from [G5DZE]").Select(r => string.Join("|", r)));
            Assert.Equal(5, Rows(projection, "select * from [G5PKT]").Count);
            // A multi-valued attribute gets one side-table row per value, in file order, so R and
            // Bz for 1DZE.
            Assert.Equal(new[] { "1DZE|G5OFU|R", "1DZE|G5OFU|Bz", "2DZE|G5OFU|Ls" },
                Rows(projection, "select [ID],[Attribute],[Value] from [G5DZE_MultiAttributes] where [Attribute]='G5OFU'").Select(r => string.Join("|", r)));
            // A relation with several targets keeps one row per target, with the target table
            // name.
            Assert.Equal(new[] { "1DZE|G5RKRG|G5PKT|1PKT", "1DZE|G5RKRG|G5PKT|2PKT" },
                Rows(projection, "select [ID],[Relation],[ApplicationName],[ID_Relation] from [G5DZE_MultiRelations]").Select(r => string.Join("|", r)));
            Assert.Contains(new[] { "1BUD", "KRA_POINT", "G5PKT", "PKT4" },
                Rows(projection, "select [ID],[Relation],[ApplicationName],[ID_Relation] from [G5BUD_MultiRelations]"));

            // The configuration saved at import lists the same tables and each layer's shapefile
            // name.
            OutBase saved = new Serializer().DeSerializeObject(dir + "konfiguracja.cfg");
            Assert.Equal(projection.MirrorCollection.Keys, saved.Mirrors.Keys);
            Assert.Equal("Dzialki_AFT.shp", saved.Mirrors["G5DZE"].LayerName);
            // A file holding another serialized type must make DeSerializeObject throw
            // SerializationException.
            using (Stream stream = File.Create(dir + "obcy.cfg"))
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new System.Version(1, 0));
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => new Serializer().DeSerializeObject(dir + "obcy.cfg"));

            // Area layers use the _AFT suffix, and the shx index is written beside the shp.
            Feature[] parcels = Shapefile.ReadAllFeatures(dir + "Dzialki_AFT.shp", null);
            Assert.True(File.Exists(dir + "Dzialki_AFT.shx"));
            Assert.Equal(new[] { "1DZE/DZ1", "2DZE/DZ2" }, parcels.Select(f => f.Attributes["ID"] + "/" + f.Attributes["IDR"]));
            // The areas 9600 and 2500 equal the G5PEW values of the two parcels.
            Assert.Equal(9600, parcels[0].Geometry.Area, 3);
            Assert.Equal(2500, parcels[1].Geometry.Area, 3);
            Feature building = Shapefile.ReadAllFeatures(dir + "Budynki_AFT.shp", null).Single();
            Assert.Equal(10000, building.Geometry.Area, 3);
            // No point layer file is expected, and the error log is the only text file left.
            Assert.False(File.Exists(dir + "Punkty_PFT.shp"));
            Assert.Equal(new[] { "bledy.txt" }, Directory.GetFiles(dir, "*.txt").Select(Path.GetFileName));
            projection.Dispose();
        }

        [Fact]
        public void UncommonRecordsKeepTheirRowsRelationsAndGeometry()
        {
            // The edits add a relation name G5RXXX, a second G5NAZ for the first precinct, an
            // extra point reference, a 10 by 10 ring for parcel 1, an empty WL target, and points
            // as P,R references.
            string swde = Projekt.Sample()
                .Replace("WE,G5RKRG;\n", "WE,G5RKRG;\nWE,G5RXXX;\n")
                .Replace("D,G5NAZ,D,Przylesie;\n", "D,G5NAZ,D,Przylesie;\nD,G5NAZ,D,Przylesie Dolne;\n")
                .Replace("K,-;\n", "K,-;\nP,P,G5PKT,9;\n")
                .Replace("D,G5IDD,D,021101_1.0001.1;", "GL;\nK,+;\nP,G,5700300.00,5400000.00;\nP,G,5700300.00,5400010.00;\nP,G,5700310.00,5400010.00;\nP,G,5700310.00,5400000.00;\nPZ;\nLZ;\nD,G5IDD,D,021101_1.0001.1;")
                .Replace("WL,G5RJDR,JDR2;", "WL,G5RJDR,;")
                .Replace("P,P,G5PKT,1;\nP,P,G5PKT,2;\nP,P,G5PKT,3;", "P,R,PKT1;\nP,R,PKT2;\nP,R,PKT3;");
            BaseProjection projection = Projekt.Import(swde);

            // Both precincts still load, and the second name value goes to G5OBR_MultiAttributes.
            Assert.Equal(new[] { "1OBR", "2OBR" }, Rows(projection, "select [_ID] from [G5OBR] order by [_ID]").Select(r => r[0]));
            Assert.Equal(new[] { "1OBR", "G5NAZ", "Przylesie Dolne" }, Rows(projection, "select [ID],[Attribute],[Value] from [G5OBR_MultiAttributes]").Single());
            Assert.Equal(new[] { "1DZE", "2DZE" }, Rows(projection, "select [_ID] from [G5DZE] order by [_ID]").Select(r => r[0]));
            Assert.Equal(new[] { "G5PKT" }, projection.MirrorCollection["G5BUD"].InMemoryTableType.FieldElements["KRA_POINT"].MultiRelations.Keys);
            Feature[] parcels = Shapefile.ReadAllFeatures(projection.MainDir + "Dzialki_AFT.shp", null);
            // The added ring gives parcel 1 9600 + 100 = 9700, while parcel 2 keeps 2500 and the
            // building keeps 10000.
            Assert.Equal(new[] { "1DZE 9700", "2DZE 2500" }, parcels.Select(f => f.Attributes["ID"] + " " + System.Math.Round(f.Geometry.Area, 3)).OrderBy(a => a));
            Assert.Equal(10000, Shapefile.ReadAllFeatures(projection.MainDir + "Budynki_AFT.shp", null).Single().Geometry.Area, 3);
            projection.Dispose();
        }

        [Fact]
        public void LinesReachALayerWhenTheCallerAsks()
        {
            // CREATE_LINE is static, so finally resets it to keep other tests from writing line
            // layers.
            GeoLayer.CREATE_LINE = true;
            try
            {
                BaseProjection projection = Projekt.Import();
                // The G5OGR line layer uses the _LFT suffix; its single line has 3 points and a
                // length of 100.
                Geometry line = Shapefile.ReadAllGeometries(projection.MainDir + "G5OGR_LFT.shp", null).Single();
                Assert.Equal(3, line.NumPoints);
                Assert.Equal(100, line.Length, 3);
                projection.Dispose();
            }
            finally
            {
                GeoLayer.CREATE_LINE = false;
            }
        }

        [Fact]
        public void FieldsAndTypesMetOnlyInSOGoToSideTables()
        {
            BaseProjection projection = Projekt.Import();
            TableType jdr = projection.MirrorCollection["G5JDR"].InMemoryTableType;
            // G5UWG goes to the side table, not to a G5JDR column.
            Assert.True(jdr.FieldAttributes["G5UWG"].MultiAttribute);
            Assert.Equal(new[] { "1JDR", "G5UWG", "jednostka do eksportu" },
                Rows(projection, "select [ID],[Attribute],[Value] from [G5JDR_MultiAttributes]").Single());

            BaseMirrorTableType ogr = projection.MirrorCollection["G5OGR"];
            // G5OGR has base type RL, its G5ZRD value goes to the attribute side table, and G5RDZE
            // becomes a multi-relation to G5DZE.
            Assert.Equal(BaseType.RL, ogr.InMemoryTableType.MBaseType);
            Assert.Equal(new[] { "1OGR", "OGR1" }, Rows(projection, "select [_ID],[_IDR] from [G5OGR]").Single());
            Assert.Equal(new[] { "G5ZRD", "1" }, Rows(projection, "select [Attribute],[Value] from [G5OGR_MultiAttributes]").Single());
            Assert.Equal(new[] { "G5RDZE", "G5DZE", "2DZE" }, Rows(projection, "select [Relation],[ApplicationName],[ID_Relation] from [G5OGR_MultiRelations]").Single());
            Assert.Equal(new[] { "G5DZE" }, ogr.InMemoryTableType.FieldElements["G5RDZE"].MultiRelations.Keys);
            projection.Dispose();
        }

        [Fact]
        public void StagedRowsAreLoadedIntoTheirTable()
        {
            BaseProjection projection = Projekt.Import();
            // Rows are staged as comma-separated lines in the given field order;
            // BulkInsertAndCleanUp loads them and deletes the staging text file named after the
            // table.
            FileDataBaseInserter inserter = new FileDataBaseInserter(projection.MainDir, "G5OBR_MultiRelations", "ID,IDR,Relation,ApplicationName,ID_Relation");
            inserter.Insert("1OBR,OBR1,G5RJDR,G5JDR,1JDR");
            inserter.Insert("2OBR,OBR2,G5RJDR,,JDR2");
            inserter.BulkInsertAndCleanUp(projection.Command);
            Assert.Equal(new[] { "1OBR|G5JDR|1JDR", "2OBR||JDR2" },
                Rows(projection, "select [ID],[ApplicationName],[ID_Relation] from [G5OBR_MultiRelations]").Select(r => string.Join("|", r)));
            Assert.False(File.Exists(projection.MainDir + "G5OBR_MultiRelations.txt"));
            projection.Dispose();
        }

        [Fact]
        public void NewSingleFieldsAreAddedToTheTable()
        {
            BaseProjection projection = Projekt.Import();
            BaseMirrorTableType mirror = projection.MirrorCollection["G5OBR"];
            // The fields exist only in memory until AddNewFields adds the columns, with inserters
            // created before it and destroyed after it.
            mirror.InMemoryTableType.FieldAttributes.Add("G5DOP", new FieldAttribute { MAttribute = new Attribute { Name = "G5DOP", MAttributeType = AttributeType.Varchar } });
            mirror.InMemoryTableType.FieldAttributes.Add("G5PEW", new FieldAttribute { MAttribute = new Attribute { Name = "G5PEW", MAttributeType = AttributeType.DOUBLE } });
            DataBaseOperationProvider.CreateNewInserters(projection.MainDir);
            mirror.InMemoryTableType.AddNewFields(projection.Command.Connection, mirror, new TableCreatorTemplate());

            // Under CommentName naming, the table takes its comment, with spaces turned to
            // underscores and the comma to a hyphen: Klasouzytki_w_dzialce-_nr_2.
            TableCreatorTemplate comments = new TableCreatorTemplate { MTableNaming = TableNaming.CommentName };
            TableType named = new TableType("") { Name = "G5KLU", CommentName = "Klasouzytki w dzialce, nr 2" };
            named.AddIdentificationFields(comments);
            BaseMirrorTableType namedMirror = named.CreateTableOn(projection.Command.Connection, comments);
            named.FieldAttributes.Add("G5OFU", new FieldAttribute { MAttribute = new Attribute { Name = "G5OFU", MAttributeType = AttributeType.Varchar } });
            named.AddNewFields(projection.Command.Connection, namedMirror, comments);
            Assert.Contains("G5OFU", Rows(projection, "select name from pragma_table_info('Klasouzytki_w_dzialce-_nr_2')").Select(r => r[0]));
            DataBaseOperationProvider.DestroyInserters();
            // The update succeeds only if both new columns exist, and 1.5 reads back from the
            // DOUBLE column.
            projection.Command.CommandText = "update [G5OBR] set [G5DOP]='opis', [G5PEW]=1.5";
            projection.Command.ExecuteNonQuery();
            Assert.Equal(new[] { "opis", "1.5" }, Rows(projection, "select [G5DOP],[G5PEW] from [G5OBR]")[0]);
            Assert.Equal("G5PEW", mirror.BaseFields["G5PEW"]);
            projection.Dispose();
        }

        [Fact]
        public void DictionariesReadTheirSheets()
        {
            // Groups are keyed by table plus field code; KVList nests down to KValue leaves, two
            // levels for mieszkalny and three for gospodarczy.
            SortedList<string, AttributeValueGrouped> groups = new GroupsClass(Projekt.Bin + @"slowniki\slownik_wartosci_pol.xls").GetGroups();
            KGroup building = groups["G5BUDG5FUZ"].MGroup;
            Assert.Equal("mieszkalny", ((KValue)building.KVList["Budynki mieszkalne"].KVList["1"]).Value);
            Assert.Equal("gospodarczy", ((KValue)building.KVList["Budynki niemieszkalne"].KVList["gospodarcze"].KVList["2"]).Value);

            TableFieldDictionary names = new TableFieldReader(Projekt.Bin + @"slowniki\slownik_tabel_i_pol.xls").GetTableFieldDictionary();
            Assert.Equal("Działki ewidencyjne", names.GetTable("G5DZE"));
            Assert.Equal("Powierzchnia ewidencyjna", names.GetAttributeName("G5DZE", "G5PEW"));
            // An unknown table code comes back unchanged.
            Assert.Equal("G5XXX", names.GetTable("G5XXX"));

            // Static dictionaries give a table's identifier field and precinct names by four
            // codes, and an empty string when nothing is listed.
            Assert.Equal("G5IDD", TableType.Dictionary.GetValue("G5DZE"));
            Assert.Equal("", TableType.Dictionary.GetValue("G5OBR"));
            Assert.Equal("Zalesie Dolne", TableType.ObrebyDictionary.GetValue("02", "11", "01", "0003"));
            Assert.Equal("", TableType.ObrebyDictionary.GetValue("02", "11", "02", "0002"));
        }

        [Fact]
        public void ErrorsOfTheImportGoToTheProjectLog()
        {
            // The changed G5IDD starts with 99, which the location splitting is expected to report
            // in the log.
            string swde = Projekt.Sample().Replace("D,G5IDD,D,021101_1.0002.2;", "D,G5IDD,D,991101_1.0002.2;");
            BaseProjection projection = Projekt.Import(swde);
            // The log is read only after ErrorContainer.Close, as ISO-8859-2 text.
            ErrorContainer.Close();
            string log = File.ReadAllText(projection.MainDir + "bledy.txt", System.Text.Encoding.GetEncoding("ISO-8859-2"));
            Assert.StartsWith("Raport błędów", log);
            Assert.Contains("LocationInfoSpliter", log);
            Assert.Contains("991101_1.0002.2", log);
            // The error is logged, and both parcels are still imported.
            Assert.Equal(2, Rows(projection, "select * from [G5DZE]").Count);
            projection.Dispose();
        }
    }
}
