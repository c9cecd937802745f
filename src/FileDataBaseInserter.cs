using System;
using System.Text;
using System.IO;
using System.Data.OleDb;

namespace SwdeFileModule
{
    /// <summary>
    /// Stages rows in a delimited text file named after the table, then loads the whole file into
    /// that table with one Jet insert.
    /// </summary>
    public class FileDataBaseInserter
    {
        public string Directory;
        public string ObjectName;

        StreamWriter stagedFile;

        public FileDataBaseInserter(String directory, String objectName, String fields)
        {
            Directory = directory;
            ObjectName = objectName;
            stagedFile = new StreamWriter(directory + objectName + ".txt", false, System.Text.Encoding.GetEncoding("ISO-8859-2"));
            stagedFile.WriteLine(fields);
        }

        public void Insert(String row)
        {
            stagedFile.WriteLine(row);
        }

        public void BulkInsertAndCleanUp(OleDbCommand command)
        {
            stagedFile.Flush();
            stagedFile.Close();

            // The staged file's first line holds the field names, so the Jet text driver reads it
            // as the header and the columns line up with the table's.
            command.CommandText = "insert into [" + ObjectName + "] select * from [Text;DATABASE=" + Directory + ";FMT=Delimited].[" + ObjectName + ".txt]";

            try
            {
                command.ExecuteNonQuery();
                // The staged file is deleted only when the insert went through; after a failure it
                // stays beside the database with its rows, and the error is reported.
                File.Delete(Directory + ObjectName + ".txt");
            }
            catch (Exception e)
            {
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
            }
        }

    }
}
