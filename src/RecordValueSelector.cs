/*
 * Builds a filter that selects rows of one mirror table by a list of field conditions and writes
 * the matching _ID/_IDR pairs into the filter's temporary table. The conditions come from each
 * FieldSelector's GetChecker text. They are joined with "and" when OnlyCommonPart is set and with
 * "or" otherwise, and the result can be narrowed further by an equivalent filter's temporary
 * table. RefreshForView reports errors and carries on with an empty table, while UnconditionalView
 * runs the same query but rethrows. Custom serialization stores the condition count and then
 * numbered entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SwdeFileModule
{
    [Serializable]
    public class RecordValueSelector:Filter
    {
       
        /// <summary>
        /// Conditions in insertion order; each key string is serialized next to its selector under
        /// the same 1-based index.
        /// </summary>
        public List<KeyValuePair<string, FieldSelector> > Values=new List<KeyValuePair<string,FieldSelector>>();
        public int FiledAdded;

        public RecordValueSelector(Filter parent, string tableName,BaseProjection _bp)
        {
            this.ParentFilter = parent;
            this.MBaseProjection = _bp;
            this.TableName = tableName;
        }

        /// <summary>
        /// The deserialization constructor restores base state and then reads the count stored
        /// under "Values", pairing field_i with fieldS_i for i from 1 to that count. With a count
        /// of 2 it reads field_1, fieldS_1, field_2 and fieldS_2, matching the numbering
        /// SerializeMe writes.
        /// </summary>
        public RecordValueSelector(SerializationInfo info, StreamingContext ctxt):base()
        {             
           this.GetSerialized(info, ctxt);                
         
           int recordCount = (int)info.GetValue("Values", typeof(int));
           for (int i = 1; i <= recordCount; i++)
           {
               FieldSelector f = (FieldSelector)info.GetValue("field_" + i.ToString(), typeof(FieldSelector));
               Values.Add(new KeyValuePair<string, FieldSelector>((string)info.GetValue("fieldS_" + i.ToString(), typeof(String)), f));
           }
         
        }

        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
           
           // The counter is incremented before use, so numbering starts at 1 to match the loop in
           // the deserialization constructor.
           int fieldCount = 0;
           info.AddValue("Values", Values.Count);
            foreach (KeyValuePair<string, FieldSelector> i in Values)
            {
                fieldCount++;
                info.AddValue("field_"+fieldCount.ToString(), i.Value);
                info.AddValue("fieldS_" + fieldCount.ToString(), i.Key);
            }
        }
        public override void RefreshForView()
        {
            // The old temporary table is dropped first, because SELECT INTO must create the table
            // anew.
            base.DeleteTmpTable(base.DataBaseTemporaryTableName);
            // With no conditions an empty temporary table is created, so no rows are selected
            // instead of all rows.
            if (Values.Count == 0)
            {
                CreateClearTmpTable(DataBaseTemporaryTableName);
                return;
            }
            try
            {

                bool firstExe = true;
                BaseMirrorTableType table = MBaseProjection.MirrorCollection[TableName];

                // The equivalent filter is refreshed first so that its temporary table exists
                // before the subquery below reads it.
                if (this.EquivalentFilter != null)
                {
                    this.EquivalentFilter.RefreshForResult();
                }
                MBaseProjection.Command.CommandText =
                "select [_ID],[_IDR] into [" + DataBaseTemporaryTableName + "] from [" + table.TableName + "] where (";

                foreach (KeyValuePair<string, FieldSelector> i in Values)
                {
                    // A separator goes before every condition except the first; checkers A, B and
                    // C with OnlyCommonPart false give "(A or B or C)".
                    if (!firstExe)
                        if (OnlyCommonPart)
                            MBaseProjection.Command.CommandText += " and ";
                        else
                            MBaseProjection.Command.CommandText += " or ";

                    MBaseProjection.Command.CommandText += i.Value.GetChecker();
                    firstExe = false;
                }
                MBaseProjection.Command.CommandText += ")";
                if (this.EquivalentFilter != null)
                {
                    // Keeps only rows whose _ID or _IDR also appears in the equivalent filter's
                    // temporary table.
                    MBaseProjection.Command.CommandText += " and (([_ID] in (select [_ID] from [" + EquivalentFilter.DataBaseTemporaryTableName + "])) or ([_IDR] in (select [_IDR] from [" + EquivalentFilter.DataBaseTemporaryTableName + "])))";
                }
                MBaseProjection.Command.ExecuteNonQuery();
            }
            catch(Exception e)
            {
                // On failure the error is reported and an empty temporary table is created, so
                // later steps still find the table and no exception reaches the caller.
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
                this.CreateClearTmpTable(DataBaseTemporaryTableName);
                return;
            }    
           
           
        }

        public override void RefreshForResult()
        {
            base.FilterUserSelection();
        }

        #region IFilter Members

        /// <summary>
        /// Builds and runs the same query as RefreshForView; only the failure handling differs.
        /// </summary>
        public override void UnconditionalView()
        {
            base.DeleteTmpTable(base.DataBaseTemporaryTableName);
            if (Values.Count == 0)
            {
                CreateClearTmpTable(DataBaseTemporaryTableName);
                return;
            }
            try
            {

                bool firstExe = true;
                BaseMirrorTableType table = MBaseProjection.MirrorCollection[TableName];

                if (this.EquivalentFilter != null)
                {
                    this.EquivalentFilter.RefreshForResult();
                }
                MBaseProjection.Command.CommandText =
                "select [_ID],[_IDR] into [" + DataBaseTemporaryTableName + "] from [" + table.TableName + "] where (";

                foreach (KeyValuePair<string, FieldSelector> i in Values)
                {
                    if (!firstExe)
                        if (OnlyCommonPart)
                            MBaseProjection.Command.CommandText += " and ";
                        else
                            MBaseProjection.Command.CommandText += " or ";

                    MBaseProjection.Command.CommandText += i.Value.GetChecker();
                    firstExe = false;
                }
                MBaseProjection.Command.CommandText += ")";
                if (this.EquivalentFilter != null)
                {
                    MBaseProjection.Command.CommandText += " and (([_ID] in (select [_ID] from [" + EquivalentFilter.DataBaseTemporaryTableName + "])) or ([_IDR] in (select [_IDR] from [" + EquivalentFilter.DataBaseTemporaryTableName + "])))";
                }
                MBaseProjection.Command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ErrorContainer.ReportError(ex.Message + " : " + ex.StackTrace);
                this.CreateClearTmpTable(DataBaseTemporaryTableName);
                // After reporting and leaving an empty table, a new exception without a message is
                // thrown, so the caller sees the failure.
                throw new Exception();
            }  
        }

        #endregion
    }
}
