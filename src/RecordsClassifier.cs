/*
 * Decides which records of a projection database are exported by building working tables of (_ID,
 * _IDR) key pairs whose names all start with "Ultimate_Table". The constructor and
 * RefreshGenerating seed one such table per type from the enabled filters. GetReasoningNodes and
 * FullfillNodes then build a tree of relation links for each selected type. After that, either
 * FullAllTables (numbered tables along each tree path, merged per type) or Forwarding (one table
 * per type, grown until nothing changes) spreads the selection along relations, running SQL on one
 * shared OleDb command. IsQualifiedForExporting answers per record from the first table listed for
 * its type, and on the first record of each type it adds a count and area entry to ExportList.
 * RefreshGenerating and TideUpTheBase drop every table with that prefix.
 */
using System;

using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.OleDb;



namespace SwdeFileModule
{
    public class RecordsClassifier
    {
        static int index=0;
        /// <summary>
        /// Its SubFilters seed the working tables. Its first sub-filter supplies the projection
        /// metadata and the AddValuesToTable and DeleteTmpTable helpers used for every merge and
        /// drop below.
        /// </summary>
        private FilterNode MFilterNode;
        /// <summary>
        /// Taken from the filter node. Its Command is the shared command, and its MirrorCollection
        /// and Areas give the type metadata read by the tree building, the spreading and the
        /// report.
        /// </summary>
        public BaseProjection MBaseProjection;
        /// <summary>
        /// The one command every query here runs on. CommandText and Parameters are overwritten per
        /// statement, so each reader is closed before the next statement is set.
        /// </summary>
        private OleDbCommand command;
        public bool CopyUnrelated;

        /// <summary>
        /// One head node per user-selected type, leaving out the three excluded types.
        /// FullAllTables walks these heads, and RefreshGenerating rebuilds them and carries the
        /// choices over.
        /// </summary>
        public List<TableReasoningNode> MReasoningNodes;
        List<string> UltimateTables=new List<string>();
        /// <summary>
        /// Types that already have an Ultimate_Table_&lt;type&gt; table. Forwarding reads it to
        /// choose between creating that table and merging into it.
        /// </summary>
        List<string> EveryTableList = new List<string>();
        /// <summary>
        /// Types with at least one enabled filter, in filter order. A second enabled filter on the
        /// same type merges into the existing table instead of creating it again.
        /// </summary>
        List<string> UserSelection = new List<string>();
        /// <summary>
        /// Per-type cache of record keys built on the first IsQualifiedForExporting call for that
        /// type; RefreshGenerating clears it.
        /// </summary>
        SortedList<string, List<string>> RecordsIdentyfications = new SortedList<string, List<string>>();
        /// <summary>
        /// Per type, the names of the working tables that hold its selected keys. Entry 0 is the
        /// table IsQualifiedForExporting reads, and FullAllTables merges entries 1 and up into it.
        /// For a seeded type, entry 0 is Ultimate_Table_&lt;type&gt;; for a type first reached by
        /// ForwardTablesFullfilling, it is the first numbered table made for it.
        /// </summary>
        SortedList<string, List<string>> AssemblyTables = new SortedList<string, List<string>>();
        /// <summary>
        /// When true, the first IsQualifiedForExporting call for a type also runs count and area
        /// queries and adds one ExportDataInfo for that type.
        /// </summary>
        public bool GenerateReport=true;
        /// <summary>
        /// Filled by IsQualifiedForExporting with at most one entry per type. RefreshGenerating
        /// hands the current list to the report and starts a new one.
        /// </summary>
        public List<ExportDataInfo> ExportList = new List<ExportDataInfo>();
        /// <summary>
        /// Counter for GenerateNextFreeTableName. It is pre-incremented, so the first generated
        /// name uses 2, and RefreshGenerating does not reset it.
        /// </summary>
        int NextIndex=1;
        
        /// <summary>
        /// Seeds the working tables from the enabled filters of fn and then builds the reasoning
        /// tree. The seeding uses select into, so it relies on no table named
        /// Ultimate_Table_&lt;type&gt; existing yet for a selected type.
        /// </summary>
        public RecordsClassifier(FilterNode fn,string mainOutTable,bool copyUnrelated)
        {
            MFilterNode=fn;
            CopyUnrelated = copyUnrelated;
            // Index 0 is read here, so fn needs at least one sub-filter; later methods also rely
            // on SubFilters[0] for metadata and table helpers.
            Filter f = fn.SubFilters[0];
            MBaseProjection = MFilterNode.MBaseProjection;


            command = MBaseProjection.Command;            

            // The first enabled filter of a type creates Ultimate_Table_<type>, and each later
            // enabled filter of the same type is merged into it through AddValuesToTable. For
            // example, two enabled filters on type T give one table holding the keys of both.
            foreach(Filter fil in fn.SubFilters)
            {
                // Called for every filter, enabled or not, before its temporary table is read.
                fil.RefreshForResult();
                if(fil.Enabled)
                    if (UserSelection.Contains(fil.TableName))
                    {
                        fil.AddValuesToTable(fil.DataBaseTemporaryTableName,"Ultimate_Table_"+fil.TableName); 
                    }
                    else
                    {
                        // DISTINCT keeps one row per (_ID, _IDR) pair even when the filter's
                        // temporary table repeats keys.
                        command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + fil.TableName + "] from [" + fil.DataBaseTemporaryTableName + "]";
                        command.ExecuteNonQuery();
                        UserSelection.Add(fil.TableName);
                        EveryTableList.Add(fil.TableName);
                        AssemblyTables.Add(fil.TableName, new List<string>());
                        AssemblyTables[fil.TableName].Add("Ultimate_Table_" + fil.TableName);
                    }
            }

            // Built last, after UserSelection is complete, because GetReasoningNodes makes one
            // head per entry of it.
            MReasoningNodes = GetReasoningNodes();
        }

