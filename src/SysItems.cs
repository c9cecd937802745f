/*
 * Defines the in-memory model of a database table (single-valued attributes, relations, and
 * multi-valued attributes and relations) and turns it into tables through an OleDb connection.
 * TableType.CreateTableOn builds the main table, its indexes and two side tables, and records
 * which SQL column each attribute and relation became in a BaseMirrorTableType. AddNewFields later
 * adds any fields whose Created flag is still false to that existing layout. The Created flags are
 * shared state between the two methods. The model types handle their own serialization with
 * indexed keys, and a pool of sixteen ThreadQuery runners executes commands on background threads.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;

namespace SwdeFileModule
{
	/// <summary>
	/// Both methods cut a name to its first 50 characters before trimming, so the result can end up
	/// shorter than 50; a null name throws on Length.
	/// </summary>
	public static class SqlPreparation
	{

		public static string PrepareTableName(string tablePotentialName)
		{
			if (tablePotentialName.Length > 50)
				tablePotentialName = tablePotentialName.Substring(0, 50);
			// Spaces become underscores and dots and commas become hyphens, so "Land parcel.v2"
			// comes back as "Land_parcel-v2".
			return tablePotentialName.Trim().Replace(' ', '_').Replace('.', '-').Replace(',', '-');
		}


		public static string PrepareFieldName(string fieldPotentialName)
		{
			if (fieldPotentialName.Length>50)
				fieldPotentialName = fieldPotentialName.Substring(0, 50);
			return fieldPotentialName.Trim().Replace(' ', '_').Replace('.', '-').Replace(',', '-');
		}

	}

	/// <summary>
	/// One relation of a table type; when MultiRelation is true its values go to the side relation
	/// table instead of a column of the main table.
	/// </summary>
	[Serializable]
	public class FieldElement : ISerializable
	{
		public Relation MRelation;
		public bool MultiRelation = true;
		public bool Created = false;
		public bool HasBeenChangedToMultiRelation = false;
		/// <summary>
		/// Only the keys of this list are serialized, so after deserialization every key maps to
		/// null.
		/// </summary>
		public SortedList<string, TableType> MultiRelations = new SortedList<string, TableType>();
		/// <summary>
		/// Category name of the table we reference.
		/// </summary>
		protected string referenceApplicationName;
		public string ReferenceApplicationName
		{
			get { return referenceApplicationName; }
			set { referenceApplicationName = value; }
		}
		
		/// <summary>
		/// Returns the SQL field name for this relation.
		/// </summary>
		public virtual string GetSqlCreatePhrase(RelationNaming naming)
		{
			// The relation name is used unless comment naming was chosen and a non-empty comment
			// exists.
			if (naming == RelationNaming.RelationName || MRelation.Comment=="")
				return SqlPreparation.PrepareFieldName(MRelation.Name);
			else
				return	SqlPreparation.PrepareFieldName(MRelation.Comment);
		}

		public FieldElement()
		{
		}
		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		public FieldElement(SerializationInfo info, StreamingContext ctxt)
		{
			referenceApplicationName= (string) info.GetValue("referenceApplicationName",typeof(string));
			MultiRelation= (bool) info.GetValue("MultiRelation",typeof(bool));
			Created= (bool) info.GetValue("Created",typeof(bool));
			MRelation= (Relation) info.GetValue("MRelation",typeof(Relation));

			// Reads back the "Ak0".."Ak{n-1}" keys that GetObjectData wrote, using the "CountA"
			// total.
			int count = (int) info.GetValue("CountA",typeof(int));
			for (int i = 0; i < count; i++)
			{
				string keyA = (string) info.GetValue("Ak"+i, typeof(string));
				MultiRelations.Add(keyA, null);
			}
		}
		
		/// <summary>
		/// Serialization methods.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("referenceApplicationName",  referenceApplicationName);
			info.AddValue("MultiRelation",  MultiRelation);
			info.AddValue("Created",  Created);
			info.AddValue("MRelation",  MRelation);
			// The count is written before the indexed keys so the constructor knows how many "Ak"
			// entries to read.
			info.AddValue("CountA",  MultiRelations.Count);
			int ai = 0;
			foreach (KeyValuePair<string, TableType> i in MultiRelations)
			{
				info.AddValue("Ak"+ai,  i.Key);
				ai++;
			}
		}		
	}

	[Serializable]
	public class FieldRelation : FieldElement
	{
		public string FieldName;

		/// <summary>
		/// New instances start as single-valued relations, so by default they become a column of
		/// the main table.
		/// </summary>
		public FieldRelation()
		{
			MultiRelation = false;
		}

		public override string GetSqlCreatePhrase(RelationNaming naming)
		{
			// The priority order is a non-empty comment under comment naming, then an explicit
			// FieldName, then the relation name.
			if (naming == RelationNaming.CommentName && MRelation.Comment != "")
				return SqlPreparation.PrepareFieldName(MRelation.Comment);
			else if (FieldName != null && FieldName != "")
				return SqlPreparation.PrepareFieldName(FieldName);
			else
				return SqlPreparation.PrepareFieldName(MRelation.Name);
		}
		/// <summary>
		/// Constructor.
		/// </summary>
		public FieldRelation(SerializationInfo info, StreamingContext ctxt)
		{
			// This constructor repeats the base field reads instead of chaining to the base one;
			// "FieldName" is the only extra entry, and the order must match GetObjectData.
			referenceApplicationName= (string) info.GetValue("referenceApplicationName",typeof(string));
			MultiRelation= (bool) info.GetValue("MultiRelation",typeof(bool));
			Created= (bool) info.GetValue("Created",typeof(bool));
			MRelation= (Relation) info.GetValue("MRelation",typeof(Relation));
			FieldName = (string)info.GetValue("FieldName", typeof(string));
			int count = (int) info.GetValue("CountA",typeof(int));
			for (int i = 0; i < count; i++)
			{
				string keyA = (string) info.GetValue("Ak"+i, typeof(string));
				MultiRelations.Add(keyA, null);
			}
		}
		
		/// <summary>
		/// Serialization methods.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("referenceApplicationName",  referenceApplicationName);
			info.AddValue("MultiRelation",  MultiRelation);
			info.AddValue("Created",  Created);
			info.AddValue("MRelation",  MRelation);
			info.AddValue("FieldName",  FieldName);
			info.AddValue("CountA",  MultiRelations.Count);
			int ai = 0;
			foreach (KeyValuePair<string, TableType> i in MultiRelations)
			{
				info.AddValue("Ak"+ai,  i.Key);
				ai++;
			}
		}
	}


	/// <summary>
	/// Describes one table: attributes and relations keyed by name, plus the naming data used to
	/// turn them into SQL.
	/// </summary>
	[Serializable]
	public class TableType : ISerializable
	{
		public string Name;
		public string CommentName;
		public BaseType MBaseType;
		/// <summary>
		/// SortedList enumerates in key order, so columns are emitted in the alphabetical order of
		/// these keys, attributes first and then relations.
		/// </summary>
		public SortedList<string, FieldAttribute> FieldAttributes = new SortedList<string,FieldAttribute>();
		public SortedList<string, FieldElement> FieldElements = new SortedList<string, FieldElement>();
		public string LocationIdentifierName;
		/// <summary>
		/// These three fields are static and shared by every table type.
		/// </summary>
		public static ExcelDictionary Dictionary;
		public static ExcelDictionary ObrebyDictionary;
		public static RelationDictionary Relations;


		/// <summary>
		/// Only the identifier field name is set here, and it is not part of the serialized data.
		/// </summary>
		public TableType(string identifierField)
		{
			LocationIdentifierName=identifierField;
		}


		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		public TableType(SerializationInfo info, StreamingContext ctxt)
		{
			Name = (string) info.GetValue("Name", typeof(string));
			CommentName= (string) info.GetValue("CommentName",typeof(string));
			MBaseType = (BaseType)info.GetValue("MBaseType", typeof(BaseType));

			int count = (int) info.GetValue("CountA",typeof(int));
			for (int i = 0; i < count; i++)
			{
				string keyA = (string) info.GetValue("Ak"+i, typeof(string));
				FieldAttribute valueA = (FieldAttribute) info.GetValue("Av"+i, typeof(FieldAttribute));
				FieldAttributes.Add(keyA, valueA);
			}

			// Elements are read through the FieldElement type, and each one comes back as whatever
			// subclass was written, such as FieldRelation.
			int countE = (int) info.GetValue("CountE",typeof(int));
			for (int i = 0; i < countE; i++)
			{
				string keyE = (string) info.GetValue("Ek"+i, typeof(string));
				FieldElement valueE = (FieldElement) info.GetValue("Ev"+i, typeof(FieldElement));
				FieldElements.Add(keyE, valueE);
			}
		}
		
		/// <summary>
		/// Serialization methods.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("Name",  Name);
			info.AddValue("CommentName",  CommentName);
			info.AddValue("MBaseType",  MBaseType);
			// Each entry uses the key "Ak"+i or "Ek"+i and the value "Av"+i or "Ev"+i, numbered in
			// SortedList order.
			info.AddValue("CountA",  FieldAttributes.Count);
			int ai = 0;
			foreach (KeyValuePair<string, FieldAttribute> i in FieldAttributes)
			{
				info.AddValue("Ak"+ai,  i.Key);
				info.AddValue("Av"+ai,  i.Value);
				ai++;
			}
			info.AddValue("CountE",  FieldElements.Count);
			ai = 0;
			foreach (KeyValuePair<string, FieldElement> i in FieldElements)
			{
				info.AddValue("Ek"+ai,  i.Key);
				info.AddValue("Ev"+ai,  i.Value);
				ai++;
			}

		}
		/// <summary>
		/// Adds the source identification fields to the table.
		/// </summary>
		public void AddIdentificationFields(TableCreatorTemplate template)
		{
			// Two Varchar(60) indexed identifier columns and two Varchar(2) code columns are
			// added, named after the template. SortedList.Add throws if the template repeats a
			// name or if the method runs twice on the same table.
			FieldAttribute fa = new FieldAttribute();
			fa.MAttribute = new Attribute();
			fa.MAttribute.MAttributeType = SwdeFileModule.AttributeType.Varchar;
			fa.MAttribute.Length = 60;
			fa.MAttribute.Name = template.IDName;
			fa.Indexed = true;
			fa.MAttribute.Comment = template.IDName;
			fa.PrimaryKey = false;
			this.FieldAttributes.Add(fa.MAttribute.Name, fa);

			fa = new FieldAttribute();
			fa.MAttribute = new Attribute();
			fa.MAttribute.MAttributeType = SwdeFileModule.AttributeType.Varchar;
			fa.MAttribute.Name = template.IDRName;
			fa.MAttribute.Length = 60;
			fa.Indexed = true;
			fa.MAttribute.Comment = template.IDRName;
			fa.PrimaryKey = false;
			this.FieldAttributes.Add(fa.MAttribute.Name, fa);

			fa = new FieldAttribute();
			fa.MAttribute = new Attribute();
			fa.MAttribute.MAttributeType = SwdeFileModule.AttributeType.Varchar;
			fa.MAttribute.Length = 2;
			fa.MAttribute.Name = template.Code;
			fa.MAttribute.Comment = template.Code;
			fa.PrimaryKey = false;
			this.FieldAttributes.Add(fa.MAttribute.Name, fa);

			fa = new FieldAttribute();
			fa.MAttribute = new Attribute();
			fa.MAttribute.MAttributeType = SwdeFileModule.AttributeType.Varchar;
			fa.MAttribute.Length = 2;
			fa.MAttribute.Name = template.ST_OBJName;
			fa.MAttribute.Comment = template.ST_OBJName;
			fa.PrimaryKey = false;
			this.FieldAttributes.Add(fa.MAttribute.Name, fa);
		}
		


		/// <summary>
		/// Adds previously unadded fields, as a specification states it.
		/// </summary>
		public void AddNewFields(OleDbConnection dataBase, BaseMirrorTableType mirror, TableCreatorTemplate template)
		{
			// A single ALTER TABLE statement collects every column not yet created, separated by
			// commas through the frst flag.
			string ss = "ALTER TABLE [" + mirror.TableName + "] add(";
			bool frst = true;
			// Stays false when only multi-valued fields are new. The ALTER is then skipped, since
			// an empty "add()" list would be sent otherwise.
			bool realizable = false;
			string fe;
			string temp;
			OleDbCommand comand1, comand2;
			foreach (KeyValuePair<string, FieldAttribute> i in this.FieldAttributes)
				if (i.Value.Created == false)
				{
					if (i.Value.MultiAttribute == false)
					{
						realizable = true;
						// The flag is set while the statement is still being built, so a later
						// call will not add the field again.
						i.Value.Created = true;
						if (frst == false)
							ss += ",";
						frst = false;
						fe = i.Value.GetSqlCreatePhrase(template.MFieldNaming);
						mirror.BaseFields.Add(i.Value.MAttribute.Name, fe);
						if (i.Value.MAttribute.MAttributeType == AttributeType.Varchar)
							ss += "[" + fe + "] " + i.Value.MAttribute.MAttributeType.ToString() + "";
						else
							ss += "[" + fe + "] " + i.Value.MAttribute.MAttributeType.ToString() + "";
					}
					else
					{
						i.Value.Created = true;
						// The side attribute table is created only once, when the first
						// multi-valued attribute shows up, and its inserter is registered at the
						// same time.
						if (mirror.AttributeTable == null)
						{
							mirror.AttributeTable = new MultiAttributeTable();
							mirror.AttributeTable.TableName = mirror.TableName + template.AttributeTableNameEnding;
							// This side table uses narrower widths than the one built in
							// CreateTableOn, so the same table type gets different layouts
							// depending on which method creates it.
							temp = "CREATE TABLE [" + mirror.AttributeTable.TableName + "] ([ID] Varchar(50),[IDR] Varchar(50),[Attribute] Varchar(7),[Value] Varchar(50),[Type] Varchar(10))";
							comand1 = new OleDbCommand(temp, dataBase);
							comand1.ExecuteNonQuery();
							DataBaseOperationProvider.AddInserter(mirror.AttributeTable.TableName, "ID,IDR,Attribute,Value,Type");
						}
						// Multi-valued attributes get no column in the main table; they are only
						// recorded against the side table.
						mirror.AttributeTable.MultiAttributes.Add(i.Key, i.Value);
					}
				}
			// Relations go through the same steps, and their columns are appended to the same
			// ALTER statement.
			foreach (KeyValuePair<string, FieldElement> i in this.FieldElements)
				if (i.Value.Created == false)
				{
					if (i.Value.MultiRelation == false)
					{
						realizable = true;
						i.Value.Created = true;
						if (frst == false)
							ss += ",";
						frst = false;
						fe = i.Value.GetSqlCreatePhrase(template.MRelationNaming);
						mirror.BaseRelations.Add(i.Value.MRelation.Name, fe);
						ss += "[" + fe + "]";
					}
					else
					{
						i.Value.Created = true;
						if (mirror.RelationTable == null)
						{
							mirror.RelationTable = new MultiRelationTable();
							mirror.RelationTable.TableName = mirror.TableName + template.RealtionTableNameEnding;
							temp = "CREATE TABLE [" + mirror.RelationTable.TableName + "] ([ID] Varchar,[IDR] Varchar,[Relation] Varchar,[ApplicationName] Varchar,[ID_Relation] Varchar)";
							comand1 = new OleDbCommand(temp, dataBase);
							comand1.ExecuteNonQuery();
							DataBaseOperationProvider.AddInserter(mirror.RelationTable.TableName, "ID,IDR,Relation,ApplicationName,ID_Relation");
						}
						mirror.RelationTable.MultiRelations.Add(i.Key, i.Value);
					}
				}			
			ss+=")";
			// The side tables were already created directly above, so only the main-table change
			// is executed here.
			if (realizable)
			{
				comand2 = new OleDbCommand(ss, dataBase);
				comand2.ExecuteNonQuery();
			}
		}


		/// <summary>
		/// Creates the table in memory, and MDB for all that interest.
		/// </summary>
		public BaseMirrorTableType CreateTableOn(OleDbConnection dataBase, TableCreatorTemplate template)
		{
			
			// The mirror keeps this table type and maps each attribute or relation name to the SQL
			// column name it became.
			BaseMirrorTableType mirror = new BaseMirrorTableType();
			mirror.InMemoryTableType = this;
			string ss = "CREATE TABLE [";
			List<string> idexstrings = new List<string>();
			string tname;
			// The template decides whether the table name comes from the comment name or the type
			// name, and it is cleaned by PrepareTableName.
			if (template.MTableNaming == TableNaming.CommentName)
				tname = SqlPreparation.PrepareTableName(this.CommentName);
			else
				tname = SqlPreparation.PrepareTableName(this.Name);
			mirror.TableName = tname;
			ss += tname + "] (";
			bool frst = true;
			// Holds the column list in the same order as the CREATE statement, and it is later
			// passed to AddInserter for the main table.
			string namesLocal = "";
			// Single-valued attributes become columns. Indexed ones queue a CREATE INDEX, which
			// runs only after the table exists.
			foreach (KeyValuePair<string, FieldAttribute> i in this.FieldAttributes)
				if (i.Value.MultiAttribute == false)
				{
					string fieldNameA = i.Value.GetSqlCreatePhrase(template.MFieldNaming);
					if (i.Value.Indexed)
						idexstrings.Add("create index [index_" + fieldNameA + "_" + tname + "] on [" + tname + "] ([" + fieldNameA + "])");
					i.Value.Created = true;
					if (frst == false)
					{
						ss += ",";
						namesLocal += ",";
					}
					frst = false;
					mirror.BaseFields.Add(i.Value.MAttribute.Name, fieldNameA);
					// A Varchar shorter than 256 gets an explicit length; any other type, or a
					// longer Varchar, is written with its type name only. For example, an indexed
					// Varchar attribute A of length 10 in table T yields "[A] Varchar(10)" and
					// "create index [index_A_T] on [T] ([A])".
					if (i.Value.MAttribute.MAttributeType == AttributeType.Varchar && i.Value.MAttribute.Length < 256)
					{
						namesLocal += fieldNameA;
						ss += "[" + fieldNameA + "] " + i.Value.MAttribute.MAttributeType.ToString() + "(" + i.Value.MAttribute.Length + ")";
					}
					else
					{
						namesLocal += fieldNameA;
						ss += "[" + fieldNameA + "] " + i.Value.MAttribute.MAttributeType.ToString() + "";
					}
				}
				else
				{
					i.Value.Created = true;
					// The side attribute table is created when the first multi-valued attribute
					// appears; without such attributes it is not created.
					if (mirror.AttributeTable == null)
					{
						mirror.AttributeTable = new MultiAttributeTable();
						mirror.AttributeTable.TableName = tname + template.AttributeTableNameEnding;
						string temp = "CREATE TABLE [" + mirror.AttributeTable.TableName + "] ([ID] Varchar(60),[IDR] Varchar(60),[Attribute] Varchar(6),[Value] Varchar(60),[Type] Varchar(10))";
						OleDbCommand comand1 = new OleDbCommand(temp, dataBase);
						comand1.ExecuteNonQuery();
						DataBaseOperationProvider.AddInserter(mirror.AttributeTable.TableName, "ID,IDR,Attribute,Value,Type");
					}
					mirror.AttributeTable.MultiAttributes.Add(i.Key, i.Value);
				}
			// Unlike the attribute table, the side relation table is always created here, before
			// any relation is looked at, so the relation loop can add to it.
			if (mirror.RelationTable == null)
			{
				mirror.RelationTable = new MultiRelationTable();
				mirror.RelationTable.TableName = tname + template.RealtionTableNameEnding;
				string temp = "CREATE TABLE [" + mirror.RelationTable.TableName + "] ([ID] Varchar(60),[IDR] Varchar(60),[Relation] Varchar(9),[ApplicationName] Varchar(9),[ID_Relation] Varchar(60))";
				OleDbCommand comand1 = new OleDbCommand(temp, dataBase);
				comand1.ExecuteNonQuery();
				DataBaseOperationProvider.AddInserter(mirror.RelationTable.TableName, "ID,IDR,Relation,ApplicationName,ID_Relation");
				comand1.Cancel();
			}
			// For example, with attribute A and single-valued relation R, the statement becomes
			// "CREATE TABLE [T] ([A] Varchar(10),[R] Varchar(60))" and namesLocal becomes "A,R".
			foreach (KeyValuePair<string, FieldElement> i in this.FieldElements)
				if (i.Value.MultiRelation == false)
				{
					i.Value.Created = true;
					if (frst == false)
					{
						namesLocal += ",";
						ss += ",";
					}
					frst = false;
					string fieldName = i.Value.GetSqlCreatePhrase(template.MRelationNaming);
					mirror.BaseRelations.Add(i.Value.MRelation.Name, fieldName);
					// Single-valued relations become Varchar(60) columns, as wide as the
					// identifier columns they point at.
					ss += "[" + fieldName + "] Varchar(60)";
					namesLocal += fieldName;
				}
				else
				{
					i.Value.Created = true;
					mirror.RelationTable.MultiRelations.Add(i.Key, i.Value);
				}
			

			ss += ")";
			// let's execute the stuff we have, then proceed.
			OleDbCommand comand = new OleDbCommand(ss, dataBase);
			comand.ExecuteNonQuery();
			comand.Cancel();
			// The indexes can be built only once the main table exists, so they run after its
			// CREATE statement.
			foreach (string ind in idexstrings)
			{
				comand = new OleDbCommand(ind, dataBase);
				comand.ExecuteNonQuery();
				comand.Cancel();
			}
			comand.Cancel();
			// The inserter for the main table is registered last, using the finished column list.
			DataBaseOperationProvider.AddInserter(tname,namesLocal);
			return mirror;
		}
	}

	/// <summary>
	/// Side table holding the multi-valued relations of one table type, keyed the same way as
	/// TableType.FieldElements.
	/// </summary>
	[Serializable]
	public class MultiRelationTable: ISerializable
	{

		public string TableName;
		public SortedList<string, FieldElement> MultiRelations = new SortedList<string, FieldElement>();
		/// <summary>
		/// Pairs are read from "k"+i and "v"+i for i below "Count".
		/// </summary>
		public MultiRelationTable(SerializationInfo info, StreamingContext ctxt)
		{
			TableName=(string)info.GetValue("TableName",typeof(string));
			int count = (int)info.GetValue("Count",typeof(int));
			for (int i=0; i < count; i++)
			{
				MultiRelations.Add((string)info.GetValue("k"+i,typeof(string)),(FieldElement)info.GetValue("v"+i,typeof(FieldElement)));
			}
		}
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("TableName", TableName);
			info.AddValue("Keys", MultiRelations.Keys);
			info.AddValue("Values", MultiRelations.Values);
			info.AddValue("Count", MultiRelations.Count);
			int i = 0;
			foreach (KeyValuePair<string,FieldElement> a in MultiRelations)
			{
				info.AddValue("k"+i, a.Key);
				info.AddValue("v"+i, a.Value);
				i++;
			}
		}

		public MultiRelationTable()
		{
		}
	}
	/// <summary>
	/// Side table holding the multi-valued attributes of one table type.
	/// </summary>
	[Serializable]
	public class MultiAttributeTable: ISerializable
	{

		public string TableName;
		public SortedList<string, FieldAttribute> MultiAttributes = new SortedList<string, FieldAttribute>();
		/// <summary>
		/// This uses the same "Count" and "k"/"v" indexed layout as MultiRelationTable.
		/// </summary>
		public MultiAttributeTable(SerializationInfo info, StreamingContext ctxt)
		{
			TableName=(string)info.GetValue("TableName",typeof(string));
			int count = (int)info.GetValue("Count",typeof(int));
			for (int i=0; i < count; i++)
			{
				MultiAttributes.Add((string)info.GetValue("k"+i,typeof(string)),(FieldAttribute)info.GetValue("v"+i,typeof(FieldAttribute)));
			}
		}
		public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			info.AddValue("TableName", TableName);
			info.AddValue("Count", MultiAttributes.Count);
			int i = 0;
			foreach (KeyValuePair<string,FieldAttribute> a in MultiAttributes)
			{
				info.AddValue("k"+i, a.Key);
				info.AddValue("v"+i, a.Value);
				i++;
			}
		}

		public MultiAttributeTable()
		{
		}
	}
	/// <summary>
	/// Pairs one attribute definition with a value; ToString shows the field name, or an empty
	/// string when no attribute is set.
	/// </summary>
	public class ApplicationAttribute
	{
		public FieldAttribute Attribute;
		public string Value;
		public override string ToString()
		{
			return this.Attribute != null ? this.Attribute.FieldName : "";
		}
	}

	/// <summary>
	/// Pairs one relation definition with the identifier it points to.
	/// </summary>
	public class ApplicationRelation
	{
		public FieldElement Relation;
		private string identifier;
		public string Identifier
		{
			get
			{
				return identifier;
			}
			set
			{
				// When a reference name is set, its text after the first two characters is
				// appended. For example, value "A1" with reference name "XYabc" gives "A1abc", and
				// a reference name shorter than two characters makes Substring throw.
				if (ReferenceApplicationName != null)
					identifier = value + ReferenceApplicationName.Substring(2, ReferenceApplicationName.Length - 2);
				else
					identifier = value;
			}
		}
		public string ReferenceApplicationName;
		public bool IsIDR;
		public string JustInCaseField;
		public override string ToString()
		{
			return this.Relation != null ? this.Relation.MRelation.Name : "";
		}
	}

	/// <summary>
	/// Runs a single non-query command on a background thread and then returns itself to the pool
	/// queue.
	/// </summary>
	public class ThreadQuery
	{
		/// <summary>
		/// The thread made in the constructor is never started; each call to Please replaces it
		/// with a fresh thread.
		/// </summary>
		private Thread th;
		private string query;
		private OleDbConnection connection;
		private OleDbCommand Command;
		private Queue q;

		/// <summary>
		/// Each call of Please starts a new thread, so an instance taken again from the pool runs
		/// again.
		/// </summary>
		public ThreadQuery(OleDbConnection conn, Queue q1)
		{
			connection = conn;
			Command = connection.CreateCommand();
			q = q1;
			th = new Thread(Execute);
			th.Priority = ThreadPriority.Highest;
		}

		/// <summary>
		/// If ExecuteNonQuery throws, Enqueue is not reached, so the instance does not go back to
		/// the pool.
		/// </summary>
		private void Execute()
		{
			// The runners share one connection, so they use it one at a time.
			lock (connection)
			{
				Command.CommandText = query;
				Command.ExecuteNonQuery();
			}
			// After the query finishes, the instance puts itself back on the shared
			// synchronized queue from a worker thread.
			q.Enqueue(this);
		}
		/// <summary>
		/// The query is stored in a field before the thread starts, so it must not be called again
		/// until the instance comes back from the queue.
		/// </summary>
		public void Please(string _query)
		{
			query = _query;
			th = new Thread(Execute);
			th.Priority = ThreadPriority.Highest;
			th.Start();
		}
	}
	/// <summary>
	/// Static pool of query runners. Init must run before ExecuteBeyond, since the queue is null
	/// until then.
	/// </summary>
	public class QueryExecutionManager
	{
		private static Queue q;
		private static OleDbConnection connection;
		/// <summary>
		/// Initializes the pool of query threads for the connection.
		/// </summary>
		/// <param name="con"></param>
		public static void Init(OleDbConnection con)
		{
			connection = con;
			// The synchronized wrapper lets worker threads put runners back while the caller takes
			// them out.
			q = Queue.Synchronized(new Queue(16));
			// Sixteen runners are made, so at most sixteen queries can be running at one time.
			for (int i = 0; i < 16; i++)
			{
				ThreadQuery tq = new ThreadQuery(con,q);
				q.Enqueue(tq);
			}
		}

		/// <summary>
		/// Only the command's text is passed on. Dequeue on an empty queue throws
		/// InvalidOperationException instead of waiting, which happens when all sixteen runners are
		/// busy.
		/// </summary>
		public static void ExecuteBeyond(OleDbCommand dbCommand)
		{
			((ThreadQuery)q.Dequeue()).Please(dbCommand.CommandText);
		}
	}


	/// <summary>
	/// Named list type for TableRow items, with no members of its own.
	/// </summary>
	public class TableRowCollection: List<TableRow>
	{
	}

	/// <summary>
	/// Represents the interpretation of geometry and  style formats as directives.
	/// </summary>
	public class GeoInterpretedRelations
	{
		/// <summary>
		/// Geo layers keyed by name, in sorted order.
		/// </summary>
		public SortedList<string, GeoLayer> LayersNamed = new SortedList<string, GeoLayer>();
		/// <summary>
		/// Maps a table name to its geometry mapping. The key "*" acts as the fallback for tables
		/// without their own entry.
		/// </summary>
		public Dictionary<string, MirrorTableRelationToGeoFile> PatternsNamed = new Dictionary<string,MirrorTableRelationToGeoFile>();

		/// <summary>
		/// An exact table-name match wins, then "*", and otherwise the result is null. For example,
		/// with keys "Roads" and "*", the name "Rivers" gets the "*" entry.
		/// </summary>
		public MirrorTableRelationToGeoFile GetMyMirrorRelationToGeoFile(string tableName)
		{
			if (!PatternsNamed.ContainsKey(tableName))
				if (!PatternsNamed.ContainsKey("*"))
					return null;
				else
					return PatternsNamed["*"];
			else
				return PatternsNamed[tableName];
		}
	}

	/// <summary>
	/// Links a table to a geo layer and lists the fields joined, using FieldSeparator, into a
	/// description.
	/// </summary>
	public class MirrorTableRelationToGeoFile
	{
		public GeoLayer MGeoLayer;
		public List<string> FieldsComposedInDescription = new List<string>();
		public string FieldSeparator;
	}
}
