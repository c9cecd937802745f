/*
 * Unit tests for parsing and formatting rules that need no database or imported project. They
 * cover SQL literals built from attribute values, WHERE fragments built by field selectors, and
 * recognising SWDE line kinds. They also cover coordinate reading, compression round trips, the
 * XML option tree and geo script commands. Each test builds its inputs in memory or in a temporary
 * file. The one that flips the static coordinate-order flag restores it, since tests in this
 * assembly run one at a time over shared statics.
 */
using System.Collections.Generic;
using System.IO;
using SwdeFileModule.GeoInterpreterNamespace;
using Xunit;

namespace SwdeFileModule.Tests
{
    /// <summary>
    /// Rules that need no database: SQL values, selector conditions, line kinds, positions, the
    /// geo script reader, compression and the option tree.
    /// </summary>
    public class RegulyTests
    {
        /// <summary>
        /// Sets only the name and the type, which is all the selector tests need: the name becomes
        /// the bracketed column and the type decides whether values are quoted.
        /// </summary>
        static FieldAttribute Pole(string name, AttributeType type)
        {
            return new FieldAttribute { MAttribute = new Attribute { Name = name, MAttributeType = type } };
        }

        [Fact]
        public void AttributeLineAndSqlValues()
        {
            // The length slot after FL is empty, so the expected Length is the integer value of
            // AttributeType.DOUBLE; with ZN,30 below it is 30.
            Attribute a = new Attribute("B,G5PEW,FL,;Powierzchnia ewidencyjna");
            Assert.Equal(AttributeType.DOUBLE, a.MAttributeType);
            Assert.Equal((int)AttributeType.DOUBLE, a.Length);
            Assert.Equal("Powierzchnia ewidencyjna", a.Comment);
            Assert.Equal("12.5", a.ModulateSqlValue("12.5"));
            // A numeric column gets a value only when the whole text is a number; text with other
            // characters, or empty text, gives the SQL literal null.
            Assert.Equal("null", a.ModulateSqlValue("1;drop table x"));
            Assert.Equal("null", a.ModulateSqlValue(""));

            Attribute v = new Attribute("B,G5IDD,ZN,30;Identyfikator");
            Assert.Equal(30, v.Length);
            // Attribute drops a single quote from text, giving 'OBrien', while Relation doubles
            // it, giving 'O''Brien'; both behaviours are pinned here.
            Assert.Equal("'OBrien'", v.ModulateSqlValue("O'Brien"));
            Assert.Equal("null", v.ModulateSqlValue(""));
            // A DATE attribute is expected to produce null for this value.
            Assert.Equal("null", new Attribute { MAttributeType = AttributeType.DATE }.ModulateSqlValue("20261201"));

            Relation r = new Relation("W,G5RDZE;Działka");
            Assert.Equal("G5RDZE", r.Name);
            Assert.Equal("'O''Brien'", r.ModulateSqlValue("O'Brien", new TableCreatorTemplate()));
        }

        [Fact]
        public void FieldSelectorConditions()
        {
            FieldAttribute tekst = Pole("G5OFU", AttributeType.Varchar);
            FieldAttribute liczba = Pole("G5PEW", AttributeType.DOUBLE);
            // For text fields each item is quoted; for the numeric field an item that is not a
            // number, such as "x y", becomes null inside the list.
            Assert.Equal("([G5OFU] in ('R','Ls'))", new INFieldSelector(tekst, new List<string> { "R", "Ls" }).GetChecker());
            Assert.Equal("([G5PEW] in (10,null))", new INFieldSelector(liczba, new List<string> { "10", "x y" }).GetChecker());
            Assert.Equal("([G5OFU] LIKE '%Ls%')", new LIKEFieldSelector(tekst, "Ls").GetChecker());
            // When the pattern contains $wartość it is replaced by the bracketed field name and
            // used as written; otherwise text fields get LIKE '%…%' and numeric fields get "="
            // followed by the value.
            Assert.Equal("([G5OFU]<>'R')", new LIKEFieldSelector(tekst, "$wartość<>'R'").GetChecker());
            Assert.Equal("([G5PEW]>100)", new LIKEFieldSelector(liczba, "$wartość>100").GetChecker());
            Assert.Equal("([G5PEW] =2500)", new LIKEFieldSelector(liczba, "2500").GetChecker());

            TercFieldSelector terc = new TercFieldSelector { MFieldAttribute = Pole("G5IDD", AttributeType.Varchar) };
            // The key picks how many leading characters Mid compares: key 0 gives Mid(...,1,2) and
            // key 2 gives Mid(...,1,6). The quote in 02'11 is doubled, and the parts are joined
            // with or.
            terc.TerValues.Add(new KeyValuePair<int, string>(0, "02"));
            terc.TerValues.Add(new KeyValuePair<int, string>(2, "02'11"));
            Assert.Equal("( Mid([G5IDD],1,2)='02'  or  Mid([G5IDD],1,6)='02''11' )", terc.GetChecker());
        }

