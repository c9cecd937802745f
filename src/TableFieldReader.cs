/*
 * Builds a TableFieldDictionary from rows B2 to E500 of the sheet. Each row gives a source table,
 * target table, source field and target field.
 */
using System.Data.OleDb;
using System.Data;


namespace SwdeFileModule
{
	public class TableFieldReader:ExcelDictionary
	{

    public TableFieldReader(string file): base(file)
    {

    }

		public TableFieldDictionary GetTableFieldDictionary()
		{
      command.CommandText = "SELECT * FROM [Arkusz1$B2:E500]";

      TableFieldDictionary dic = new TableFieldDictionary();

      using (OleDbDataReader dataReader = command.ExecuteReader())
      while (dataReader.Read())
      {
        // A row with any empty cell is skipped. A repeated field pair throws from AddAllPairs and
        // ends the read.
        if (dataReader.GetValue(0).ToString() == "" ||
         dataReader.GetValue(1).ToString() == "" ||
         dataReader.GetValue(2).ToString() == ""
         || dataReader.GetValue(3).ToString() == "")
        { 
        }
        else
          dic.AddAllPairs(dataReader.GetValue(0).ToString(), dataReader.GetValue(1).ToString(), dataReader.GetValue(2).ToString(), dataReader.GetValue(3).ToString());
      }

			return dic;

		}

	}
}