        /// <summary>
        /// Makes one head node per selected type and fills each with its relation tree. Heads have
        /// no parent, are selected and reason forward. An empty UserSelection gives an empty list.
        /// </summary>
        public List<TableReasoningNode> GetReasoningNodes()
        {
            List<TableReasoningNode> reNodes = new List<TableReasoningNode>();

            foreach (string s in UserSelection)
            {
                // These three types get no head node, so FullAllTables does not spread from them.
                // Their seeded tables are still read by IsQualifiedForExporting.
                if (s == "G5ZMN" || s == "G5DOK" || s == "G5ADR") continue;

                TableReasoningNode trn = new TableReasoningNode(null);                
                trn.Head = true;
                trn.Selected = true;
                trn.TableName = s;
                trn.MReasoning = Reasoning.Forward;

                FullfillNodes(trn, "");               

                reNodes.Add(trn);
            }

            return reNodes;
        }

        /// <summary>
        /// Walks from node up through its parents, node included, and reports whether any of them
        /// has tabmeName as its type. FullfillNodes and ForwardTablesFullfilling use it to avoid
        /// following a type already on the current path, which keeps their recursion finite on
        /// cyclic relations. For example, on the path A, B, C, asking for A from C returns true.
        /// </summary>
        public bool ExistInTree(string tabmeName, TableReasoningNode node)
        {
            if (node.TableName == tabmeName) return true;

            // Reaching a head, whose parent is null, ends the walk with false.
            if (node.Parent == null) return false;

            return ExistInTree(tabmeName, node.Parent);
        }

        /// <summary>
        /// Adds to node one forward, selected child per outgoing relation of its type. It also adds
        /// one unselected child, with Head false, per field of any type that points back at its
        /// type. In the first loop, omitTable (the parent's type) skips the relation leading
        /// straight back to the parent. A child is attached even when it is not expanded, so a
        /// cycle A to B to A ends in a leaf node for A.
        /// </summary>
        public void FullfillNodes(TableReasoningNode node,string omitTable)
        {
           
            // Nodes of the three excluded types are never expanded.
            if (node.TableName == "G5ZMN" || node.TableName == "G5DOK" || node.TableName == "G5ADR") return;

          

            // Outgoing links: every target type of every field of this node's type, as listed in
            // the projection reached through the first sub-filter.
            foreach (KeyValuePair<string, FieldElement> fe in MFilterNode.SubFilters[0].MBaseProjection.MirrorCollection[node.TableName].InMemoryTableType.FieldElements)
            {
                

                foreach (KeyValuePair<string, TableType> tt in fe.Value.MultiRelations)
                {
                    if (tt.Key == "G5ZMN" || tt.Key == "G5DOK" || tt.Key == "G5ADR") continue;

                    if (tt.Key == omitTable) continue;

                    // The child gets node as its parent, which ExistInTree relies on at the deeper
                    // levels.
                    TableReasoningNode trn = new TableReasoningNode(node);
                    trn.Head = true;
                    trn.Selected = true;
                    trn.MReasoning = Reasoning.Forward;
                    trn.TableName = tt.Key;

                    // The check covers node and its ancestors, so the child for a type already on
                    // the path is attached but left empty.
                    if (!ExistInTree(tt.Key, node))
                        FullfillNodes(trn, node.TableName);


                    node.Nodes.Add(trn);

                }
            }
            
            // Incoming links: scans every mirror type for fields whose relation targets include
            // this node's type. Each such field gives one child of the pointing type.
            foreach (KeyValuePair<string, BaseMirrorTableType> bmt in MBaseProjection.MirrorCollection)
            {
                foreach (KeyValuePair<string, FieldElement> fe in bmt.Value.InMemoryTableType.FieldElements)
                {
                    foreach (KeyValuePair<string, TableType> tt in fe.Value.MultiRelations)
                    {
                        // Tested on the pointing type, so fields of the excluded types never
                        // produce incoming children.
                        if (bmt.Key == "G5ZMN" || bmt.Key == "G5DOK" || bmt.Key == "G5ADR") continue;

                        if (omitTable == tt.Key) continue;

                        if (tt.Key == node.TableName)
                        {
                            TableReasoningNode trn = new TableReasoningNode(node);
                            // Incoming children start unselected, and no reasoning direction is
                            // set here. ForwardTablesFullfilling follows one backward only when
                            // Selected is true and MReasoning is Backward.
                            trn.Head = false;
                            trn.Selected = false;
                            // Relation names the field on the pointing type that holds the link.
                            // BackTablesFullfilling joins on this column.
                            trn.Relation = fe.Key;
                            trn.TableName = bmt.Key;

                            if (!ExistInTree(bmt.Key, node))
                                FullfillNodes(trn, node.TableName);


                            node.Nodes.Add(trn);
                        }
                    }

                }
            
            }
        }

