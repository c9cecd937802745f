/*
 * Opens a workbook through OLE DB and looks up values in a fixed sheet range by matching its
 * leading columns.
 */
using System.Data.OleDb;
using System.Data;


namespace SwdeFileModule
{
  public class ExcelDictionary
  {
    protected OleDbCommand command;

    public ExcelDictionary()
		{
		}

		public ExcelDictionary(string filePath)
		{

			// HDR=Yes treats the first row as headers and IMEX=1 reads mixed-type columns as text.
			// The open connection is kept and reused through command.
			string cs = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath +
				@";Extended Properties=""Excel 8.0;HDR=Yes;IMEX=1"";";
			OleDbConnection excelConnection = new OleDbConnection(cs);
			excelConnection.Open();
			command =
				excelConnection.CreateCommand();

		}

		/// <summary>
		/// Finds the first row whose leading columns equal args in order and returns the cell just
		/// right of the last match. For example, args a, b match columns B and C and return D. With
		/// no match, or no args, it returns an empty string.
		/// </summary>
		public virtual string GetValue(params string[] args)
		{
			command.CommandText =
				  "SELECT * FROM [Arkusz1$B1:F50]";

			OleDbDataReader dataReader = command.ExecuteReader();

			while (dataReader.Read())
			{
				int i = 0;
				string val=null;
				foreach (string arg in args)
				{
					val = dataReader.GetValue(i).ToString();
					if (val == arg)
					{
						if (i == args.Length - 1)
						{
							val = dataReader.GetValue(i + 1).ToString();
							dataReader.Close();
							return val;

						}
					}
					else
						break;
					i++;
				}
			}
			dataReader.Close();
			return "";
		}
	}
}
