/*
 * Maps a set of rows of the referring layer, ReferencedByTable, to the rows of TableName that
 * those rows point at through the field ReferenceFieldName. RefreshForView first refreshes each
 * input filter for its result, then intersects or sums their sets into this filter's temporary
 * table. RefreshForResult applies the user selection and rewrites that table with the referenced
 * rows. A plain reference field is followed by a join on _ID or _IDR, while a multi-relation field
 * is followed through ReferencedByTable_MultiRelations; a field changed to multi-relation takes
 * both paths. All SQL runs on the shared command of MBaseProjection.
 */
using System;
using System.Data;
using SwdeFileModule;
using System.Runtime.Serialization;
using System.Data.OleDb;

namespace SwdeFileModule
{
        [Serializable]

    public class BeingReferredByFilter : Filter
    {
        /// <summary>
        /// Nazwa filtra-warstwy na którą ma się wskazywać pole FlterReferenceName podrzędnej warstwy.
        /// </summary>
        public string ReferencedByTable;
        /// <summary>
        /// Nazwa pola wskazującego na nadrzędną warstwę.
        /// </summary>
        public string ReferenceFieldName;

        /// <summary>
        /// The equivalent filter becomes an input in Filters, and this filter registers in its
        /// FilterStepfathers so the link is known from both sides. A null equivalent leaves Filters
        /// unchanged.
        /// </summary>
        public BeingReferredByFilter(Filter parent,Filter equivalentFilter)
        {
            ParentFilter = parent;
          
            if (equivalentFilter != null)
            {
                EquivalentFilter = equivalentFilter;
                Filters.Add(equivalentFilter);
                EquivalentFilter.FilterStepfathers.Add(this);
            }


        }
       
