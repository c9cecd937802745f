/*
 * Starting from a set of rows of the layer that is referred to, finds the rows of TableName that
 * point at them through ReferenceField. Its view is the intersection or sum of its input filters,
 * each refreshed first. Its result applies the user selection, then follows a plain reference
 * field with a join on _ID or _IDR, and follows a multi-relation field through
 * TableName_MultiRelations. It works in the opposite direction to BeingReferredByFilter, which
 * reads the reference field of the referring layer rather than of TableName.
 */
using System;
using System.Data;
using SwdeFileModule;
using System.Runtime.Serialization;
using System.Data.OleDb;

namespace SwdeFileModule
{
    /// <summary>
    /// Klasa znajdująca elementy warstwy o danym numerze zgodności.Podklasa klasy Filter.
    /// </summary>
    [Serializable]
    public class ReferringToFilter :Filter
    {
        /// <summary>
        /// nazwa pola odzwierciedlającego relacje.
        /// </summary>
        public string ReferenceField;
      
        /// <summary>
        /// nazwa powiązanej tabeli
        /// </summary>
        public string ReferredTable;

        /// <summary>
        /// The equivalent filter becomes an input in Filters, and this filter registers in its
        /// FilterStepfathers. A null equivalent leaves Filters unchanged.
        /// </summary>
        public ReferringToFilter(Filter equivalentFilter, Filter parent, string table, string referenceField, string referredTable)
        {
            ParentFilter = parent;
            TableName = table;
            ReferenceField = referenceField;
            ReferredTable = referredTable;

            if (equivalentFilter != null)
            {
                EquivalentFilter = equivalentFilter;
                Filters.Add(EquivalentFilter);
                EquivalentFilter.FilterStepfathers.Add(this);
            }
        }

        public ReferringToFilter(SerializationInfo info, StreamingContext ctxt)
        {
            // Reads the base fields through GetSerialized, then the two names under the same keys
            // that SerializeMe writes.
            GetSerialized(info, ctxt);
            
            ReferenceField = (string)info.GetValue("ReferenceField", typeof(string));
            ReferredTable = (string)info.GetValue("ReferredTable", typeof(string));
        }

        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("ReferenceField", ReferenceField);
            info.AddValue("ReferredTable", ReferredTable);
        }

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
        public override void RefreshForView()
        {
            // Returns early only when both flags are clear. It clears just MustUpdateView, leaving
            // MustUpdateResult for RefreshForResult.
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
        public override void RefreshForResult()
        {

            if (!MustUpdateView && !MustUpdateResult)
                return;

            FilterUserSelection();

            MustUpdateResult = false;


            // The mirror of TableName itself is used here, because ReferenceField belongs to this
            // filter's own table.
            BaseMirrorTableType bMtt = MBaseProjection.MirrorCollection[TableName];
            OleDbCommand Command = MBaseProjection.Command;
            // The current set is saved in _start before the temporary table is replaced, because
            // the multi-relation step below must start from the same rows.
            CreateClearTmpTable(DataBaseTemporaryTableName + "_start");

            CopyValuesToTable(DataBaseTemporaryTableName, DataBaseTemporaryTableName + "_start");
            if (Filters.Count > 0)
            {
                // Example: a plain field (MultiRelation false) runs only this join. A
                // multi-relation field that was not changed empties the set here and relies on the
                // step below. A field changed to multi-relation runs both steps.
                if (bMtt.InMemoryTableType.FieldElements[ReferenceField].HasBeenChangedToMultiRelation || (bMtt.InMemoryTableType.FieldElements[ReferenceField].MultiRelation == false))
                {
                    DeleteTmpTable(DataBaseTemporaryTableName + "_tmp");
                    // Rows of TableName whose ReferenceField equals an _ID or an _IDR of the
                    // temporary table are unioned, distinct, into _tmp.
                    Command.CommandText = "select DISTINCT [_ID],[_IDR] into [" + DataBaseTemporaryTableName + "_tmp] from ( " +
                        "select DISTINCT [" + bMtt.TableName + "].[_ID],[" + bMtt.TableName + "].[_IDR] from [" + bMtt.TableName + "] inner join [" + DataBaseTemporaryTableName + "] as tabTT on " +
                        "tabTT.[_ID]=[" + bMtt.TableName + "]." + "[" + ReferenceField + "] " +
                        " union ( " +
                        "select DISTINCT [" + bMtt.TableName + "].[_ID],[" + bMtt.TableName + "].[_IDR] from [" + bMtt.TableName + "] inner join [" + DataBaseTemporaryTableName + "] as tabTT on " +
                        "tabTT.[_IDR]=[" + bMtt.TableName + "]." + "[" + ReferenceField + "]))";

                    Command.ExecuteNonQuery();
                    Command.CommandText = "drop table [" + DataBaseTemporaryTableName + "]";
                    Command.ExecuteNonQuery();

                // The temporary table is rebuilt from _tmp, keeping only the rows that pass the
                // user selection condition from GetUserSelectionQuery.
                Command.CommandText = "select DISTINCT * into [" + DataBaseTemporaryTableName + "] from [" + DataBaseTemporaryTableName + "_tmp] where " + GetUserSelectionQuery();
                Command.ExecuteNonQuery();
                Command.CommandText = "drop table [" + DataBaseTemporaryTableName + "_tmp]";
                Command.ExecuteNonQuery();
                    
                }
                else
                {
                    CreateClearTmpTable(DataBaseTemporaryTableName);
                }
            }
            
            // Every MultiRelations row whose ID_Relation equals an _ID or _IDR of _start gives its
            // ID and IDR. These are renamed to _ID and _IDR so they match the temporary table's
            // columns before being appended.
            if (bMtt.InMemoryTableType.FieldElements[ReferenceField].HasBeenChangedToMultiRelation || (bMtt.InMemoryTableType.FieldElements[ReferenceField].MultiRelation ))
            {
                DeleteTmpTable(DataBaseTemporaryTableName + "_tmp");
                DeleteTmpTable(DataBaseTemporaryTableName + "_tmp2");
                Command.CommandText = "select DISTINCT [ID] as [_ID],[IDR] as [_IDR] into [" + DataBaseTemporaryTableName + "_tmp2] from ( select ID,IDR from [" + bMtt.TableName + "_MultiRelations] inner join ["
                   + DataBaseTemporaryTableName + "_start] on [" + DataBaseTemporaryTableName + "_start].[_ID]=[" + bMtt.TableName + "_MultiRelations].[ID_Relation]  union " +
                    "(select ID,IDR from [" + bMtt.TableName + "_MultiRelations] inner join [" + DataBaseTemporaryTableName + "_start] on [" +
                   DataBaseTemporaryTableName + "_start].[_IDR]=[" + bMtt.TableName + "_MultiRelations].[ID_Relation] ))";
                
                
                Command.ExecuteNonQuery();
                AddValuesToTable(DataBaseTemporaryTableName + "_tmp2", DataBaseTemporaryTableName);

                DeleteTmpTable(DataBaseTemporaryTableName + "_tmp2");
            }

         MustUpdateResult = false;

        }
    }
}
