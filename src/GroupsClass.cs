/*
 * Reads a grouping sheet into a lookup keyed by its first two columns joined together. Each entry
 * holds a tree of KGroup nodes: the optional last two columns give a nested group path, and a leaf
 * KValue maps the third column's code to the fourth column's value. A row whose third column is
 * "=" instead makes its key share the entry of the key formed from its fourth and fifth columns.
 */
using System;
using System.Data.OleDb;
using System.Collections.Generic;


namespace SwdeFileModule
{
  public class KGroup
  {
    public string GroupName;
    public SortedList<string, KGroup> KVList;

    public KGroup(string name) { GroupName = name; }
  }

  public class KValue:KGroup
  {
    public string Value;

    public KValue(string name, string value)
      : base(name)
    {
      Value = value;
    }
  }

  public class AttributeValueGrouped
  {
    public string TableName;
    public string AttributeName;
    public KGroup MGroup;
  }

  public class GroupsClass : ExcelDictionary
  {
    public GroupsClass(string file):base(file) 
    {

    }

    public SortedList<string, AttributeValueGrouped> GetGroups()
    {
      command.CommandText = "SELECT * FROM [Arkusz1$B2:G200]";

      SortedList<string, AttributeValueGrouped> grDic = new SortedList<string, AttributeValueGrouped>();

      using (OleDbDataReader dataReader = command.ExecuteReader())
      while (dataReader.Read())
      {
				string myKey = null;
        if (dataReader.GetValue(0).ToString() == "" || dataReader.GetValue(1).ToString() == "")
        {
				}
				else
				{
					myKey = dataReader.GetValue(0).ToString() + dataReader.GetValue(1).ToString();
					if (!grDic.ContainsKey(myKey))
					{
						grDic.Add(myKey, new AttributeValueGrouped());
						grDic[myKey].MGroup = new KGroup(dataReader.GetValue(1).ToString());
						grDic[myKey].MGroup.KVList = new SortedList<string, KGroup>();
						
					}
					if (dataReader.GetValue(2).ToString() == "=")
					{
						// The referenced key must come from an earlier row, or the lookup throws.
						// The entry just created for myKey is replaced, so both keys point to one
						// object.
						grDic[myKey] = grDic[dataReader.GetValue(3).ToString() + dataReader.GetValue(4).ToString()];
					}
					else
					{
						KGroup kg = grDic[myKey].MGroup;
						// Walks from the last column down to index 4, so with six columns index 5
						// is the outer group and index 4 the inner one. Empty cells are skipped,
						// which leaves the value one level higher.
						for (int i = dataReader.FieldCount - 1; i > 3; i--)
						{
							if (dataReader.GetValue(i).ToString() != "")
							{
								if (kg.KVList == null)  kg.KVList = new SortedList<string, KGroup>();
								if (!kg.KVList.ContainsKey(dataReader.GetValue(i).ToString()))
								{
									kg.KVList.Add(dataReader.GetValue(i).ToString(), new KGroup(dataReader.GetValue(i).ToString()));
								}
								kg = kg.KVList[dataReader.GetValue(i).ToString()];
							}
						}
            if (kg.KVList == null) kg.KVList = new SortedList<string, KGroup>();
              try
              {
                // A code repeated within the same group throws on Add; the error is reported, its
                // value is shown, and reading goes on with the next row.
                kg.KVList.Add(dataReader.GetValue(2).ToString(),
                    new KValue(dataReader.GetValue(2).ToString(), dataReader.GetValue(3).ToString()));

              }
              catch (Exception ex)
              {
                ErrorContainer.ReportError(ex.Message + " : " + ex.StackTrace);
                System.Windows.Forms.MessageBox.Show(dataReader.GetValue(3).ToString());
              }
					}
				}
			}

			return grDic;
		}
	}
}
