/*
 * Describes one database table that mirrors an in-memory TableType and rebuilds TableRow objects
 * from it. The table name, layer name, field and relation lists and the optional side tables for
 * multi-valued relations and attributes survive binary serialization through GetObjectData and the
 * matching constructor. GetTableRows reads the main table together with the relation and attribute
 * side tables. It walks them in step, joins them on the ID and IDR columns, and yields one
 * populated row per main-table record.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Runtime.Serialization;
using System.Collections.Generic;

using System.Linq;
using System.Text;

namespace SwdeFileModule
{
	[Serializable]
	public class BaseMirrorTableType :ISerializable
	{
	
    public TableType InMemoryTableType;
    public string TableName;
		
		public SortedList<string, string> BaseFields = new SortedList<string, string>();
		public SortedList<string, string> BaseRelations = new SortedList<string, string>();
    public MirrorTableRelationToGeoFile MMirrorTableRelationToGeoFile = new MirrorTableRelationToGeoFile();

    /// <summary>
    /// Tabela do przechowywania relacji
    /// </summary>
    public MultiRelationTable RelationTable;
    /// <summary>
    /// Tabela do przechowywania wartoœci atrybutów
    /// </summary>
    public MultiAttributeTable AttributeTable;

    public string LayerName;

    public FileDataBaseInserter FileDataBaseInserter;
		
		/// <summary>
		/// Writes the fields under fixed names, and writes LayerName only when it is set.
		/// MMirrorTableRelationToGeoFile and FileDataBaseInserter are not written at all. After
		/// deserialization the first is the empty instance from its initializer and the second is
		/// null.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("TableName", TableName);
			if (LayerName != null) info.AddValue("LayerName", LayerName);
			info.AddValue("InMemoryTableType", InMemoryTableType);
			info.AddValue("BaseFields", BaseFields);
			info.AddValue("BaseRelations", BaseRelations);
			info.AddValue("RelationTable", RelationTable);
			info.AddValue("AttributeTable", AttributeTable);
		}

    public BaseMirrorTableType()
    {
    }

    public BaseMirrorTableType(SerializationInfo info, StreamingContext ctxt)
    {
      TableName = (string)info.GetValue("TableName", typeof(string));
			// A stream written with a null LayerName has no such entry, so GetValue throws. The
			// error is reported and LayerName stays null, and deserialization goes on.
			try
			{
				LayerName = (string)info.GetValue("LayerName", typeof(string));
			}
			catch (Exception ex)
			{

				ErrorContainer.ReportError(ex.Message + " : " + ex.StackTrace);
			}
			InMemoryTableType = (TableType)info.GetValue("InMemoryTableType", typeof(TableType));
      BaseFields = (SortedList<string, string>)info.GetValue("BaseFields", typeof(SortedList<string, string>));
      BaseRelations = (SortedList<string, string>)info.GetValue("BaseRelations", typeof(SortedList<string, string>));

      RelationTable = (MultiRelationTable)info.GetValue("RelationTable", typeof(MultiRelationTable));
      AttributeTable = (MultiAttributeTable)info.GetValue("AttributeTable", typeof(MultiAttributeTable));
    }

    
    /// <summary>
    /// Being an iterator, this opens no reader until the first MoveNext. Each side reader is read
    /// once up front, so relationsExist and attributesExist tell whether it currently sits on a
    /// row.
    /// </summary>
    public IEnumerable<TableRow> GetTableRows(OleDbConnection dataBase, TableCreatorTemplate template)
    {
        TableRow tableRow;

        OleDbCommand command = dataBase.CreateCommand();
        OleDbDataReader relationsDataReader = null;
        OleDbDataReader attributesDataReader = null;
        bool relationsExist = false;
        bool attributesExist = false;

        if (RelationTable != null)
        {
            OleDbCommand cm = dataBase.CreateCommand();
            // The side table is named by appending the template's ending to TableName. Its rows
            // must come in the same ID and IDR order as the main table, because the loops below
            // only look at the current side row.
            cm.CommandText = "select * from [" + TableName + template.RealtionTableNameEnding + "]";
            relationsDataReader = cm.ExecuteReader();
            relationsExist = relationsDataReader.Read();
        }

        if (AttributeTable != null)
        {
            OleDbCommand cm = dataBase.CreateCommand();
            cm.CommandText = "select * from [" + TableName + template.AttributeTableNameEnding + "]";
            attributesDataReader = cm.ExecuteReader();
            attributesExist = attributesDataReader.Read();
        }

        command.CommandText = "select * from [" + TableName + "]";
        System.Data.Common.DbDataReader dataReader = command.ExecuteReader();

        DataTable dt = dataReader.GetSchemaTable();
        DataColumn column = dt.Columns[2];
        column.ToString();

        // The readers are closed when the enumeration ends or is left early.
        using (dataReader)
        using (relationsDataReader)
        using (attributesDataReader)
        while (dataReader.Read())
        {
            tableRow = new TableRow();
            tableRow.MTableType = InMemoryTableType;
            // The first two columns are always ID and IDR, and attribute columns start at index 2.
            // The stored ID already ends with the type, which the ID setter appends again.
            tableRow.ID = dataReader.GetString(0).Substring(0, dataReader.GetString(0).Length - InMemoryTableType.Name.Length + 2);
            tableRow.IDR = dataReader.GetString(1);

            int j = 2, i;
            string cellValue;
            ApplicationAttribute attribute;

            try
            {
                // Multi-valued attributes have no column in the main table, so j-- keeps the
                // column index j put while the attribute index i moves on.
                for (i = 2; i < InMemoryTableType.FieldAttributes.Count && j < dataReader.FieldCount; j++, i++)
                {
                    if (!InMemoryTableType.FieldAttributes.Values[i].MultiAttribute)
                    {
                        cellValue = dataReader.GetValue(j).ToString();

                        // Empty cells add no attribute, and this includes database nulls, whose
                        // ToString is an empty string.
                        if (cellValue != "")
                        {
                            attribute = new ApplicationAttribute();
                            attribute.Value = cellValue;
                            attribute.Attribute = InMemoryTableType.FieldAttributes.Values[i];

                            tableRow.ApplicationAttributes.Add(attribute);
                        }
                    }
                    else
                        j--;
                }
            }
            catch (Exception ex)
            {

                // The error is reported and the query text is shown, but the row is still yielded
                // with whatever attributes were read before the failure.
                ErrorContainer.ReportError(ex.Message + " : " + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(command.CommandText, "Informacja", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }

            // Relation columns follow the attribute columns, from column j on; ss counts the
            // multi-valued attributes and skipped multi-relations, which have no column.
            int ss = InMemoryTableType.FieldAttributes.Count - j;
            // Example: with five FieldAttributes, one of them multi-valued, j ends at 4 and ss is
            // 1, so column 4 maps to FieldElements[4 - 5 + 1], which is index 0. Each
            // multi-relation element met at that index bumps ss and shifts the mapping to the next
            // element.
            for (i = j; i < dataReader.FieldCount && (i - InMemoryTableType.FieldAttributes.Count + ss) < InMemoryTableType.FieldElements.Count; i++)
            {
                while (InMemoryTableType.FieldElements.Values[i - InMemoryTableType.FieldAttributes.Count + ss].MultiRelation)
                { ss++; }
                cellValue = dataReader.GetValue(i).ToString();
                if (cellValue != "")
                {
                    ApplicationRelation relation = new ApplicationRelation();
                    relation.Identifier = cellValue;
                    relation.ReferenceApplicationName = InMemoryTableType.FieldElements.Values[i - InMemoryTableType.FieldAttributes.Count + ss].ReferenceApplicationName;
                    relation.Relation = InMemoryTableType.FieldElements.Values[i - InMemoryTableType.FieldAttributes.Count + ss];
                    tableRow.ApplicationRelations.Add(relation);
                }
            }

            if (relationsExist)
            {
                // Consumes every consecutive side row whose ID and IDR equal this row's. The
                // reader is left on the first row for a later record, and when nothing matches
                // nothing is consumed.
                while (relationsExist && tableRow.ID == relationsDataReader.GetString(0) && tableRow.IDR == relationsDataReader.GetString(1))
                {
                    ApplicationRelation relation = new ApplicationRelation();
                    // A non-empty reference name in column 3 means the target is given by ID in
                    // column 4; otherwise column 4 holds an IDR.
                    if (relationsDataReader.GetString(3) != "")
                    {
                        relation.Identifier = relationsDataReader.GetValue(4).ToString();
                        relation.IsIDR = false;
                        relation.ReferenceApplicationName =
                          relationsDataReader.GetValue(3).ToString();
                        // The relation element is looked up by the name in column 2. An unknown
                        // name throws, and since nothing here catches it, the enumeration ends.
                        relation.Relation = InMemoryTableType.FieldElements[
                          relationsDataReader.GetValue(2).ToString()
                          ];
                    }
                    else
                    {
                        relation.IsIDR = true;
                        relation.Identifier = relationsDataReader.GetValue(4).ToString();
                        relation.Relation = InMemoryTableType.FieldElements[
                          relationsDataReader.GetValue(2).ToString()
                          ];
                    }
                    tableRow.ApplicationRelations.Add(relation);
                    relationsExist = relationsDataReader.Read();
                }
            }

            if (attributesExist)
            {
                while (attributesExist && tableRow.ID == attributesDataReader.GetString(0) && tableRow.IDR == attributesDataReader.GetString(1))
                {
                    attribute = new ApplicationAttribute();
                    // Column 2 names the attribute and column 3 holds its value; an unknown name
                    // throws and ends the enumeration the same way.
                    attribute.Attribute = InMemoryTableType.FieldAttributes[attributesDataReader.GetString(2)];
                    attribute.Value = attributesDataReader.GetString(3);
                    tableRow.ApplicationAttributes.Add(attribute);
                    attributesExist = attributesDataReader.Read();
                }
            }
            yield return tableRow;
        }
    }

	}
}