        /// <summary>
        /// Returns whether the record's key appears in entry 0 of AssemblyTables for its type; a
        /// type with no entry returns false at once without a query. The first call per type loads
        /// that table into RecordsIdentyfications, so later changes to the table are not seen until
        /// RefreshGenerating clears the cache. Any exception is passed to
        /// ErrorContainer.ReportError, and the record counts as not qualified.
        /// </summary>
        public bool IsQualifiedForExporting(RecordHeader rh)
        {
            OleDbDataReader odr;
            bool ret;
            try
            {
                if (AssemblyTables.ContainsKey(rh.Type) == false)
                    return false;

                    if (RecordsIdentyfications.ContainsKey(rh.Type) == false)
                    {
                        // Reads entry 0 only. After FullAllTables has merged the type's other
                        // entries into it, this is the full selection.
                        command.CommandText = "select DISTINCT [_ID],[_IDR] from [" + AssemblyTables[rh.Type][0] + "]";
                        odr = command.ExecuteReader();

                        RecordsIdentyfications.Add(rh.Type, new List<string>());
                        
                        // Each row is kept in all three key shapes, so every record of the type
                        // finds its own, whatever mix of ID and IDR it carries. ID and IDR are
                        // joined by a comma, which neither can hold.
                        while (ret=odr.Read())
                        {
                            // For example, a row with _ID 17 and _IDR 4 stores "17,4", "17," and
                            // ",4".
                            RecordsIdentyfications[rh.Type].Add(odr.GetValue(0).ToString() + "," + odr.GetValue(1).ToString());
                            RecordsIdentyfications[rh.Type].Add(odr.GetValue(0).ToString() + ",");
                            RecordsIdentyfications[rh.Type].Add("," + odr.GetValue(1).ToString());

                                
                        }

                        odr.Close();

                        // Built inside the first-load branch, so each type gets at most one report
                        // entry per cache lifetime, taken when its first record is checked.
                        if (GenerateReport)
                        {
                            ExportDataInfo edi = new ExportDataInfo();
                            edi.TableName=rh.Type;

                            // Looks up the area field for the type. It is kept only when the
                            // type's base fields contain it; otherwise the count-only queries
                            // below are used.
                            string s = MBaseProjection.Areas.GetValue(new string[] { rh.Type });

                            if (MBaseProjection.MirrorCollection[rh.Type].BaseFields.ContainsKey(s) == false) s = "";

                            if (s != null && s != "")
                            {

                                // Counts and sums the area over the selected keys joined back to
                                // the source table on both _ID and _IDR, so only source rows that
                                // match both parts of a key are counted.
                                command.CommandText = "select Count([" + rh.Type + "].[_ID]),SUM([" + rh.Type + "].[" + s + "]) from [" + AssemblyTables[rh.Type][0] + "] inner join [" + rh.Type + "] on [" +rh.Type+"].[_IDR]=["+AssemblyTables[rh.Type][0]+"].[_IDR] and [" +rh.Type+"].[_ID]=["+AssemblyTables[rh.Type][0]+"].[_ID]";
                                odr = command.ExecuteReader();
                                odr.Read();
                                edi.ResultCount = odr.GetValue(0).ToString();
                                edi.ResultArea = odr.GetValue(1).ToString();
                                odr.Close();


                                // The same figures over the whole source table give the original
                                // values to compare against.
                                command.CommandText = "select Count([_ID]),SUM([" + s + "]) from [" + rh.Type + "]";
                                odr = command.ExecuteReader();
                                odr.Read();
                                edi.OriginalCount = odr.GetValue(0).ToString();
                                edi.OriginalArea = odr.GetValue(1).ToString();
                                odr.Close();
                            }

                            else
                            {


                                // Without an area field only the counts are filled in, and the
                                // area members stay as ExportDataInfo leaves them.
                                command.CommandText = "select Count([_ID]) from [" + AssemblyTables[rh.Type][0] + "]";
                                odr = command.ExecuteReader();
                                odr.Read();
                                edi.ResultCount = odr.GetValue(0).ToString();
                                odr.Close();


                                command.CommandText = "select Count([_ID]) from [" + rh.Type + "]";
                                odr = command.ExecuteReader();
                                odr.Read();
                                edi.OriginalCount = odr.GetValue(0).ToString();
                                odr.Close();
                            }
                            

                           ExportList.Add(edi);
                        }
                       
                    }

                    // Uses the key shapes of the load above. A record with both ID and IDR
                    // empty is never exported.
                    if (rh.ID != "" && rh.IDR != "")
                        return RecordsIdentyfications[rh.Type].Contains(rh.ID + "," + rh.IDR);
                    else if (rh.ID != "")
                        return RecordsIdentyfications[rh.Type].Contains(rh.ID + ",");
                    else if (rh.IDR != "")
                        return RecordsIdentyfications[rh.Type].Contains("," + rh.IDR);

                    return false;  

            }

            catch (Exception e)
            {
                // Message and stack trace are reported, and control falls through to the final
                // return false.
                ErrorContainer.ReportError(e.Message+" : "+e.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Returns a fresh name on each call: "Ultimate_Table_2_", then "Ultimate_Table_3_", and so
        /// on. The shared prefix lets the drop loops in RefreshGenerating and TideUpTheBase find
        /// these tables, and callers add "_tmp" or "_t" for their temporaries.
        /// </summary>
        public string GenerateNextFreeTableName()
        {
            return "Ultimate_Table_" + (++NextIndex).ToString() + "_";
        }

        /// <summary>
        /// Runs the tree-based spread. Starting from each head's seed table,
        /// ForwardTablesFullfilling creates numbered tables along every path. Then each type's
        /// extra tables are merged into its entry 0, so IsQualifiedForExporting sees one table per
        /// type. The numbered tables stay in the database after merging until a drop loop removes
        /// them.
        /// </summary>
        public void FullAllTables()
        {
            foreach (TableReasoningNode tn in MReasoningNodes)
            {
                // Every head's type is in UserSelection and so has an entry 0 from seeding.
                ForwardTablesFullfilling(tn.TableName, AssemblyTables[tn.TableName][0], tn);
            }


            foreach (KeyValuePair<string, List<string>> kp in AssemblyTables)
            {
                // Starts at 1 because entry 0 is the destination; a type with a single table is
                // left as it is.
                for (int x = 1; x < kp.Value.Count; x++)
                {
                    // Uses the first sub-filter only as a holder of the merge helper.
                    MFilterNode.SubFilters[0].AddValuesToTable(kp.Value[x], kp.Value[0]);

                }
            }

        }

        /// <summary>
        /// Follows an incoming link backwards. It collects the records of node's type whose
        /// Relation field points at any _ID or _IDR in prevTableName, and stores them in a new
        /// numbered table registered under node's type. It then spreads forward from that table,
        /// with node as the position in the tree.
        /// </summary>
        public void BackTablesFullfilling(string prevTableType, string prevTableName, TableReasoningNode node)
        {
            // Registered before the query runs, so FullAllTables merges this table into the type's
            // entry 0 later.
            string newTableName = GenerateNextFreeTableName();
            if (!AssemblyTables.ContainsKey(node.TableName))
                AssemblyTables.Add(node.TableName, new List<string>());

            AssemblyTables[node.TableName].Add(newTableName);

            // For a multi-relation field, the links sit in <type>_MultiRelations rows. A row
            // qualifies when its ID_Relation equals a previous _ID or _IDR, and its own ID and IDR
            // become the new keys.
            if (MBaseProjection.MirrorCollection[node.TableName].InMemoryTableType.FieldElements[node.Relation].MultiRelation || MBaseProjection.MirrorCollection[node.TableName].InMemoryTableType.FieldElements[node.Relation].HasBeenChangedToMultiRelation)
            {
                //dobijam poveze po ID_Relation
                command.CommandText = "select DISTINCT [ID] as [_ID],[IDR] as [_IDR]  into [" + newTableName + "] from (select [" + node.TableName + "_MultiRelations].[ID],[" + node.TableName + "_MultiRelations].[IDR] from [" + node.TableName + "_MultiRelations] inner join [" + prevTableName + "] on [" + prevTableName + "].[_ID]=[" + node.TableName + "_MultiRelations].[ID_Relation] union (select [" + node.TableName + "_MultiRelations].[ID],[" + node.TableName + "_MultiRelations].[IDR] from [" + node.TableName + "_MultiRelations] inner join [" + prevTableName + "] on [" + prevTableName + "].[_IDR]=[" + node.TableName + "_MultiRelations].[ID_Relation]))";
                command.ExecuteNonQuery();


                 // A field changed to a multi-relation can still hold links in its plain column,
                 // so those links are gathered into a _tmp table, merged into the new table, and
                 // the _tmp table is dropped.
                 if (MBaseProjection.MirrorCollection[node.TableName].InMemoryTableType.FieldElements[node.Relation].HasBeenChangedToMultiRelation)
                 {
                     // U ovom slucaju je nastale promene i bice neophodna tabela newTableName_tmp

                     command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + newTableName + "_tmp] from  ( select [" + node.TableName + "].[_ID],[" + node.TableName + "].[_IDR] from [" + node.TableName + "] inner join [" + prevTableName + "] on [" + node.TableName + "].[" + node.Relation + "]=[" + prevTableName + "].[_ID] union ( select [" + node.TableName + "].[_ID],[" + node.TableName + "].[_IDR] from [" + node.TableName + "] inner join [" + prevTableName + "] on [" + node.TableName + "].[" + node.Relation + "]=[" + prevTableName + "].[_IDR]))";

                     command.ExecuteNonQuery();

                     MFilterNode.SubFilters[0].AddValuesToTable(newTableName + "_tmp", newTableName);
                     MFilterNode.SubFilters[0].DeleteTmpTable(newTableName + "_tmp");
                 }

        
            }
            else
            {                

                // Plain field: rows of node's type whose Relation column equals a previous _ID or
                // _IDR. The union covers both key parts, and DISTINCT removes duplicates.
                command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + newTableName + "] from (select DISTINCT [" + node.TableName + "].[_ID],[" + node.TableName + "].[_IDR] from [" + node.TableName + "] inner join [" + prevTableName + "] on [" + node.TableName + "].[" + node.Relation + "]=[" + prevTableName + "].[_ID] union (select DISTINCT [" + node.TableName + "].[_ID],[" + node.TableName + "].[_IDR] from [" + node.TableName + "] inner join [" + prevTableName + "] on [" + node.TableName + "].[" + node.Relation + "]=[" + prevTableName + "].[_IDR] ))";
                command.ExecuteNonQuery();

                              

            }

            // The forward spread continues from the records just found, so a backward step can
            // open new forward paths below node.
            ForwardTablesFullfilling(node.TableName, newTableName, node);

        }

        /// <summary>
        /// Builds one new working table for every relation target of tableType, reached from the
        /// records in oldName, and then recurses into each target. As in FullfillNodes, a type
        /// already on the path to the root gets its table but is not followed again.
        /// </summary>
        public void ForwardTablesFullfilling(string tableType, string oldName, TableReasoningNode node)
        {

            // Pairs of target type and new table collected during the loops, so the recursion
            // starts only after all of this level's tables exist.
            List<KeyValuePair<string, string>> toNodes = new List<KeyValuePair<string, string>>();
            string newTableName;

            foreach (KeyValuePair<string, FieldElement> fe in MFilterNode.SubFilters[0].MBaseProjection.MirrorCollection[tableType].InMemoryTableType.FieldElements)
            {
                foreach (KeyValuePair<string, TableType> tt in fe.Value.MultiRelations)
                {
                    
                        // Each relation gets its own table, even when two fields lead to the same
                        // type; FullAllTables later merges them.
                        newTableName = GenerateNextFreeTableName();
                        
                        if (!AssemblyTables.ContainsKey(tt.Key))
                            AssemblyTables.Add(tt.Key, new List<string>());

                        AssemblyTables[tt.Key].Add(newTableName);                                                

                        toNodes.Add(new KeyValuePair<string,string>(tt.Key,newTableName));
                        

						// Multi-relation links: the first query gathers the ID_Relation values of
						// link rows belonging to records in oldName, matched by ID to _ID or by
						// IDR to _IDR. It keeps only rows whose ApplicationName is the target or
						// blank and whose Relation is this field. The second query turns those
						// values into target records matched on _ID or _IDR.
						if (fe.Value.MultiRelation || fe.Value.HasBeenChangedToMultiRelation)
						{
							//dobijam poveze po ID_Relation, sto znaci ono sto je sadrzao u polju je sada id-referenca na drugu tabelu. Id reference odgovara redu u tabeli Relations tipa tt.Key. 
							//U ovim redovima postoji polje relation koje se odnosi na fe.Key . Takodje u ovom redu u Relations se nalazi u polju ApplicationName tt.Key . Ovde cu metodom odabrati relevante redove
							//pa shodno toj selekciji uqedloniti duplikate. 
							// Only the links of this field, as in Forwarding.
							command.CommandText = "select DISTINCT [ID_Relation] as [" + fe.Key + "] into [" + newTableName + "_tmp] from (select [ID_Relation] from [" + tableType + "_MultiRelations] inner join [" + oldName + "] on [" + tableType + "_MultiRelations].[ID]=[" + oldName + "].[_ID] where ([" + tableType + "_MultiRelations].[ApplicationName]='" + tt.Key + "' or [" + tableType + "_MultiRelations].[ApplicationName]='') and [" + tableType + "_MultiRelations].[Relation]=? union (select [ID_Relation] from [" + tableType + "_MultiRelations] inner join [" + oldName + "] on [" + tableType + "_MultiRelations].[IDR]=[" + oldName + "].[_IDR] where ([" + tableType + "_MultiRelations].[ApplicationName]='" + tt.Key + "' or [" + tableType + "_MultiRelations].[ApplicationName]='') and [" + tableType + "_MultiRelations].[Relation]=? ))";
							// OleDb binds ? placeholders by position, not by name, so the two
							// values are added in the order the placeholders appear. Clearing
							// before and after keeps parameters out of the other statements on the
							// shared command.
							command.Parameters.Clear();
							command.Parameters.AddWithValue("@relacja", fe.Key);
							command.Parameters.AddWithValue("@relacja2", fe.Key);

							command.ExecuteNonQuery();
							command.Parameters.Clear();


							command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + newTableName + "] from (select  [_ID],[_IDR] from [" + tt.Key + "] inner join [" + newTableName + "_tmp] on [" + tt.Key + "].[_ID]=[" + newTableName + "_tmp].[" + fe.Key + "] union (select  [_ID],[_IDR] from [" + tt.Key + "] inner join [" + newTableName + "_tmp] on [" + tt.Key + "].[_IDR]=[" + newTableName + "_tmp].[" + fe.Key + "] ))";

							command.ExecuteNonQuery();

							// The _tmp name is dropped before the changed-field branch below
							// reuses it.
							MFilterNode.SubFilters[0].DeleteTmpTable(newTableName + "_tmp");



							if (fe.Value.HasBeenChangedToMultiRelation)
							{

								// The same plain-column lookup as the non-multi branch, written to
								// a _t table and merged, so the new table holds both kinds of
								// link.
								command.CommandText = "select DISTINCT [" + fe.Key + "] into [" + newTableName + "_tmp] from (select [" + fe.Key + "] from [" + tableType + "] inner join [" + oldName + "] on [" + tableType + "].[_ID]=[" + oldName + "].[_ID] union (select [" + fe.Key + "] from [" + tableType + "] inner join [" + oldName + "] on [" + tableType + "].[_IDR]=[" + oldName + "].[_IDR]))";

								command.ExecuteNonQuery();


								command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + newTableName + "_t] from (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [" + newTableName + "_tmp] on [" + tt.Key + "].[_ID]=[" + newTableName + "_tmp].[" + fe.Key + "] union (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [" + newTableName + "_tmp] on [" + tt.Key + "].[_IDR]=[" + newTableName + "_tmp].[" + fe.Key + "] ))";


								command.ExecuteNonQuery();


								MFilterNode.SubFilters[0].DeleteTmpTable(newTableName + "_tmp");
								MFilterNode.SubFilters[0].AddValuesToTable(newTableName + "_t", newTableName);
								MFilterNode.SubFilters[0].DeleteTmpTable(newTableName + "_t");
							}
						}
						else
						{

							// Plain field: its distinct values over the records in oldName,
							// matched on _ID or _IDR, go to a _tmp table whose column is named
							// after the field.
							command.CommandText = "select DISTINCT [" + fe.Key + "] into [" + newTableName + "_tmp] from ( select [" + fe.Key + "] from [" + tableType + "] inner join [" + oldName + "] on [" + tableType + "].[_ID]=[" + oldName + "].[_ID] union ( select [" + fe.Key + "] from [" + tableType + "] inner join [" + oldName + "] on [" + tableType + "].[_IDR]=[" + oldName + "].[_IDR] ))";

							command.ExecuteNonQuery();


							// Target records whose _ID or _IDR equals one of those values make up
							// the new table. For example, if a record in oldName holds 12 in the
							// field and the target has one record with _ID 12 and another with
							// _IDR 12, both go in.
							command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + newTableName + "] from ( select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [" + newTableName + "_tmp] on [" + tt.Key + "].[_ID]=[" + newTableName + "_tmp].[" + fe.Key + "] union ( select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [" + newTableName + "_tmp] on [" + tt.Key + "].[_IDR]=[" + newTableName + "_tmp].[" + fe.Key + "] ))";


							command.ExecuteNonQuery();


							MFilterNode.SubFilters[0].DeleteTmpTable(newTableName + "_tmp");

						

                    }



                }
            }
            
            // Recursion runs after every relation of this level is built. When a target type has
            // no matching child, a node that only marks the path is made for it: the deeper levels
            // then do no backward filling, and still stop at a type already on the path.
            foreach (KeyValuePair<string, string> kp in toNodes)
            {
                // The first child of node with the target's type carries the choices for that
                // position; otherwise a bare node is made.
                TableReasoningNode trn = null;
                if (node != null)
                {
                    foreach (TableReasoningNode itrn in node.Nodes)
                    {
                        if (itrn.TableName == kp.Key)
                        {
                            trn = itrn;
                            break;
                        }
                    }
                }


                if (trn == null)
                    trn = new TableReasoningNode(node) { TableName = kp.Key };

                if (node == null || !ExistInTree(kp.Key, node))
                    ForwardTablesFullfilling(kp.Key, kp.Value,trn);

            }

                    
            // Backward steps start from the same oldName records, after all forward recursion of
            // this level has finished. One call runs for each selected backward child.
            if(node!=null)
                foreach (TableReasoningNode trn in node.Nodes)
                {
                    // Heads and forward children carry Reasoning.Forward, so only children set to
                    // Backward and selected qualify.
                    if (trn.MReasoning == Reasoning.Backward && trn.Selected==true )
                    {
                        BackTablesFullfilling(tableType, oldName, trn);
                    }
                }
    
        }

        /// <summary>
        /// Drops every working table, seeds the tables again from the filters, and returns the
        /// report collected so far. ExportList, the RecordsIdentyfications cache and the reasoning
        /// nodes (with the choices made on them) are then made anew.
        /// </summary>
        public HtmlSwdeReport RefreshGenerating()
        {
            // For OleDb, the Tables schema holds the table name in column 2 and its type in column
            // 3. Only user tables whose names start with Ultimate_Table are dropped, which covers
            // the seeded, numbered, _tmp and _t tables.
            DataTable dt = MBaseProjection.Command.Connection.GetSchema("tables");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i][3].ToString() == "TABLE")
                {
                  
                    // The length test guards Substring, which would throw on names shorter than 14
                    // characters.
                    if(dt.Rows[i][2].ToString().Length>13)
                        if(dt.Rows[i][2].ToString().Substring(0,14)=="Ultimate_Table")
                        {
                            command.CommandText = "drop table [" + dt.Rows[i][2] + "]";
                            command.ExecuteNonQuery();

                        }

                }
            }

            // Cleared before reseeding, so the filter loop rebuilds these collections the same way
            // the constructor does.
            AssemblyTables.Clear();
            UserSelection.Clear();
            EveryTableList.Clear();

            foreach (Filter f in MFilterNode.SubFilters)
            {
                f.RefreshForResult();
                if (f.Enabled)
                    if (UserSelection.Contains(f.TableName))
                    {
                        f.AddValuesToTable(f.DataBaseTemporaryTableName, "Ultimate_Table_" + f.TableName);
                    }
                    else
                    {
                        command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + f.TableName + "] from [" + f.DataBaseTemporaryTableName + "]";
                        command.ExecuteNonQuery();
                        UserSelection.Add(f.TableName);
                        EveryTableList.Add(f.TableName);
                        AssemblyTables.Add(f.TableName, new List<string>());
                        AssemblyTables[f.TableName].Add("Ultimate_Table_" + f.TableName);
                    }
            }

            // The old list is kept to be returned; it holds the entries gathered since the last
            // refresh.
            List<ExportDataInfo> expor=ExportList;
            
            ExportList = new List<ExportDataInfo>();
            // Clearing the cache makes the next IsQualifiedForExporting call per type reload from
            // the reseeded tables and report again.
            RecordsIdentyfications.Clear();
            // The choices are snapshot from the old tree before it is replaced. Adapt then applies
            // them to the new tree built from the reseeded selection.
            ReasoningNodes choices = new ReasoningNodes(MReasoningNodes);
            MReasoningNodes = GetReasoningNodes();
            new ReasoningNodes(MReasoningNodes).Adapt(choices);
            return new HtmlSwdeReport(expor);
        }


