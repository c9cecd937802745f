/*
 * Tests of the geo script interpreter, of splitting a location code into territorial units and
 * names, and of running SQL in the background. The script test writes a dictionary XML and a
 * script into a reopened project folder, interprets them, and checks which layer each table lands
 * on and how a building's description is built. The location tests use the sample parcel codes,
 * first alone and then with a projection that supplies precinct names. The last test polls the
 * database until each update sent through QueryExecutionManager shows up.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SwdeFileModule.GeoInterpreterNamespace;
using Xunit;

namespace SwdeFileModule.Tests
{
    /// <summary>
    /// Jobs 11 to 13: the geo layer script, the territorial names of a location code, and the
    /// query run in the background.
    /// </summary>
    public class GeoLokalizacjaTests
    {
        [Fact]
        public void ScriptGivesLayersPatternsAndDescriptions()
        {
            BaseProjection projection = FiltryTests.Reopened();
            string dir = projection.MainDir;
            // The dictionary, read under the name warstwy, maps G5BUD to the layer budynki and
            // opis to the field G5FUZ.
            File.WriteAllText(dir + "warstwy.xml", "<?xml version=\"1.0\"?><o value=\"warstwy\"><o value=\"G5BUD\"><o value=\"budynki\"/></o><o value=\"opis\"><o value=\"G5FUZ\"/></o></o>");
            // Leading spaces before a command are accepted, -default marks dzialki, and PlaceGeo
            // puts G5BUD on its dictionary layer with a description from G5IDB and the opis
            // fields.
            File.WriteAllLines(dir + "skrypt.sgm", new[] {
                "#dictionary 'warstwy' '" + dir + "warstwy.xml'",
                "#create_layer 'dzialki' -default",
                "  #create_layer 'budynki'",
                "PlaceGeo('G5BUD',GetDictionaryValue('warstwy','G5BUD'),GenerateDescription(' ','G5IDB',GetDictionaryValue('warstwy','opis')));" });

            GeoInterpretedRelations relations = GeoInterpreter.InterpreteGeoFile(dir + "skrypt.sgm", dir);

            Assert.Equal(new[] { "budynki", "dzialki" }, relations.LayersNamed.Keys.Where(k => k == "budynki" || k == "dzialki"));
            // LayerCollection.Default is static state, set here by the -default flag.
            Assert.Equal("dzialki", LayerCollection.Default.Key);
            MirrorTableRelationToGeoFile buildings = relations.GetMyMirrorRelationToGeoFile("G5BUD");
            Assert.Same(relations.LayersNamed["budynki"], buildings.MGeoLayer);
            // Layers are created in the directory passed to InterpreteGeoFile, and their dbf files
            // are written there.
            Assert.Equal(dir, buildings.MGeoLayer.Directory);
            Assert.True(File.Exists(dir + "budynki.dbf"));
            // G5DZE has no PlaceGeo line, so it lands on the default layer with no description
            // fields.
            MirrorTableRelationToGeoFile parcels = relations.GetMyMirrorRelationToGeoFile("G5DZE");
            Assert.Same(relations.LayersNamed["dzialki"], parcels.MGeoLayer);
            Assert.Empty(parcels.FieldsComposedInDescription);

            TableRow building = projection.MirrorCollection["G5BUD"].GetTableRows(projection.Command.Connection, new TableCreatorTemplate()).Single();
            // The description joins the two field values with the space given as separator.
            Assert.Equal("1 021101_1.0001.1_BUD", building.GetDescription(buildings));
            projection.Dispose();
        }

        [Fact]
        public void LocationCodeNamesItsUnits()
        {
            // Two-digit voivodeship, county and commune codes (02, 11, 01) come before the
            // underscore, and the precinct 0001 comes after the dot.
            LocationInfoSpliter parcel = new LocationInfoSpliter("021101_1.0001.1");
            Assert.Equal(new[] { "02", "11", "01", "0001" }, new[] { parcel.WOJ_KOD, parcel.POW_KOD, parcel.GM_KOD, parcel.OBR_EW_KOD });
            Assert.Equal(new[] { "DOLNOŚLĄSKIE", "lubiński", "Lubin", "0001" }, new[] { parcel.WOJ_NAME, parcel.POW_NAME, parcel.GM_NAME, parcel.OBR_EW_NAME });
            Assert.Equal("0001", parcel.GetTail());
            Assert.Equal("Województwo: DOLNOŚLĄSKIE(02)\r\nPowiat: lubiński(11)\r\nGmina: Lubin(01)\r\nObręb ewidencyjny: 0001(0001)\r\n", parcel.GetToolTipInfo());

            // GetTail names the deepest unit the code reaches: seven digits stop at the commune,
            // six at the county, with GM_KOD left null.
            Assert.Equal("Lubin", new LocationInfoSpliter("0211011").GetTail());
            LocationInfoSpliter county = new LocationInfoSpliter("021101");
            Assert.Null(county.GM_KOD);
            Assert.Equal("lubiński", county.GetTail());
        }

        [Fact]
        public void PrecinctNameComesFromTheProjectThenTheDictionary()
        {
            BaseProjection projection = FiltryTests.Reopened();
            // Precinct names come from the project's G5OBR rows first (0001), then from the
            // precinct dictionary (0003), and an unknown precinct falls back to its code.
            Assert.Equal("Przylesie", new LocationInfoSpliter(true, projection, "02", "11", "01", "0001").GetTail());
            Assert.Equal("Zalesie Dolne", new LocationInfoSpliter(true, projection, "02", "11", "01", "0003").GetTail());
            Assert.Equal("0004", new LocationInfoSpliter(true, projection, "02", "11", "01", "0004").GetTail());
            Assert.Equal("Ścinawa", new LocationInfoSpliter(true, projection, "02", "11", "04").GetTail());
            Assert.Equal("Nieznane", new LocationInfoSpliter(true, projection).WOJ_KOD);

            LocationInfoSpliter place = new LocationInfoSpliter(true, projection, "02", "11", "01", "0001");
            projection.Command.CommandText = "create table [Lokalizacje] ([_ID] Varchar(60))";
            projection.Command.ExecuteNonQuery();
            // GetAldterSqlText adds the location columns, and GetDefValue and GetValues give
            // matching column and value lists for the eight columns after _ID.
            projection.Command.CommandText = LocationInfoSpliter.GetAldterSqlText("Lokalizacje");
            projection.Command.ExecuteNonQuery();
            projection.Command.CommandText = "insert into [Lokalizacje] ([_ID], " + LocationInfoSpliter.GetDefValue() + ") values ('1DZE', " + place.GetValues() + ")";
            projection.Command.ExecuteNonQuery();
            Assert.Equal(new[] { "1DZE", "02", "11", "01", "0001", "DOLNOŚLĄSKIE", "lubiński", "Lubin", "Przylesie" },
                ImportTests.Rows(projection, "select * from [Lokalizacje]").Single());
            projection.Dispose();
        }

        [Fact]
        public void QueryRunsOnAWorkerThread()
        {
            BaseProjection projection = Projekt.Import();
            // Init needs the connection before ExecuteBeyond; the update runs off the test thread,
            // so the test polls for up to 10 seconds.
            QueryExecutionManager.Init(projection.Command.Connection);
            projection.Command.CommandText = "update [G5DZE] set [G5PEW]=[G5PEW]*2";
            QueryExecutionManager.ExecuteBeyond(projection.Command);
            Stopwatch watch = Stopwatch.StartNew();
            while (ImportTests.Rows(projection, "select [G5PEW] from [G5DZE] where [G5PEW]=19200").Count == 0 && watch.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
            // Doubling gives 9600 to 19200 and 2500 to 5000.
            Assert.Equal(new[] { "19200", "5000" }, ImportTests.Rows(projection, "select [G5PEW] from [G5DZE] order by [_ID]").Select(r => r[0]));

            // More queries than the pool has runners: each runner is taken again and runs again.
            for (int k = 1; k <= 17; k++)
            {
                // Each increment is awaited before the next is sent, so 17 of them take parcel 2
                // to 5000 + 17 = 5017.
                projection.Command.CommandText = "update [G5DZE] set [G5PEW]=[G5PEW]+1 where [_ID]='2DZE'";
                QueryExecutionManager.ExecuteBeyond(projection.Command);
                watch.Restart();
                while (ImportTests.Rows(projection, "select [G5PEW] from [G5DZE] where [G5PEW]=" + (5000 + k)).Count == 0 && watch.ElapsedMilliseconds < 10000)
                    Thread.Sleep(20);
            }
            Assert.Equal("5017", ImportTests.Rows(projection, "select [G5PEW] from [G5DZE] where [_ID]='2DZE'").Single()[0]);
            projection.Dispose();
        }
    }
}