        [Fact]
        public void DelimiterLineKinds()
        {
            DelimiterSwde2_0 d = new DelimiterSwde2_0();
            Assert.True(d.IsFileBeginning("SWDE.w.2.00.(C) GUGiK 2000;"));
            Assert.True(d.IsFileEnd("SWDEXC;"));
            // Only SWDEXC; ends a file; the shorter SWDEX; does not.
            Assert.False(d.IsFileEnd("SWDEX;"));
            Assert.True(d.IsIrrelevantLine(" \t"));
            Assert.True(d.IsIrrelevantLine("C; komentarz"));
            Assert.True(d.IsRecordEnd("X;"));
            Assert.True(d.IsSectionEnd("SX;"));
            Assert.True(d.IsAttributeDefinition("B,G5IDD,ZN,30;"));
            Assert.True(d.IsRelationDefinition("W,G5RDZE;"));
            Assert.True(d.IsMultiAttributeMark("TPW;"));
            Assert.True(d.IsNewAttributeName("TPN,NAZWA;"));
            Assert.True(d.IsFieldRelationBeginning("WR,G5RDZE;"));
            Assert.True(d.IsFieldElementBeginning("WE,G5RKRG;"));
            Assert.True(d.IsSingleElementMark("WP;"));
            Assert.True(d.IsMultiRelationMark("WW;"));
            Assert.True(d.IsComplexTypeDefinition("T,G5KLU,RC;"));
            Assert.True(d.IsPointRecord("RP,,G5PKT,1,,1;"));
            Assert.True(d.IsLineRecord("RL,,G5OGR,1,,1;"));
            Assert.True(d.IsAreaRecord("RO,,G5DZE,1,,1;"));
            // Only RO records count as areas; RD is rejected.
            Assert.False(d.IsAreaRecord("RD,,G5OBR,1,,1;"));
        }

        [Fact]
        public void LiteralPositionReadsCoordinatesBothWays()
        {
            // The flag is static, so it is saved and restored in finally even when an assert
            // fails.
            bool inverted = GeoLayer.InvertedCoordinates;
            try
            {
                GeoLayer.InvertedCoordinates = false;
                // With the flag off, the first number goes to X and the second to Y; with it on,
                // the two are swapped.
                GeoVector v = (GeoVector)GeoPosition.GetRightPosition("P,G,10.5,20.25;");
                Assert.Equal(10.5, v.X);
                Assert.Equal(20.25, v.Y);
                GeoLayer.InvertedCoordinates = true;
                v = (GeoVector)GeoPosition.GetRightPosition("P,G,10.5,20.25;");
                Assert.Equal(20.25, v.X);
                Assert.Equal(10.5, v.Y);
            }
            finally
            {
                GeoLayer.InvertedCoordinates = inverted;
            }
        }

        [Fact]
        public void CompressedTextComesBack()
        {
            // The 500 repeated characters make the text compressible, so the packed form must be
            // shorter. The Polish letters check that non-ASCII text survives the round trip.
            string text = "Obręb ewidencyjny Przylesie; " + new string('x', 500);
            string packed = SwdeFile.Compress(text);
            Assert.True(packed.Length < text.Length);
            Assert.Equal(text, SwdeFile.Decompress(packed));
        }

        [Fact]
        public void XmlValuatorReadsTheOptionTree()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<?xml version=\"1.0\"?><o value=\"root\"><o value=\"G5DZE\"><o value=\"kolor\"><o value=\"zielony\"/></o></o></o>");
            XmlValuator.KeysValuator root = new XmlValuator(file).GetValues();
            Assert.Equal("root", root.value);
            // Children are looked up by their value attribute; a leaf element has null as its
            // values.
            Assert.Equal("zielony", root.values["G5DZE"].values["kolor"].values.Values[0].value);
            Assert.Null(root.values["G5DZE"].values["kolor"].values["zielony"].values);

            // The same tree is read without an XML declaration.
            File.WriteAllText(file, "<o value=\"root\"><o value=\"G5DZE\"/></o>");
            Assert.Equal("G5DZE", new XmlValuator(file).GetValues().values.Values[0].value);
        }

        [Fact]
        public void ScriptLinesBecomeCommands()
        {
            // The second argument is stored as the command's Directory, and -default sets Default.
            CreateLayerCommand layer = (CreateLayerCommand)LineReader.ReadLine("#create_layer 'dzialki' -default", "/tmp/");
            Assert.Equal("dzialki", layer.Name);
            Assert.True(layer.Default);
            Assert.Equal("/tmp/", layer.Directory);
            OpenDictionaryCommand dictionary = (OpenDictionaryCommand)LineReader.ReadLine("#dictionary 'kolory' 'kolory.xml'", "/tmp/");
            Assert.Equal("kolory", dictionary.Name);
            Assert.Equal("kolory.xml", dictionary.Path);
            // The nested GenerateDescription call is parsed into its separator and two field
            // names.
            PlaceGeo place = (PlaceGeo)LineReader.ReadLine("PlaceGeo('G5DZE','dzialki',GenerateDescription(' ','G5IDD','G5PEW'));", "/tmp/");
            Assert.Equal("G5DZE", place.TableName.GetValue());
            Assert.Equal("dzialki", place.LayerName.GetValue());
            Assert.Equal(" ", place.DG.Separator);
            Assert.Equal(2, place.DG.FieldNameList.Length);
            // A line holding only // yields no command.
            Assert.Null(LineReader.ReadLine("//", "/tmp/"));
            // An empty quoted layer name throws instead of creating a layer.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => LineReader.ReadLine("#create_layer ''", "/tmp/"));
        }
    }
}