        /// <summary>
        /// Drops every table whose name starts with Ultimate_Table, using the same test as
        /// RefreshGenerating. AssemblyTables, the cache and the lists are left as they are, so they
        /// still name the dropped tables.
        /// </summary>
        public void TideUpTheBase()
        {
            DataTable dt = MBaseProjection.Command.Connection.GetSchema("tables");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (dt.Rows[i][3].ToString() == "TABLE")
                {

                    if (dt.Rows[i][2].ToString().Length > 13)
                        if (dt.Rows[i][2].ToString().Substring(0, 14) == "Ultimate_Table")
                        {
                            command.CommandText = "drop table [" + dt.Rows[i][2] + "]";
                            command.ExecuteNonQuery();

                        }

                }
            }
        }

        /// <summary>
        /// Spreads the selection outward from "Ultimate_Table_&lt;mirrorTable&gt;" into one
        /// "Ultimate_Table_&lt;type&gt;" per target type. It recurses into every type it touches,
        /// and into a type it has already seen only when this visit added rows to it, so it ends
        /// when the relations add nothing new.
        /// </summary>
        public void Forwarding(string mirrorTable)
        {
            // Types to visit after this level: types seen for the first time, and already-seen
            // types that gained rows.
            List<String> toNodes = new List<String>();

            foreach (KeyValuePair<string, FieldElement> fe in MFilterNode.SubFilters[0].MBaseProjection.MirrorCollection[mirrorTable].InMemoryTableType.FieldElements)
            {
                foreach (KeyValuePair<string, TableType> tt in fe.Value.MultiRelations)
                {
                   
                    // A type not yet in EveryTableList gets its table created with select into;
                    // otherwise the new keys are merged into the existing table.
                    if(EveryTableList.Contains(tt.Key)==false)
                    {


                        // Temporary tables here are named after the field, as
                        // Ultimate_Table_<field>_tmp, and each is dropped right after use. The two
                        // queries match link rows by ID or IDR, then turn their ID_Relation values
                        // into target records.
                        if (fe.Value.MultiRelation || fe.Value.HasBeenChangedToMultiRelation)
                        {
                            //dobijam poveze po ID_Relation, sto znaci ono sto je sadrzao u polju je sada id-referenca na drugu tabelu. Id reference odgovara redu u tabeli Relations tipa tt.Key. 
                            //U ovim redovima postoji polje relation koje se odnosi na fe.Key . Takodje u ovom redu u Relations se nalazi u polju ApplicationName tt.Key . Ovde cu metodom odabrati relevante redove
                            //pa shodno toj selekciji uqedloniti duplikate. 
                            //ID_Relation uzimam kao naziv polja, zato sto smo dosli sa prethodnom tabelom. u ovom slucaju se dobija kolona _ID. 

                           command.CommandText = "select DISTINCT [ID_Relation] as [" + fe.Key + "] into [Ultimate_Table_" + fe.Key + "_tmp] from ( select [ID_Relation] from [" + mirrorTable + "_MultiRelations] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "_MultiRelations].[ID]=[Ultimate_Table_" + mirrorTable + "].[_ID] where ([" + mirrorTable + "_MultiRelations].[ApplicationName]='" + tt.Key + "' or [" + mirrorTable + "_MultiRelations].[ApplicationName]='') and [" + mirrorTable + "_MultiRelations].[Relation]='" + fe.Key + "' union ( select [ID_Relation] from [" + mirrorTable + "_MultiRelations] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "_MultiRelations].[IDR]=[Ultimate_Table_" + mirrorTable + "].[_IDR] where ([" + mirrorTable + "_MultiRelations].[ApplicationName]='" + tt.Key + "' or [" + mirrorTable + "_MultiRelations].[ApplicationName]='') and [" + mirrorTable + "_MultiRelations].[Relation]='" + fe.Key + "' ))";


                            
                            command.ExecuteNonQuery();

                            command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + tt.Key + "] from (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_ID]= [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] union (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_IDR]= [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] ))";

                            command.ExecuteNonQuery();

                            MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_"+fe.Key + "_tmp");

                            // Recorded at once, so a second field of this type that leads to the
                            // same target in the same pass goes to the merge branch instead of
                            // creating the table twice.
                            EveryTableList.Add(tt.Key);
                            toNodes.Add(tt.Key);
                            if (AssemblyTables.ContainsKey(tt.Key) == false)
                            {
                                AssemblyTables.Add(tt.Key, new List<string>());
                                AssemblyTables[tt.Key].Add("Ultimate_Table_" + tt.Key);
                            }

							// For a field changed to a multi-relation, plain-column links are
							// added too, through a _tmp table under the target's name that is
							// merged and then dropped.
							if (fe.Value.HasBeenChangedToMultiRelation)
							{
								command.CommandText = "select DISTINCT [" + fe.Key + "] into [Ultimate_Table_" + fe.Key + "_tmp] from (select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_ID]=[Ultimate_Table_" + mirrorTable + "].[_ID] union (select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_IDR]=[Ultimate_Table_" + mirrorTable + "].[_IDR] ))";
								command.ExecuteNonQuery();

								command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + tt.Key + "_tmp] from (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_ID]= [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] union (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_IDR]= [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] ))";
								command.ExecuteNonQuery();

								MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + fe.Key + "_tmp");

								MFilterNode.SubFilters[0].AddValuesToTable("Ultimate_Table_" + tt.Key + "_tmp", "Ultimate_Table_" + tt.Key);

								MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + tt.Key + "_tmp");

							}

                        }
                        else
                        {
                            command.CommandText = "select DISTINCT [" + fe.Key + "] into [Ultimate_Table_" + fe.Key + "_tmp] from (select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_ID]=[Ultimate_Table_" + mirrorTable + "].[_ID] union (select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_IDR]=[Ultimate_Table_" + mirrorTable + "].[_IDR] ))";


                            command.ExecuteNonQuery();


                            command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + tt.Key + "] from (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_ID]=[Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] union (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_IDR]=[Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] ))";

                            command.ExecuteNonQuery();


                            MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + fe.Key + "_tmp");

                            EveryTableList.Add(tt.Key);
                            toNodes.Add(tt.Key);
                            if (AssemblyTables.ContainsKey(tt.Key) == false)
                            {
                                AssemblyTables.Add(tt.Key, new List<string>());
                                AssemblyTables[tt.Key].Add("Ultimate_Table_" + tt.Key);
                            }

                        }

                    }
                    else // if it already contains
                    {
                        // Row count taken before merging; comparing it afterwards shows whether
                        // this visit added anything.
                        int rowsBefore = CountRows("Ultimate_Table_" + tt.Key);

                        // The same two queries as the first-visit branch, but written into
                        // Ultimate_Table_<target>_t, merged into the existing table, and followed
                        // by dropping both temporaries.
                        if (fe.Value.MultiRelation || fe.Value.HasBeenChangedToMultiRelation)
                        {
                            //dobijam poveze po ID_Relation, sto znaci ono sto je sadrzao u polju je sada id-referenca na drugu tabelu. Id reference odgovara redu u tabeli Relations tipa tt.Key. 
                            //U ovim redovima postoji polje relation koje se odnosi na fe.Key . Takodje u ovom redu u Relations se nalazi u polju ApplicationName tt.Key . Ovde cu metodom odabrati relevante redove
                            //pa shodno toj selekciji uqedloniti duplikate. 
                            //ID_Relation uzimam kao naziv polja, zato sto smo dosli sa prethodnom tabelom. u ovom slucaju se dobija kolona _ID. 
                            command.CommandText = "select DISTINCT [ID_Relation] as [" + fe.Key + "] into [Ultimate_Table_" + fe.Key + "_tmp] from ( select [ID_Relation] from [" + mirrorTable + "_MultiRelations] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "_MultiRelations].[ID]=[Ultimate_Table_" + mirrorTable + "].[_ID] where ([" + mirrorTable + "_MultiRelations].[ApplicationName]='" + tt.Key + "' or [" + mirrorTable + "_MultiRelations].[ApplicationName]='') and [" + mirrorTable + "_MultiRelations].[Relation]='" + fe.Key + "' union ( select [ID_Relation] from [" + mirrorTable + "_MultiRelations] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "_MultiRelations].[IDR]=[Ultimate_Table_" + mirrorTable + "].[_IDR] where ([" + mirrorTable + "_MultiRelations].[ApplicationName]='" + tt.Key + "' or [" + mirrorTable + "_MultiRelations].[ApplicationName]='') and [" + mirrorTable + "_MultiRelations].[Relation]='" + fe.Key + "' ))";
                            command.ExecuteNonQuery();

                            command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + tt.Key + "_t] from ( select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "]=[" + tt.Key + "].[_ID] union ( select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "]=[" + tt.Key + "].[_IDR] ))";
                            command.ExecuteNonQuery();

                            MFilterNode.SubFilters[0].AddValuesToTable("Ultimate_Table_" + tt.Key + "_t", "Ultimate_Table_" + tt.Key);

                            MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + fe.Key + "_tmp");
                            MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + tt.Key + "_t");



