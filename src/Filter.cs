/*
 * Defines the abstract base for filters that form a tree. Each filter has child filters in
 * Filters, may point to an EquivalentFilter, keeps a FilterStepfathers list of filters linked to
 * it, and holds its result as _ID and _IDR rows in its own temporary database table. Serialization
 * writes plain values and some children inline, but stores other children, stepfathers and the
 * equivalent filter only by UniqueLink. After loading, InitAfterSerialization must be called to
 * set MBaseProjection and turn those links back into references. Setting MustUpdateView or
 * MustUpdateResult to true spreads up through ParentFilter and across stepfathers and raises
 * Update. IntersectFilters and SumFilters combine child tables into the parent's table through
 * chains of SELECT INTO on MBaseProjection.Command, with a _tmp table as work storage.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
using NetTopologySuite.Geometries;
using NetTopologySuite.Algorithm;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using NetTopologySuite.Operation.Distance;
using System.Windows.Forms.Design;

namespace SwdeFileModule
{
    /// <summary>
    /// Acts as its own serialization surrogate: both surrogate methods work on this instance, one
    /// GetObjectData overload forwarding to the ISerializable one and SetObjectData reading values
    /// through GetSerialized.
    /// </summary>
    [Serializable]
    public abstract class Filter:ISerializable, ISerializationSurrogate
    {
        /// <summary>
        /// UniqueLinks of stepfathers read by GetSerialized; InitAfterSerialization resolves them
        /// into FilterStepfathers.
        /// </summary>
        public List<string> FilterStepfathersLinks = new List<string>();
        /// <summary>
        /// UniqueLinks of OneObjectFilter and GeometryFilter children, which are stored by link
        /// rather than inline; InitAfterSerialization adds the matching filters to Filters.
        /// </summary>
        public List<string> NoSimpleFiltersLink = new List<string>();
        

        #region filter field

        /// <summary>
        /// Child filters whose temporary tables feed this filter's result. After loading it holds
        /// the inline children first, followed by the ones found from NoSimpleFiltersLink.
        /// </summary>
        public List<Filter> Filters = new List<Filter>();

        /// <summary>
        /// Stored link of EquivalentFilter, set only when the serialized data says one existed;
        /// null means none.
        /// </summary>
        public string EquivalentFilterLink = null;

        /// <summary>
        /// ContainCorespondingTables requires this name, and that of every child, to be a key of
        /// the given collection.
        /// </summary>
        public string TableName;
        /// <summary>
        /// Defaults to true, and GetSerialized also falls back to true when stored data lacks it.
        /// </summary>
        public bool OnlyCommonPart = true;
        public int PrimaryXPosition;
        public int PrimaryYPosition;

        public bool DataBaseTableCreated = false;

        /// <summary>
        /// Filters linked to this one; DeleteFilter removes a deleted filter from the
        /// FilterStepfathers of its EquivalentFilter. A non-empty list makes CheckIfReferenced
        /// true, and setting MustUpdateResult to true marks each entry for a view update.
        /// </summary>
        public List<Filter> FilterStepfathers = new List<Filter>();
        /// <summary>
        /// Values that GetUserSelectionQuery compares against _ID and _IDR joined together; any
        /// assignment to CheckListed empties it.
        /// </summary>
        public List<string> SelectionList = new List<string>();

        public bool Enabled = true;
        
        /// <summary>
        /// Set for inline children during loading; MustUpdateResult walks it upward and
        /// CheckIfDoubleRecursion compares against it.
        /// </summary>
        public Filter ParentFilter = null;
        /// <summary>
        /// Chooses between keeping (true) and dropping (false) the selected rows in
        /// GetUserSelectionQuery. Writing the field directly, as GetSerialized does, leaves
        /// SelectionList intact, whereas the CheckListed property clears it.
        /// </summary>
        public bool checkListed = false;
        /// <summary>
        /// When true, IntersectFilters and SumFilters use this filter's table to remove rows from
        /// the combined result instead of adding or matching them, except when it is the only
        /// filter passed.
        /// </summary>
        public bool Exclusion = false;

        
        public Filter EquivalentFilter = null;
        /// <summary>
        /// Both flags start true, so a new filter reports that it needs a refresh.
        /// </summary>
        private bool mustUpdateResult = true;
        private bool mustUpdateView = true;
        /// <summary>
        /// Supplies the Command that every SQL method here runs through; it must be set, for
        /// instance by InitAfterSerialization, before any table method is called.
        /// </summary>
        public BaseProjection MBaseProjection = null;
        #endregion


        #region abstract
        /// <summary>
        /// Random link made at construction; GetSerialized replaces it with the stored one, so
        /// links saved by other filters still match after loading.
        /// </summary>
        public String UniqueLink = Filter.GetUniqueLink();
        /// <summary>
        /// Each instance takes the next number from the shared counter, giving names such as
        /// TempTableSWDE__1 and then TempTableSWDE__2.
        /// </summary>
        public String DataBaseTemporaryTableName = Filter.GetNewTableName();

        // on serialize event before serialize
        public abstract void SerializeMe(SerializationInfo info, StreamingContext ctxt);

        // define method to RefreshForResult
        public abstract void RefreshForResult();

        // define method to RefreshForView
        public abstract void RefreshForView();

        public abstract void UnconditionalView();
        #endregion

        /// <summary>
        /// Reads the stored values into this instance through GetSerialized and returns this; the
        /// object passed as o is not filled.
        /// </summary>
        public object SetObjectData(Object o, SerializationInfo info, StreamingContext ctxt, ISurrogateSelector selector)
        {
            GetSerialized(info, ctxt);

            return this;

        }
        /// <summary>
        /// Writes this instance's data; the object passed as o is not consulted.
        /// </summary>
        public void GetObjectData(object o, SerializationInfo info, StreamingContext ctxt)
        {
            GetObjectData(info, ctxt);
        }


        /// <summary>
        /// Keys written here must match the ones GetSerialized reads. Each count is written under
        /// its own key, and indexed entries are numbered from 1.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {


            info.AddValue("TableName", TableName);
            info.AddValue("Enabled", Enabled);
            info.AddValue("PrimaryXPosition", PrimaryXPosition);
            info.AddValue("PrimaryYPosition", PrimaryYPosition);
            info.AddValue("checkListed", checkListed);
            // The SelectionList key holds only the count; the strings follow under Selected_1 to
            // Selected_n.
            info.AddValue("SelectionList", SelectionList.Count);
            info.AddValue("UniqueLink", UniqueLink);
            info.AddValue("OnlyCommonPart", OnlyCommonPart);
            info.AddValue("Exclusion", Exclusion);
            int count = 0;
            foreach (String s in SelectionList)
            {
                count += 1;
                info.AddValue("Selected_" + count.ToString(), s);
            }


            int noSimple = 0;

            foreach (Filter ff in Filters)
            {
                // Children that are neither OneObjectFilter nor GeometryFilter are serialized
                // whole, under simpleFilter_1 onward, with their count under indexOfSimpleFilters.
                if (!(ff is OneObjectFilter || ff is GeometryFilter))
                {
                    noSimple++;
                    info.AddValue("simpleFilter_" + noSimple.ToString(), ff);
                }
            }

            info.AddValue("indexOfSimpleFilters", noSimple);


            info.AddValue("FilterStepfathers", FilterStepfathers.Count);
            // The remaining children are saved only as links, and their count is the total minus
            // the inline ones. For example, 5 children with 2 inline give noSimpleFilters 3,
            // written below as nosimpleFilter_1 to nosimpleFilter_3.
            info.AddValue("noSimpleFilters", Filters.Count - noSimple);
            // The flag tells GetSerialized whether the EquivalentFilter key exists, since reading
            // a missing key throws.
            info.AddValue("hasEquivalentFilter", EquivalentFilter != null);
            if (EquivalentFilter != null)
            {
                info.AddValue("EquivalentFilter", EquivalentFilter.UniqueLink);

            }
            int count2 = 0;
            foreach (Filter ff in Filters)
            {
                if (ff is OneObjectFilter || ff is GeometryFilter)
                {
                    count2++;
                    info.AddValue("nosimpleFilter_" + count2.ToString(), ff.UniqueLink);
                }
            }

            count2 = 0;
            // Stepfathers are stored by link only, and their count is under the FilterStepfathers
            // key written above.
            foreach (Filter ff in FilterStepfathers)
            {
                count2++;
                info.AddValue("nosimpleFilterStep_" + count2.ToString(), ff.UniqueLink);
            }


            // Subclass values are added last into the same SerializationInfo, so their keys must
            // differ from the ones used here.
            SerializeMe(info, ctxt);


        }

        /// <summary>
        /// Counterpart of GetObjectData that reads the same keys with the same numbering. Inline
        /// children are rebuilt here, while linked children, stepfathers and the equivalent filter
        /// are only collected as strings for InitAfterSerialization.
        /// </summary>
        public void GetSerialized(SerializationInfo info, StreamingContext ctxt)
        {

            TableName = (String)info.GetValue("TableName", typeof(String));
            Enabled = (Boolean)info.GetValue("Enabled", typeof(Boolean));
            PrimaryXPosition = (Int32)info.GetValue("PrimaryXPosition", typeof(Int32));
            PrimaryYPosition = (Int32)info.GetValue("PrimaryYPosition", typeof(Int32));
            checkListed = (Boolean)info.GetValue("checkListed", typeof(Boolean));
            // GetValue throws when a key is missing, so data saved without OnlyCommonPart or
            // Exclusion falls back to the field defaults.
            try
            {
                OnlyCommonPart = (Boolean)info.GetValue("OnlyCommonPart", typeof(Boolean));
            }
            catch
            {
                OnlyCommonPart = true;
            }
            try
            {
                Exclusion = (Boolean)info.GetValue("Exclusion", typeof(Boolean));
            }
            catch
            {
                Exclusion = false;
            }
            UniqueLink = (String)info.GetValue("UniqueLink", typeof(String));
            // The stored count decides how many Selected_ keys are read; zero reads none, and the
            // values are appended to whatever the list already holds.
            Int32 selectedCount = (Int32)info.GetValue("SelectionList", typeof(Int32));
            for (int i = 1; i <= selectedCount; i++)
            {
                SelectionList.Add((String)info.GetValue("Selected_" + i.ToString(), typeof(String)));
            }

            int noSimple = (Int32)info.GetValue("indexOfSimpleFilters", typeof(Int32));
            for (int i = 1; i <= noSimple; i++)
            {
                Filter ff = (Filter)info.GetValue("simpleFilter_" + i.ToString(), typeof(Filter));
                // Only inline children get their ParentFilter restored; filters added from links
                // in InitAfterSerialization keep whatever parent they already have.
                ff.ParentFilter = this;
                Filters.Add(ff);
            }


            int noSimples = (Int32)info.GetValue("noSimpleFilters", typeof(Int32));
            for (int i = 1; i <= noSimples; i++)
            {
                NoSimpleFiltersLink.Add((String)info.GetValue("nosimpleFilter_" + i.ToString(), typeof(String)));
            }
            noSimples = (Int32)info.GetValue("FilterStepfathers", typeof(Int32));
            for (int i = 1; i <= noSimples; i++)
            {
                FilterStepfathersLinks.Add((String)info.GetValue("nosimpleFilterStep_" + i.ToString(), typeof(String)));
            }
            Boolean hasEq = (Boolean)info.GetValue("hasEquivalentFilter", typeof(Boolean));
            if (hasEq)
            {
                EquivalentFilterLink = (String)info.GetValue("EquivalentFilter", typeof(String));
            }

        }
        /// <summary>
        /// Must run after loading, with mainNode holding the filters that the stored links name. It
        /// recurses into the inline children first, then scans mainNode.SubFilters for the
        /// equivalent filter and again for stepfathers and linked children. A link with no match is
        /// left unresolved without error. Linked children are appended after the recursion, so this
        /// call does not descend into them.
        /// </summary>
        public void InitAfterSerialization(FilterNode mainNode, BaseProjection CurrentBaseProjection)
        {
            MBaseProjection = CurrentBaseProjection;
            foreach (Filter f in this.Filters)
            {
                f.InitAfterSerialization(mainNode, CurrentBaseProjection);
            }
            if (EquivalentFilterLink != null)
            {

                // The first SubFilters entry with a matching UniqueLink is taken.
                foreach (Filter ff in mainNode.SubFilters)
                {
                    if (ff.UniqueLink == EquivalentFilterLink)
                    {
                        EquivalentFilter = ff;
                        break;
                    }
                }
            }
            // Stepfathers and linked children come only from mainNode.SubFilters; a filter whose
            // link is in both lists is added to both.
            foreach (Filter ff in mainNode.SubFilters)
            {
                if (FilterStepfathersLinks.Contains(ff.UniqueLink))
                    FilterStepfathers.Add(ff);

                if (NoSimpleFiltersLink.Contains(ff.UniqueLink))
                    Filters.Add(ff);
            }
        }

        /// <summary>
        /// Backing delegate for Update; MustUpdateView invokes it directly.
        /// </summary>
        private Filter.MustUpdateDelegate update;
        public event Filter.MustUpdateDelegate Update
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscriptions
            // do not overwrite each other's change to the delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                update += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                update -= value;
            }
        }

        /// <summary>
        /// Returns true when f is this filter, its ParentFilter or its EquivalentFilter, or when
        /// the same check holds for any filter reached by walking FilterStepfathers. For example,
        /// if B lists A among its stepfathers and A's parent is P, then B.CheckIfDoubleRecursion(P)
        /// is true through A.
        /// </summary>
        public bool CheckIfDoubleRecursion(Filter f)
        {
            if (f == this.ParentFilter || f == this.EquivalentFilter)
                return true;
            if (this == f)
                return true;
            foreach (Filter sf in this.FilterStepfathers)
            {
                if (sf.CheckIfDoubleRecursion(f))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Recursively deletes the children, skipping the child that is also this filter's
        /// EquivalentFilter. It then detaches this filter from the equivalent's stepfather list and
        /// empties Filters. No database table is dropped here.
        /// </summary>
        public void DeleteFilter()
        {
            foreach (Filter sf in this.Filters)
            {
                if (sf != EquivalentFilter)
                    sf.DeleteFilter();
            }
            if (this.EquivalentFilter != null)
                this.EquivalentFilter.FilterStepfathers.Remove(this);
            this.Filters.Clear();
        }
        /// <summary>
        /// True while at least one stepfather is linked.
        /// </summary>
        public bool CheckIfReferenced()
        {
            return FilterStepfathers.Count > 0;
        }
        /// <summary>
        /// True only if this filter's TableName and, recursively, every child's TableName are keys
        /// of bmttc; the first missing name returns false.
        /// </summary>
        public bool ContainCorespondingTables(BaseMirrorTableTypeCollection bmttc)
        {
            if (!bmttc.ContainsKey(this.TableName))
            {
                return false;
            }
            else
            {
                foreach (Filter f in Filters)
                {
                    if (!(f.ContainCorespondingTables(bmttc)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }


        #region PropertyRefreshNeedes

        /// <summary>
        /// Setting it to true marks ParentFilter for both result and view updates, which carries on
        /// up to the root, and marks each stepfather's view. Setting it to false changes only this
        /// filter.
        /// </summary>
        public bool MustUpdateResult
        {
            get
            {
                return mustUpdateResult;
            }
            set
            {
                mustUpdateResult = value;
                if (mustUpdateResult)
                    if (this.ParentFilter != null)
                    {
                        this.ParentFilter.MustUpdateResult = true;
                        this.ParentFilter.MustUpdateView = true;
                    }
                if (mustUpdateResult)
                    foreach (Filter f in FilterStepfathers)
                        f.MustUpdateView = true;
            }
        }
        /// <summary>
        /// Setting it to true also sets MustUpdateResult and raises Update with this filter as
        /// source each time, even when the flag was already true. The parent is marked through both
        /// properties, so an ancestor two or more levels up can receive Update more than once for
        /// one change.
        /// </summary>
        public bool MustUpdateView
        {
            get
            {
                return mustUpdateView;
            }
            set
            {
                mustUpdateView = value;
                if (mustUpdateView == true)
                {
                    this.MustUpdateResult = true;
                    if (update != null)
                        if (update.GetInvocationList().Length > 0)
                           update(this);
                }
            }
        }


        /// <summary>
        /// Signature of Update handlers; source is the filter whose view was marked.
        /// </summary>
        public delegate void MustUpdateDelegate(Filter source);
        #endregion

        #region UniqueLink

        /// <summary>
        /// Shared generator for GetUniqueLink.
        /// </summary>
        public static Random randomLink = new Random();
        /// <summary>
        /// get unique link for filters and filter nodes
        /// </summary>
        /// <returns></returns>
        public static string GetUniqueLink()
        {
            // Next excludes its upper bound, so the two parts range over 999 to 999998 and 888 to
            // 8888887, giving links such as 4521_uniq_90210.
            return (Filter.randomLink.Next(999, 999999).ToString() + "_uniq_" + Filter.randomLink.Next(888, 8888888).ToString());
        }

        /// <summary>
        /// Shared counter behind GetNewTableName and GetUnique; both increment it before use, so
        /// the first name ends in 1.
        /// </summary>
        private static int index = 0;
        #endregion

        #region checklisted

        /// <summary>
        /// Any assignment, even of the same value, empties SelectionList.
        /// </summary>
        public bool CheckListed
        {
            get
            {
                return checkListed;
            }
            set
            {
                checkListed = value;
                SelectionList.Clear();
            }
        }

        /// <summary>
        /// Builds a WHERE condition that compares _ID and _IDR joined with + against the selection.
        /// With checkListed true and SelectionList {"7", "O'K"} it yields ( ([_ID] + [_IDR]) in
        /// ('7','O''K')); with checkListed false the same list follows not in. Single quotes are
        /// doubled, and null entries become ''.
        /// </summary>
        public string GetUserSelectionQuery()
        {
            string cmdtext = checkListed ? "( ([_ID] + [_IDR]) in (" : "( ([_ID] + [_IDR]) not in (";
            // True only before the first item, so a comma precedes every later item.
            bool addcomma = true;
            foreach (string s in SelectionList)
            {
                if (!addcomma)
                    cmdtext += (",");
                cmdtext += ("'" + (s ?? string.Empty).Replace("'", "''") + "'");
                addcomma = false;
            }
            // An empty list would leave in () with nothing inside, so a single placeholder literal
            // is put there instead.
            if (SelectionList.Count == 0)
                cmdtext += "'111zi0124312435__22_'";
            cmdtext = cmdtext + "))";
            return cmdtext;
        }
        #endregion

        #region make filters

        /// <summary>
        /// Refreshes the view, then keeps only the rows of the temporary table that pass
        /// GetUserSelectionQuery. SELECT INTO creates its target, so the filtered rows go to a _tmp
        /// table, the first table is dropped and rebuilt from _tmp, and _tmp is dropped; the
        /// DISTINCT copies also remove duplicate rows.
        /// </summary>
        public void FilterUserSelection()
        {
            this.RefreshForView();

            // Drops any _tmp left from an earlier run so that the SELECT INTO below can create it.
            this.DeleteTmpTable(DataBaseTemporaryTableName + "_tmp");

            this.MBaseProjection.Command.CommandText =
                "select DISTINCT * into [" + DataBaseTemporaryTableName + "_tmp" + "] from [" +
                DataBaseTemporaryTableName + "] where " + GetUserSelectionQuery();
            this.MBaseProjection.Command.ExecuteNonQuery();

            this.DeleteTmpTable(DataBaseTemporaryTableName);

            this.MBaseProjection.Command.CommandText =
                "select DISTINCT * into [" + DataBaseTemporaryTableName + "] from [" +
                DataBaseTemporaryTableName + "_tmp" + "]";
            this.MBaseProjection.Command.ExecuteNonQuery();

            this.DeleteTmpTable(DataBaseTemporaryTableName + "_tmp");
        }

        /// <summary>
        /// Names come from the shared counter, e.g. TempTableSWDE__4 after three earlier calls to
        /// this method or to GetUnique.
        /// </summary>
        public static string GetNewTableName()
        {
            return "TempTableSWDE__" + (++index).ToString();
        }

        /// <summary>
        /// Draws from the same counter as GetNewTableName, so consecutive calls to either give
        /// distinct names.
        /// </summary>
        public static string GetUnique()
        {
            return "TempTableSWDE__" + (++index).ToString();
        }

        /// <summary>
        /// Makes sure an empty two-column table with this name exists. A failed create is ignored
        /// and the delete then clears an existing table; errors from the delete are ignored too.
        /// </summary>
        public void CreateClearTmpTable(String name)
        {
            try
            {
                this.MBaseProjection.Command.CommandText = "create table [" + name + "] ([_ID] Varchar,[_IDR] Varchar)";
                this.MBaseProjection.Command.ExecuteNonQuery();
            }
            catch
            {
                //if it's created - don't care
            }
            try
            {
                this.MBaseProjection.Command.CommandText = "delete from [" + name + "]";//clear it
                this.MBaseProjection.Command.ExecuteNonQuery();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Drops the table and ignores every error, including a missing table, so it can be called
        /// before any SELECT INTO that must create its target.
        /// </summary>
        public void DeleteTmpTable(String name)
        {
            try
            {
                this.MBaseProjection.Command.CommandText = "drop table [" + name + "]";
                this.MBaseProjection.Command.ExecuteNonQuery();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds outTable from the rows of table1 whose _ID appears among table2's _ID values or
        /// whose _IDR appears among table2's _IDR values; the two columns are matched separately.
        /// For table1 rows (1,a) (2,b) (3,c) and table2 rows (1,x) (9,c), the result is (1,a) and
        /// (3,c).
        /// </summary>
        public void IntersectTables(string outTable, string table1, string table2)
        {
            DeleteTmpTable(outTable);
            this.MBaseProjection.Command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + outTable + "] from [" + table1 + "] as ttrx where ";
            this.MBaseProjection.Command.CommandText += "(ttrx.[_ID] in (select [_ID] from [" + table2 + "])) or";
            this.MBaseProjection.Command.CommandText += "(ttrx.[_IDR] in (select [_IDR] from [" + table2 + "]))";
            this.MBaseProjection.Command.ExecuteNonQuery();
        }
        /// <summary>
        ///  only add value from source table to already existing destination table
        /// </summary>
        /// <param name="sourceTable"></param>
        /// <param name="destinationTable"></param>
        public void AddValuesToTable(string sourceTable, string destinationTable)
        {
            // The union goes into a work table named after both inputs, so source T1 and
            // destination T2 give T1T2_sd. UNION also removes duplicates, and select * in its
            // first part needs the source to have just the two columns _ID, _IDR in that order.
            DeleteTmpTable(sourceTable + destinationTable + "_sd");
            this.MBaseProjection.Command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + sourceTable + destinationTable + "_sd" + "] " +
                                                       "from (select * from [" + sourceTable +
                                                       "] union (select [_ID],[_IDR] from [" +
                                                       destinationTable + "]))";
            this.MBaseProjection.Command.ExecuteNonQuery();
            // The destination is dropped and recreated from the work table, because SELECT INTO
            // creates its target.
            DeleteTmpTable(destinationTable);
            this.MBaseProjection.Command.CommandText = "select DISTINCT * into [" + destinationTable
                + "] from [" + sourceTable + destinationTable + "_sd]";
            this.MBaseProjection.Command.ExecuteNonQuery();
            DeleteTmpTable(destinationTable + "_sd");
            DeleteTmpTable(sourceTable + destinationTable + "_sd");

        }
        /// <summary>
        /// Replaces destinationTable with the distinct rows of sourceTable; the old destination is
        /// dropped first, whatever it held.
        /// </summary>
        public void CopyValuesToTable(string sourceTable, string destinationTable)
        {
            DeleteTmpTable(destinationTable);
            this.MBaseProjection.Command.CommandText = "select DISTINCT * into [" + destinationTable + "] " +
                "from [" + sourceTable + "]";
            this.MBaseProjection.Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Writes the combined result of filters into the table of parentFilter. Excluded filters
        /// are skipped in the first pass. Among the rest, the first one is unioned with a _tmp
        /// table seeded from filters[0], and each later one is inner-joined on both keys. In a
        /// second pass, every excluded filter removes rows whose _ID occurs in it. A database error
        /// outside the guarded drops is reported and reaches the caller.
        /// </summary>
        public static void IntersectFilters(Filter parentFilter, List<Filter> filters)
        {
            // The outer handler reports any unguarded database error through ErrorContainer and
            // rethrows it. Worked case with single values: A {1,2,3}, B {2,3,4}, and C {3} marked
            // Exclusion. A is unioned with itself to give {1,2,3}, the join with B gives {2,3},
            // and removing C's _ID values leaves {2}.
            try
            {
                try
                {
                    parentFilter.MBaseProjection.Command.CommandText =
                        "create table [" + parentFilter.DataBaseTemporaryTableName + "] ([_ID] Varchar,[_IDR] Varchar)";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
                catch
                {
                    // The table already existed, so it is cleared instead. This delete is not
                    // guarded, so a failure here goes to the outer handler.
                    parentFilter.MBaseProjection.Command.CommandText =                                      //create table if not exist
                       "delete from [" + parentFilter.DataBaseTemporaryTableName + "]";                     //clear it
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }

                // With no filters the parent keeps an empty table.
                if (filters.Count == 0)
                    return;

                try
                {
                    parentFilter.MBaseProjection.Command.CommandText =
                        "drop table [" + parentFilter.DataBaseTemporaryTableName + "]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
                catch
                {
                }
                // A single filter is copied as it is, whether or not its Exclusion flag is set.
                if (filters.Count == 1)
                {
                    parentFilter.MBaseProjection.Command.CommandText =
                       "select DISTINCT [_ID],[_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "] from [" +
                       filters[0].DataBaseTemporaryTableName + "]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    return;
                }
                try
                {
                    parentFilter.MBaseProjection.Command.CommandText =
                        "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
                catch
                {
                }


                // _tmp is seeded from filters[0] even when that filter is excluded, and the first
                // non-excluded filter is unioned with it below.
                parentFilter.MBaseProjection.Command.CommandText =
                  "select DISTINCT [_ID],[_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "_tmp] from [" +
                  filters[0].DataBaseTemporaryTableName + "]";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();

                // endsoons records that an excluded filter has been seen, which makes every later
                // step refresh _tmp from the result; endPosition ends up as the index of the last
                // excluded filter.
                bool endsoons = false;
                int endPosition = -1;
                bool firstcgoodelement = false;

                for (int i = 0; i < filters.Count; i++)
                {
                    // Excluded filters are only noted in this pass and applied afterwards.
                    if (filters[i].Exclusion)
                    {
                        endsoons = true;
                        endPosition = i;
                        continue;
                    }
                    try
                    {
                        parentFilter.MBaseProjection.Command.CommandText =
                            "drop table [" + parentFilter.DataBaseTemporaryTableName + "]";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                    // filters[i].Exclusion is always false here because excluded entries continued
                    // above, so this branch runs only for the first non-excluded filter. If that
                    // is filters[0], the union is with itself; otherwise it combines filters[0]
                    // with that filter.
                    if (filters[i].Exclusion || (!firstcgoodelement))
                    {
                        parentFilter.MBaseProjection.Command.CommandText =
                      "select DISTINCT [_ID],[_IDR] into [" + parentFilter.DataBaseTemporaryTableName +
                       "] from ( select DISTINCT [_ID],[_IDR] from [" +
                      parentFilter.DataBaseTemporaryTableName + "_tmp"
                      + "] union select DISTINCT [_ID],[_IDR] from ["
                      + filters[i].DataBaseTemporaryTableName + "]) unTT";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                    else
                    {
                        // Each later non-excluded filter keeps only rows whose _ID and _IDR occur
                        // together in its table.
                        parentFilter.MBaseProjection.Command.CommandText =
                            "select DISTINCT [" + parentFilter.DataBaseTemporaryTableName
                            + "_tmp].[_ID],[" + parentFilter.DataBaseTemporaryTableName
                            + "_tmp].[_IDR] into [" + parentFilter.DataBaseTemporaryTableName
                            + "] from [" + parentFilter.DataBaseTemporaryTableName + "_tmp"+ "] inner join ["
                            + filters[i].DataBaseTemporaryTableName + "] on [" + parentFilter.DataBaseTemporaryTableName
                            + "_tmp].[_ID]=[" + filters[i].DataBaseTemporaryTableName + "].[_ID] and ["
                            + parentFilter.DataBaseTemporaryTableName
                            + "_tmp].[_IDR]=[" + filters[i].DataBaseTemporaryTableName + "].[_IDR]";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                    firstcgoodelement = true;
                    // _tmp must hold the latest result before the next join or the exclusion pass
                    // reads it. The refresh is skipped only after the last filter when no
                    // exclusion was seen, since the result is already in the parent's table.
                    if (i + 1 < filters.Count || endsoons)
                    {

                        try
                        {
                            parentFilter.MBaseProjection.Command.CommandText =
                                "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                            parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        parentFilter.MBaseProjection.Command.CommandText =
                          "select DISTINCT [_ID],[_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "_tmp] from [" +
                          parentFilter.DataBaseTemporaryTableName + "]";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                }
                // Exclusion pass: each excluded filter removes every row whose _ID appears in its
                // table, because the LEFT OUTER JOIN with IS NULL keeps only unmatched rows. _IDR
                // is not compared.
                for (int i = 0; i < filters.Count; i++)
                {
                    if (!filters[i].Exclusion)
                        continue;
                    try
                    {
                        parentFilter.MBaseProjection.Command.CommandText =
                            "drop table [" + parentFilter.DataBaseTemporaryTableName + "]";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                    catch
                    {
                    }

                    parentFilter.MBaseProjection.Command.CommandText =
                        "select DISTINCT [" + parentFilter.DataBaseTemporaryTableName
                        + "_tmp].[_ID],[" + parentFilter.DataBaseTemporaryTableName
                        + "_tmp].[_IDR] into [" + parentFilter.DataBaseTemporaryTableName
                        + "] from [" + parentFilter.DataBaseTemporaryTableName + "_tmp"+ "] LEFT OUTER JOIN ["
                        + filters[i].DataBaseTemporaryTableName + "]  ON [" + parentFilter.DataBaseTemporaryTableName
                        + "_tmp].[_ID]=[" + filters[i].DataBaseTemporaryTableName +
                        "].[_ID] WHERE [" + filters[i].DataBaseTemporaryTableName + "].[_ID] IS NULL";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();

                    // After every exclusion except the last, the result is copied back into _tmp
                    // so that the next exclusion starts from it.
                    if (i < endPosition)// if we need this table only for base table with nex exceptioned filter
                    {
                        try
                        {
                            parentFilter.MBaseProjection.Command.CommandText =
                                "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                            parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        parentFilter.MBaseProjection.Command.CommandText =
                      "select DISTINCT [_ID],[_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "_tmp] from [" +
                      parentFilter.DataBaseTemporaryTableName + "]";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                }
                // The parent's table now holds the final result, so the work table is dropped.
                try
                {
                    parentFilter.MBaseProjection.Command.CommandText =
                        "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
                catch
                {
                }
            }
            catch (Exception e)
            {
                // Reports the message and stack trace, then rethrows with throw; so the stack
                // trace is kept.
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Union counterpart of IntersectFilters. Each later filter's rows are appended with
        /// INSERT, and exclusions are then removed on _ID as in IntersectFilters. As in
        /// IntersectFilters, errors from the non-guarded commands reach the caller.
        /// </summary>
        public static void SumFilters(Filter parentFilter, List<Filter> filters)
        {
            try
            {
                // Same create-or-clear start as IntersectFilters; the delete in the catch is not
                // guarded.
                parentFilter.MBaseProjection.Command.CommandText =
                    "create table [" + parentFilter.DataBaseTemporaryTableName + "] ([_ID] Varchar,[_IDR] Varchar)";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            }
            catch
            {
                parentFilter.MBaseProjection.Command.CommandText =                                      //create table if not exist
                    "delete from [" + parentFilter.DataBaseTemporaryTableName + "]";                     //clear it
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            }

            if (filters.Count == 0)
            {
                return;
            }

            try
            {
                parentFilter.MBaseProjection.Command.CommandText =
                    "drop table [" + parentFilter.DataBaseTemporaryTableName + "]";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            }
            catch
            {
            }
            // As in IntersectFilters, a single filter is copied as it is, whatever its Exclusion
            // flag.
            if (filters.Count == 1)
            {
                parentFilter.MBaseProjection.Command.CommandText =
                   "select DISTINCT [_ID],[_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "] from [" +
                   filters[0].DataBaseTemporaryTableName + "]";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                return;
            }
            try
            {
                parentFilter.MBaseProjection.Command.CommandText =
                    "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            }
            catch
            {
            }
            parentFilter.MBaseProjection.Command.CommandText =
               "select DISTINCT [_ID],[_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "_tmp] from [" +
               filters[0].DataBaseTemporaryTableName + "]";
            parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            bool endsoons = false;
            int endPosition = -1;
            // filters[0] seeds _tmp and so joins the sum even when it is excluded; marking it here
            // lets the exclusion pass remove its _ID values later.
            if (filters[0].Exclusion)
            {
                endsoons = true;
                endPosition = 0;
            }
            // Worked case: A {1,2}, B {2,3}, and C {3} marked Exclusion. i = 1 gives A plus B and
            // i = 2 adds C, with _tmp becoming {1,2,3} after each step. The exclusion pass then
            // removes _ID 3, leaving {1,2}.
            for (int i = 1; i < filters.Count; i++)
            {
                try
                {
                    parentFilter.MBaseProjection.Command.CommandText =
                        "drop table [" + parentFilter.DataBaseTemporaryTableName + "]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
                catch
                {
                }
                if (filters[i].Exclusion)
                {
                    endsoons = true;
                    endPosition = i;
                }
                // The parent's table is rebuilt from _tmp before appending, since it was dropped
                // just above.
                parentFilter.MBaseProjection.Command.CommandText =
                    "select DISTINCT [" + parentFilter.DataBaseTemporaryTableName
                    + "_tmp].[_ID],[" + parentFilter.DataBaseTemporaryTableName
                    + "_tmp].[_IDR] into [" + parentFilter.DataBaseTemporaryTableName
                    + "] from [" + parentFilter.DataBaseTemporaryTableName +"_tmp]";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                // Rows of excluded filters are appended too, but they do not survive, because the
                // exclusion pass removes every row whose _ID occurs in such a filter. INSERT can
                // add rows that are already present; the final copy at the end removes those.
                parentFilter.MBaseProjection.Command.CommandText =
                   "insert into [" + parentFilter.DataBaseTemporaryTableName + "] select DISTINCT [" + filters[i].DataBaseTemporaryTableName 
                   + "].[_ID],[" + filters[i].DataBaseTemporaryTableName 
                   + "].[_IDR] from [" + filters[i].DataBaseTemporaryTableName +"]";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();

                // Same rule as in IntersectFilters: _tmp follows the result whenever another
                // filter or the exclusion pass will read it.
                if (i + 1 < filters.Count || endsoons)
                {

                    try
                    {
                        parentFilter.MBaseProjection.Command.CommandText =
                            "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                    parentFilter.MBaseProjection.Command.CommandText =
                     "select DISTINCT [_ID], [_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "_tmp] from [" 
                     + parentFilter.DataBaseTemporaryTableName + "]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
            }
            // Exclusion pass as in IntersectFilters: rows whose _ID occurs in an excluded filter
            // are removed, and _tmp is refreshed between exclusions.
            for (int i = 0; i < filters.Count; i++)
            {
                if (!filters[i].Exclusion)
                    continue;
                try
                {
                    parentFilter.MBaseProjection.Command.CommandText =
                        "drop table [" + parentFilter.DataBaseTemporaryTableName + "]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
                catch
                {
                }

                parentFilter.MBaseProjection.Command.CommandText =
                    "select DISTINCT [" + parentFilter.DataBaseTemporaryTableName
                    + "_tmp].[_ID],[" + parentFilter.DataBaseTemporaryTableName
                    + "_tmp].[_IDR] into [" + parentFilter.DataBaseTemporaryTableName 
                    + "] from [" + parentFilter.DataBaseTemporaryTableName + "_tmp"+ "] LEFT OUTER JOIN ["
                    + filters[i].DataBaseTemporaryTableName + "]  ON [" + parentFilter.DataBaseTemporaryTableName
                    + "_tmp].[_ID]=[" + filters[i].DataBaseTemporaryTableName + "].[_ID] WHERE [" 
                    + filters[i].DataBaseTemporaryTableName + "].[_ID] IS NULL";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();

                if (i < endPosition)// if we need this table only for base table with nex exceptioned filter
                {
                    try
                    {
                        parentFilter.MBaseProjection.Command.CommandText =
                            "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                        parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                    }
                    catch
                    {
                    }
                    parentFilter.MBaseProjection.Command.CommandText =
                        "select DISTINCT [_ID], [_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "_tmp] from [" 
                        + parentFilter.DataBaseTemporaryTableName + "]";
                    parentFilter.MBaseProjection.Command.ExecuteNonQuery();
                }
            }
            // A final round trip through _tmp applies DISTINCT to the result, removing duplicates
            // that INSERT may have added. _tmp is left in place afterwards.
            try
            {
                parentFilter.MBaseProjection.Command.CommandText =
                    "drop table [" + parentFilter.DataBaseTemporaryTableName + "_tmp]";
                parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            }
            catch
            {
            }

            parentFilter.MBaseProjection.Command.CommandText =
                    "select DISTINCT [_ID], [_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "_tmp] from [" 
                    + parentFilter.DataBaseTemporaryTableName + "]";
            parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            parentFilter.MBaseProjection.Command.CommandText =
                    "drop table [" + parentFilter.DataBaseTemporaryTableName + "]";
            parentFilter.MBaseProjection.Command.ExecuteNonQuery();
            parentFilter.MBaseProjection.Command.CommandText =
                    "select DISTINCT [_ID], [_IDR] into [" + parentFilter.DataBaseTemporaryTableName + "] from [" 
                    + parentFilter.DataBaseTemporaryTableName + "_tmp]";
            parentFilter.MBaseProjection.Command.ExecuteNonQuery(); 
            
        }

        /// <summary>
        /// Builds a nested subquery over filters from index to the end, joining each table with the
        /// subquery for the rest on fieldName, which is inserted without brackets. The recursion
        /// stops at the last filter, and index must lie within the list. Aliases carry flag and
        /// index, so each nested level gets its own names. With tables T1 and T2, fieldName _ID,
        /// flag x and index 0 it returns (select [T2]._ID from [T1] as temprrx0 inner join (select
        /// [T2]._ID from [T2]) as temprx0 on [temprrx0]._ID=[temprx0]._ID).
        /// </summary>
        static string GetSqlQueryIntersectionOnTables(int index, List<Filter> filters, string fieldName, string flag)
        {

            if (filters.Count - 1 == index)
                return "(select [" + filters[filters.Count - 1].DataBaseTemporaryTableName + "]." + fieldName +
                       " from [" + filters[filters.Count - 1].DataBaseTemporaryTableName + "])";
            else
                return "(select [" + filters[filters.Count - 1].DataBaseTemporaryTableName + "]." + fieldName +
                       " from [" + filters[index].DataBaseTemporaryTableName + "] as temprr" + flag + index + " inner join "
                       + GetSqlQueryIntersectionOnTables(index + 1, filters, fieldName, flag)
                       + " as tempr" + flag + index + " on [temprr" + flag + index + "]." + fieldName + "=[tempr" + flag + index + "]." + fieldName + ")";
        }
        #endregion
        /// <summary>
        /// Marks this filter and, recursively, every child as needing both a result and a view
        /// refresh. Each child's marking also travels up through its ParentFilter and raises Update
        /// along the way.
        /// </summary>
        public void MakeNew()
        {
            this.MustUpdateView = true;
            this.MustUpdateResult = true;
            foreach (Filter f in Filters)
            {
                f.MakeNew();
            }
        }
    }
}
