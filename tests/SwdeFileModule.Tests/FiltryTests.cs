/*
 * Tests that reopen an imported project folder, write its rows back as SWDE text, and narrow
 * parcels (G5DZE) through value selectors, relation filters and combined filters. Each test starts
 * from Projekt.Import or Reopened, builds filters on that projection, refreshes them, and reads
 * the chosen IDs through Ids. The sample holds two parcels: 1DZE with G5IDD 021101_1.0001.1 and
 * G5PEW 9600, and 2DZE with 021101_1.0002.2 and 2500. Most expected ID lists can be checked
 * against those values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace SwdeFileModule.Tests
{
    /// <summary>
    /// Jobs 3 to 7: reopen a project, read it back, filter it, save the filters.
    /// </summary>
    public class FiltryTests
    {
        /// <summary>
        /// The filter must be refreshed first, because the IDs are read from the table named by
        /// DataBaseTemporaryTableName; ordering by _ID lets the array be compared with a fixed
        /// list.
        /// </summary>
        public static string[] Ids(BaseProjection projection, Filter filter)
        {
            return ImportTests.Rows(projection, "select [_ID] from [" + filter.DataBaseTemporaryTableName + "] order by [_ID]").Select(r => r[0]).ToArray();
        }

        /// <summary>
        /// Gives the FieldAttribute that a field selector needs, looked up by SWDE table and field
        /// codes such as G5DZE and G5IDD.
        /// </summary>
        public static FieldAttribute Pole(BaseProjection projection, string table, string name)
        {
            return projection.MirrorCollection[table].InMemoryTableType.FieldAttributes[name];
        }

        /// <summary>
        /// Builds a parcel selector with no parent and keys each field selector by its attribute
        /// name; OnlyCommonPart later decides whether the entries join by AND or by OR.
        /// </summary>
        public static RecordValueSelector Parcels(BaseProjection projection, params FieldSelector[] selectors)
        {
            RecordValueSelector selector = new RecordValueSelector(null, "G5DZE", projection);
            foreach (FieldSelector s in selectors)
                selector.Values.Add(new KeyValuePair<string, FieldSelector>(s.MFieldAttribute.MAttribute.Name, s));
            return selector;
        }

        /// <summary>
        /// Imports, closes, then opens the same folder again, so the result is built only from what
        /// the import left on disk; MainDir is read after Dispose.
        /// </summary>
        public static BaseProjection Reopened()
        {
            BaseProjection imported = Projekt.Import();
            imported.Dispose();
            return new BaseProjection(imported.MainDir);
        }

        [Fact]
        public void ReopenedProjectDropsLeftoversAndLoadsDictionaries()
        {
            BaseProjection imported = Projekt.Import();
            string dir = imported.MainDir;
            // Two tables with the Ultimate_ and TempTableSWDE__ prefixes are added so that the
            // reopen can be checked for dropping leftover working tables.
            imported.Command.CommandText = "create table [Ultimate_Table_G5DZE] ([_ID] Varchar)";
            imported.Command.ExecuteNonQuery();
            imported.Command.CommandText = "create table [TempTableSWDE__999] ([_ID] Varchar)";
            imported.Command.ExecuteNonQuery();
            // While the first projection still holds the folder, a second open must throw, and
            // Assert.Throws demands exactly System.Exception, not a subclass.
            Assert.Throws<Exception>(() => new BaseProjection(dir));
            imported.Dispose();

            BaseProjection projection = new BaseProjection(dir);
            Assert.Equal(imported.MirrorCollection.Keys, projection.MirrorCollection.Keys);
            // The first three sorted table names show that the base tables and their side tables
            // survived the reopen.
            Assert.Equal(new[] { "G5BUD", "G5BUD_MultiRelations", "G5DZE" },
                ImportTests.Rows(projection, "select name from sqlite_master where type='table' order by name").Select(r => r[0]).Take(3));
            Assert.DoesNotContain(ImportTests.Rows(projection, "select name from sqlite_master"), r => r[0].StartsWith("Ultimate") || r[0].StartsWith("TempTable"));
            Assert.False(File.Exists(dir + "baza_c.mdb"));
            // Dictionaries are loaded on open: the Polish table name, the area field of G5DZE, and
            // group keys that join table and field codes, as G5BUD with G5FUZ.
            Assert.Equal("Działki ewidencyjne", projection.MTableFieldDictionary.GetTable("G5DZE"));
            Assert.Equal("G5PEW", projection.Areas.GetValue("G5DZE"));
            Assert.True(projection.Groups.ContainsKey("G5BUDG5FUZ"));
            projection.Dispose();
        }

        [Fact]
        public void TableRowsComeBackWithTheirSwdeText()
        {
            BaseProjection projection = Reopened();
            TableCreatorTemplate template = new TableCreatorTemplate();
            BaseMirrorTableType parcels = projection.MirrorCollection["G5DZE"];
            TableRow first = parcels.GetTableRows(projection.Command.Connection, template).First();
            Assert.Equal("1DZE", first.ID);
            Assert.Equal("DZ1", first.IDR);
            // Expected text: a header with record type and IDs, one D line per value (the
            // multi-valued G5OFU twice, R then Bz), one WG line per relation with its target
            // table, X; to close, and CRLF after every line.
            Assert.Equal(
                "RO,,G5DZE,1DZE,DZ1,;\r\nD,G5IDD,D,021101_1.0001.1\r\nD,G5PEW,D,9600\r\nD,G5OFU,D,R\r\nD,G5OFU,D,Bz\r\nD,G5DTW,D,20261201\r\n" +
                "WG,G5RJDR,G5JDR,JDR1;\r\nWG,G5ROBR,G5OBR,1OBR;\r\nWG,G5RKRG,G5PKT,1PKT;\r\nWG,G5RKRG,G5PKT,2PKT;\r\nX;\r\n",
                first.GetSwdeText(parcels, template));

            BaseMirrorTableType units = projection.MirrorCollection["G5JDR"];
            TableRow[] rows = units.GetTableRows(projection.Command.Connection, template).ToArray();
            // The first unit writes its side-table attribute G5UWG and a WG relation; the second
            // writes G5RPOW as a WL line with no target table.
            Assert.Equal("RD,,G5JDR,1JDR,JDR1,;\r\nD,G5IJR,D,021101_1.0001.G1\r\nD,G5UWG,D,jednostka do eksportu\r\nWG,G5RDZE,G5DZE,1DZE;\r\nX;\r\n", rows[0].GetSwdeText(units, template));
            Assert.Equal("RD,,G5JDR,2JDR,JDR2,;\r\nD,G5IJR,D,021101_1.0002.G2\r\nWL,G5RPOW,JDR1;\r\nX;\r\n", rows[1].GetSwdeText(units, template));
            Assert.Equal(5, projection.MirrorCollection["G5PKT"].GetTableRows(projection.Command.Connection, template).Count());
            projection.Dispose();
        }

        [Fact]
        public void ValueSelectorsChooseRecords()
        {
            BaseProjection projection = Projekt.Import();
            FieldAttribute idd = Pole(projection, "G5DZE", "G5IDD"), pew = Pole(projection, "G5DZE", "G5PEW");
            // A plain LIKE text matches part of G5IDD, and only 021101_1.0001.1 contains 0001.
            RecordValueSelector like = Parcels(projection, new LIKEFieldSelector(idd, "0001."));
            like.RefreshForResult();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, like));

            // A value starting with $wartość acts as a condition on the field: 9600 > 5000 keeps
            // 1DZE, while 2500 fails.
            RecordValueSelector expression = Parcels(projection, new LIKEFieldSelector(pew, "$wartość > 5000"));
            expression.RefreshForResult();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, expression));

            // IN keeps rows whose G5IDD equals a listed value; the unmatched x does not empty the
            // result.
            RecordValueSelector list = Parcels(projection, new INFieldSelector(idd, new List<string> { "021101_1.0002.2", "x" }));
            list.RefreshForResult();
            Assert.Equal(new[] { "2DZE" }, Ids(projection, list));

            // Key 3 with a code prefix: only parcel 2's G5IDD contains 021101_1.0002.
            TercFieldSelector terc = new TercFieldSelector { MFieldAttribute = idd };
            terc.TerValues.Add(new KeyValuePair<int, string>(3, "021101_1.0002"));
            RecordValueSelector territory = Parcels(projection, terc);
            territory.RefreshForResult();
            Assert.Equal(new[] { "2DZE" }, Ids(projection, territory));
            projection.Dispose();
        }

        [Fact]
        public void SelectorsJoinByAndOrByOr()
        {
            BaseProjection projection = Projekt.Import();
            // 1DZE passes the LIKE but 9600 is not below 5000, and 2DZE fails the LIKE, so AND
            // leaves nothing.
            RecordValueSelector both = Parcels(projection, new LIKEFieldSelector(Pole(projection, "G5DZE", "G5IDD"), "0001."),
                new LIKEFieldSelector(Pole(projection, "G5DZE", "G5PEW"), "$wartość < 5000"));
            both.RefreshForResult();
            Assert.Empty(Ids(projection, both));
            // With OnlyCommonPart false the conditions join by OR, and each parcel passes one of
            // them.
            both.OnlyCommonPart = false;
            both.RefreshForResult();
            Assert.Equal(new[] { "1DZE", "2DZE" }, Ids(projection, both));

            // G5OFU values sit in G5DZE_MultiAttributes, not in a G5DZE column, and this LIKE is
            // expected to find no parcel even though 1DZE holds R.
            RecordValueSelector broken = Parcels(projection, new LIKEFieldSelector(Pole(projection, "G5DZE", "G5OFU"), "R"));
            broken.RefreshForResult();
            Assert.Empty(Ids(projection, broken));
            projection.Dispose();
        }

        [Fact]
        public void FiltersCombineAndFollowRelations()
        {
            BaseProjection projection = Projekt.Import();
            FieldAttribute idd = Pole(projection, "G5DZE", "G5IDD");
            RecordValueSelector first = Parcels(projection, new LIKEFieldSelector(idd, "0001."));

            OneObjectFilter chosen = new OneObjectFilter(first, projection, "G5DZE", "wybrane");
            chosen.RefreshForView();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, chosen));

            // With no parent a GeometryFilter keeps every row of its table, here all 5 points.
            GeometryFilter points = new GeometryFilter(null, projection, "G5PKT", "punkty");
            points.RefreshForView();
            Assert.Equal(new[] { "1PKT", "2PKT", "3PKT", "4PKT", "5PKT" }, Ids(projection, points));
            GeometryFilter onLayer = new GeometryFilter(first, projection, "G5DZE", "dzialki");
            onLayer.RefreshForView();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, onLayer));

            // ReferringToFilter keeps parcels whose G5ROBR points to a chosen G5OBR row; the
            // precinct named Zalesie is 2OBR, so 2DZE.
            RecordValueSelector precinct = new RecordValueSelector(null, "G5OBR", projection);
            precinct.Values.Add(new KeyValuePair<string, FieldSelector>("G5NAZ", new LIKEFieldSelector(Pole(projection, "G5OBR", "G5NAZ"), "Zalesie")));
            ReferringToFilter parcelsOfPrecinct = new ReferringToFilter(precinct, null, "G5DZE", "G5ROBR", "G5OBR") { MBaseProjection = projection };
            parcelsOfPrecinct.RefreshForResult();
            Assert.Equal(new[] { "2DZE" }, Ids(projection, parcelsOfPrecinct));

            // CheckListed makes the list the set of kept records; an entry is the _ID followed by
            // the _IDR, 2PKT and PKT2.
            GeometryFilter pointTwo = new GeometryFilter(null, projection, "G5PKT", "punkt 2") { CheckListed = true };
            pointTwo.SelectionList.Add("2PKTPKT2");
            // G5RKRG is a multi-relation in G5DZE_MultiRelations; from point 2 it reaches only
            // 1DZE.
            ReferringToFilter parcelsOfPoint = new ReferringToFilter(pointTwo, null, "G5DZE", "G5RKRG", "G5PKT") { MBaseProjection = projection };
            parcelsOfPoint.RefreshForResult();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, parcelsOfPoint));

            // Reverse direction: the G5OBR rows that the chosen parcels name through G5ROBR, so
            // parcel 2 gives 2OBR.
            BeingReferredByFilter precinctOfParcel = new BeingReferredByFilter(null, Parcels(projection, new LIKEFieldSelector(idd, "0002.")))
            { MBaseProjection = projection, TableName = "G5OBR", ReferencedByTable = "G5DZE", ReferenceFieldName = "G5ROBR" };
            precinctOfParcel.RefreshForResult();
            Assert.Equal(new[] { "2OBR" }, Ids(projection, precinctOfParcel));

            // Through the multi-relation G5RKRG, parcel 1 names points 1PKT and 2PKT.
            BeingReferredByFilter pointsOfParcel = new BeingReferredByFilter(null, Parcels(projection, new LIKEFieldSelector(idd, "0001.")))
            { MBaseProjection = projection, TableName = "G5PKT", ReferencedByTable = "G5DZE", ReferenceFieldName = "G5RKRG" };
            pointsOfParcel.RefreshForResult();
            Assert.Equal(new[] { "1PKT", "2PKT" }, Ids(projection, pointsOfParcel));
            projection.Dispose();
        }

        [Fact]
        public void IntersectionSumAndExclusion()
        {
            BaseProjection projection = Projekt.Import();
            FieldAttribute idd = Pole(projection, "G5DZE", "G5IDD");
            RecordValueSelector all = Parcels(projection, new LIKEFieldSelector(idd, "021101"));
            RecordValueSelector second = Parcels(projection, new LIKEFieldSelector(idd, "0002."));
            RecordValueSelector first = Parcels(projection, new LIKEFieldSelector(idd, "0001."));
            // With no equivalent filter, the result combines the filters in Filters, and
            // UnconditionalView rebuilds it.
            OneObjectFilter combined = new OneObjectFilter(null, projection, "G5DZE", "razem");
            combined.Filters.AddRange(new Filter[] { all, second });

            // Both parcels match 021101, and only 2DZE matches 0002., so AND gives 2DZE.
            combined.UnconditionalView();
            Assert.Equal(new[] { "2DZE" }, Ids(projection, combined));

            combined.Filters[0] = first;
            combined.OnlyCommonPart = false;
            combined.UnconditionalView();
            Assert.Equal(new[] { "1DZE", "2DZE" }, Ids(projection, combined));

            combined.Filters[0] = all;
            // An excluded filter removes its records in both modes: all AND NOT second keeps 1DZE,
            // and the OR case below gives 1DZE as well.
            second.Exclusion = true;
            combined.OnlyCommonPart = true;
            combined.UnconditionalView();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, combined));
            combined.OnlyCommonPart = false;
            combined.UnconditionalView();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, combined));
            projection.Dispose();
        }

        [Fact]
        public void UserTicksKeepOrDropRecords()
        {
            BaseProjection projection = Projekt.Import();
            RecordValueSelector all = Parcels(projection, new LIKEFieldSelector(Pole(projection, "G5DZE", "G5IDD"), "021101"));
            // IDClass ties a record key (_ID then _IDR) to the selector whose selection list it
            // changes.
            IDClass second = new IDClass("2DZEDZ2", all);
            // A second Deselect adds no duplicate, as the Single check shows; without CheckListed
            // the list holds the dropped records.
            second.Deselect();
            second.Deselect();
            all.RefreshForResult();
            Assert.Equal(new[] { "1DZE" }, Ids(projection, all));
            Assert.Single(all.SelectionList);
            second.Select();
            all.RefreshForResult();
            Assert.Equal(new[] { "1DZE", "2DZE" }, Ids(projection, all));

            // With CheckListed the list names the kept records, and after Select it no longer
            // names 2DZE, so nothing is kept until 2DZEDZ2 is added.
            all.CheckListed = true;
            all.RefreshForResult();
            Assert.Empty(Ids(projection, all));
            all.SelectionList.Add("2DZEDZ2");
            all.RefreshForResult();
            Assert.Equal(new[] { "2DZE" }, Ids(projection, all));
            projection.Dispose();
        }

        [Fact]
        public void SavedFilterTreeGivesTheSameRecords()
        {
            BaseProjection projection = Projekt.Import();
            FieldAttribute idd = Pole(projection, "G5DZE", "G5IDD");
            TercFieldSelector terc = new TercFieldSelector { MFieldAttribute = idd };
            // Key 2 with 021101, the IN list and G5PEW > 1000 pass both parcels (9600, 2500); the
            // listed 2DZEDZ2 then drops parcel 2, leaving 1DZE.
            terc.TerValues.Add(new KeyValuePair<int, string>(2, "021101"));
            RecordValueSelector selector = Parcels(projection, terc, new INFieldSelector(idd, new List<string> { "021101_1.0001.1", "021101_1.0002.2" }),
                new LIKEFieldSelector(Pole(projection, "G5DZE", "G5PEW"), "$wartość > 1000"));
            selector.SelectionList.Add("2DZEDZ2");
            OneObjectFilter chosen = new OneObjectFilter(selector, projection, "G5DZE", "wybrane");
            // The node holds both filters, and chosen points to selector as its equivalent, a link
            // that must survive the round trip.
            FilterNode node = new FilterNode(projection, "węzeł", "opis");
            node.SubFilters.Add(selector);
            node.SubFilters.Add(chosen);
            chosen.RefreshForView();
            string[] before = Ids(projection, chosen);
            Assert.Equal(new[] { "1DZE" }, before);

            string file = projection.MainDir + "filtry.bin";
            using (Stream stream = File.Create(file))
                new BinaryFormatter().Serialize(stream, node);
            FilterNode loaded;
            using (Stream stream = File.OpenRead(file))
                loaded = (FilterNode)new BinaryFormatter().Deserialize(stream);
            // InitAfterSerialization gives each loaded filter its node and the open projection
            // before any refresh.
            foreach (Filter f in loaded.SubFilters)
                f.InitAfterSerialization(loaded, projection);

            OneObjectFilter chosenAgain = (OneObjectFilter)loaded.SubFilters[1];
            // The equivalent filter comes back as the same instance as the node's first subfilter,
            // and ToString gives the name passed at construction.
            Assert.Same(loaded.SubFilters[0], chosenAgain.EquivalentFilter);
            Assert.Equal("wybrane", chosenAgain.ToString());
            chosenAgain.RefreshForView();
            Assert.Equal(before, Ids(projection, chosenAgain));
            projection.Dispose();
        }
    }
}