        public override void RefreshForResult()
        {

            if (!MustUpdateView && !MustUpdateResult)
                return;


            FilterUserSelection();

            // The mirror of the referring layer tells whether ReferenceFieldName is a single or a
            // multi relation.
            BaseMirrorTableType bMt=MBaseProjection.MirrorCollection[ReferencedByTable];
            OleDbCommand Command = MBaseProjection.Command;
            // The current set is copied into the _start table first. The single-relation step
            // below replaces or empties the temporary table, and the multi-relation step still
            // needs the original rows.
            CreateClearTmpTable(DataBaseTemporaryTableName + "_start");

            CopyValuesToTable(DataBaseTemporaryTableName, DataBaseTemporaryTableName + "_start");
            if (Filters.Count > 0)
            {
                // Example: MultiRelation false runs only this step. MultiRelation true and not
                // changed empties the set here and leaves the work to the step below.
                // HasBeenChangedToMultiRelation true runs both steps and combines their rows.
                if (bMt.InMemoryTableType.FieldElements[ReferenceFieldName].HasBeenChangedToMultiRelation || (bMt.InMemoryTableType.FieldElements[ReferenceFieldName].MultiRelation == false))
                {
                    DeleteTmpTable(DataBaseTemporaryTableName + "_tmp");
                // ReferencedByTable rows matched to the temporary table by _ID give reference
                // values that are compared with TableName._ID. Rows matched by _IDR give values
                // compared with TableName._IDR. The union of both is stored, distinct, in _tmp.
                Command.CommandText = "select DISTINCT [_ID],[_IDR] into ["+DataBaseTemporaryTableName+ "_tmp] from " +
                "(select [_ID],[_IDR] from ["+TableName+"] inner join (select [" + ReferenceFieldName + "] from [" + ReferencedByTable + "] inner join [" +
                DataBaseTemporaryTableName + "] on [" + ReferencedByTable + "].[_ID]=[" + DataBaseTemporaryTableName + "].[_ID])"
                       + " as teTab on " + " teTab.[" + ReferenceFieldName + "]= [" + TableName + "].[_ID] union " +
                "(select [_ID],[_IDR] from [" + TableName + "] inner join (select [" + ReferenceFieldName + "] from [" + ReferencedByTable + "] inner join [" +
                DataBaseTemporaryTableName + "] on [" + ReferencedByTable + "].[_IDR]=[" + DataBaseTemporaryTableName + "].[_IDR])"
                       + " as teTab on " + " teTab.[" + ReferenceFieldName + "]= [" + TableName + "].[_IDR]))";

                    Command.ExecuteNonQuery();

                    // The temporary table is dropped and recreated from _tmp, so it now holds rows
                    // of TableName instead of rows of the referring layer.
                    Command.CommandText = "drop table [" + DataBaseTemporaryTableName + "]";
                    Command.ExecuteNonQuery();
                    Command.CommandText = "select DISTINCT * into [" + DataBaseTemporaryTableName + "] from [" + DataBaseTemporaryTableName + "_tmp]" ;
                    Command.ExecuteNonQuery();
                    
                    Command.CommandText = "drop table [" + DataBaseTemporaryTableName + "_tmp]";
                    Command.ExecuteNonQuery();
                    
                }
                else
                {
                    CreateClearTmpTable(DataBaseTemporaryTableName);
                }

            }
             
               // Collects ID_Relation from MultiRelations rows that belong to a _start row by ID
               // or by IDR, have Relation equal to ReferenceFieldName, and have ApplicationName
               // equal to TableName or empty.
               if (bMt.InMemoryTableType.FieldElements[ReferenceFieldName].HasBeenChangedToMultiRelation || (bMt.InMemoryTableType.FieldElements[ReferenceFieldName].MultiRelation))
               {
                   DeleteTmpTable(DataBaseTemporaryTableName + "_tmp");
                   DeleteTmpTable(DataBaseTemporaryTableName + "_tmp2");
                Command.CommandText = "select DISTINCT [ID_Relation],[ApplicationName] into [" + DataBaseTemporaryTableName + "_tmp] from "+
                   "(select [ID_Relation],[ApplicationName] from [" + ReferencedByTable + "_MultiRelations] inner join ["
                   + DataBaseTemporaryTableName + "_start] as TTii2 on TTii2.[_ID]=[" + ReferencedByTable + "_MultiRelations].[ID] where ([ApplicationName]='" +
                   TableName +"' or [ApplicationName]='') and [Relation]='"+ ReferenceFieldName + "' union " +
                  "(select [ID_Relation],[ApplicationName] from [" + ReferencedByTable + "_MultiRelations] inner join [" +
                   DataBaseTemporaryTableName + "_start] as TTii2 on TTii2.[_IDR]=[" + ReferencedByTable + "_MultiRelations].[IDR] where ([ApplicationName]='" +
                   TableName + "' or [ApplicationName]='') and [Relation]='" + ReferenceFieldName + "'))";
                  
                   Command.ExecuteNonQuery();
                   // Rows of TableName whose _ID or _IDR equals a collected ID_Relation go into
                   // _tmp2. They are then appended to the temporary table, on top of whatever the
                   // single-relation step left there.
                   Command.CommandText = "select DISTINCT [" +TableName + "].[_ID],[" + TableName + "].[_IDR] into [" + DataBaseTemporaryTableName + "_tmp2]" +
                   " from "+
                   "(select [" + TableName + "].[_ID],[" + TableName + "].[_IDR] from [" + TableName + "] inner join (select [ID_Relation] from [" + DataBaseTemporaryTableName + "_tmp] where ([ApplicationName]='" +                  TableName + "' or [ApplicationName]='')) as TABii2 on [" + TableName + "].[_ID]= TABii2.[ID_Relation] union "+
                   "(select [" + TableName + "].[_ID],[" + TableName + "].[_IDR] from [" + TableName + "] inner join (select [ID_Relation] from [" + DataBaseTemporaryTableName + "_tmp] where ([ApplicationName]='" +                  TableName + "' or [ApplicationName]='')) as TABii2 on [" + TableName + "].[_IDR]= TABii2.[ID_Relation]))";
                   Command.ExecuteNonQuery();
                   AddValuesToTable(DataBaseTemporaryTableName + "_tmp2", DataBaseTemporaryTableName);
                   DeleteTmpTable(DataBaseTemporaryTableName + "_tmp");
                   
               }
               MustUpdateResult = false;
        }

        /// <summary>
        /// Reads the base fields through GetSerialized, then the two names under the same keys that
        /// SerializeMe writes.
        /// </summary>
        public BeingReferredByFilter(SerializationInfo info,StreamingContext ctxt)
        {
            GetSerialized(info, ctxt);
            ReferencedByTable = (string)info.GetValue("ReferencedByTable", typeof(string));
            ReferenceFieldName = (string)info.GetValue("ReferenceFieldName", typeof(string));
        }

        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ReferencedByTable", ReferencedByTable);
            info.AddValue("ReferenceFieldName", ReferenceFieldName);
        }
        public override void RefreshForView()
        {
                // Clears only MustUpdateView; MustUpdateResult stays as it was, so a following
                // RefreshForResult still rewrites the set.
                if (!MustUpdateView && !MustUpdateResult)
                    return;
                foreach (Filter f in Filters)
                {
                    f.RefreshForResult();
                }

                if (OnlyCommonPart)
                    IntersectFilters(this, Filters);
                else
                    SumFilters(this, Filters);


                MustUpdateView = false;
        }
        /// <summary>
        /// Does the same work as RefreshForView but without checking the flags or changing them.
        /// </summary>
        public override void UnconditionalView()
        {
            //Wymuszone przeliczenie generuje przeliczanie filtra Equivalent
            foreach (Filter f in Filters)
            {
                f.RefreshForResult();
            }

            if (OnlyCommonPart)
                IntersectFilters(this, Filters);
            else
                SumFilters(this, Filters);
        }
    }
}