							if (fe.Value.HasBeenChangedToMultiRelation)
							{

								command.CommandText = "select DISTINCT [" + fe.Key + "] into [Ultimate_Table_" + fe.Key + "_tmp] from ( select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_ID]=[Ultimate_Table_" + mirrorTable + "].[_ID] union ( select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_IDR]=[Ultimate_Table_" + mirrorTable + "].[_IDR] ))";
								command.ExecuteNonQuery();

								command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + tt.Key + "_tmp] from (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_ID]=[Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] union (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [" + tt.Key + "].[_IDR]=[Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "] ))";
								command.ExecuteNonQuery();

								MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + fe.Key + "_tmp");

								MFilterNode.SubFilters[0].AddValuesToTable("Ultimate_Table_" + tt.Key + "_tmp", "Ultimate_Table_" + tt.Key);

								MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + tt.Key + "_tmp");


							}

                            // An already-seen type is queued again only when this visit added
                            // rows to it, so each visit spreads the new rows further.
                            if (toNodes.Contains(tt.Key) == false && CountRows("Ultimate_Table_" + tt.Key) > rowsBefore)
                            {
                                toNodes.Add(tt.Key);
                            }

                        }
                        else
                        {
                            // Plain field against an existing target: its values over the current
                            // selection are resolved to target records in a _t table, which is
                            // merged and then dropped.
                            command.CommandText = "select DISTINCT [" + fe.Key + "] into [Ultimate_Table_" + fe.Key + "_tmp] from ( select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_ID]=[Ultimate_Table_" + mirrorTable + "].[_ID] union  ( select [" + fe.Key + "] from [" + mirrorTable + "] inner join [Ultimate_Table_" + mirrorTable + "] on [" + mirrorTable + "].[_IDR]=[Ultimate_Table_" + mirrorTable + "].[_IDR] ))";

                            command.ExecuteNonQuery();
                            


                            command.CommandText = "select DISTINCT [_ID],[_IDR] into [Ultimate_Table_" + tt.Key + "_t] from  (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "]=[" + tt.Key + "].[_ID] union  (select [" + tt.Key + "].[_ID],[" + tt.Key + "].[_IDR] from [" + tt.Key + "] inner join [Ultimate_Table_" + fe.Key + "_tmp] on [Ultimate_Table_" + fe.Key + "_tmp].[" + fe.Key + "]=[" + tt.Key + "].[_IDR] ))";


                            command.ExecuteNonQuery();

                            MFilterNode.SubFilters[0].AddValuesToTable("Ultimate_Table_" + tt.Key + "_t", "Ultimate_Table_" + tt.Key);

                            MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + fe.Key + "_tmp");
                            MFilterNode.SubFilters[0].DeleteTmpTable("Ultimate_Table_" + tt.Key + "_t");

                            if (toNodes.Contains(tt.Key) == false && CountRows("Ultimate_Table_" + tt.Key) > rowsBefore)
                            {
                                toNodes.Add(tt.Key);
                            }
                        }
                    }
                }
            }
            // Recursion runs after every field of this type has been handled. For example, if A
            // links to B and B links back to A, visiting B merges keys into A's table, and A is
            // queued again only if that merge added rows.
            foreach (String s in toNodes)
            {
                Forwarding(s);
            }
        }

        /// <summary>
        /// Number of rows in a working table.
        /// </summary>
        private int CountRows(string table)
        {
            command.CommandText = "select Count(*) from [" + table + "]";
            OleDbDataReader odr = command.ExecuteReader();
            odr.Read();
            // Convert.ToInt32 turns the provider's count value into an int. The reader is closed
            // before returning so the shared command can run its next statement.
            int count = Convert.ToInt32(odr.GetValue(0));
            odr.Close();
            return count;
        }


    }
}
