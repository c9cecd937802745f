// Stand-in for JRO.JetEngineClass of Jet and Replication Objects (a Windows COM library): only
// CompactDatabase, as BaseProjection and DataBaseOperationProvider call it. The databases are
// SQLite files here (see OleDb.cs), so the compacted copy is written by SQLite's VACUUM INTO.
using System;
using System.Data.Odbc;
using System.Data.OleDb;

namespace JRO
{
    public class JetEngineClass
    {
        /// <summary>
        /// Both arguments are Jet connection strings; their Data Source names the files. Like Jet,
        /// it refuses a database that is open, and a destination that exists already.
        /// </summary>
        public void CompactDatabase(string SourceConnection, string Destconnection)
        {
            string source = OleDbConnection.DataSourceOf(SourceConnection);
            if (OleDbConnection.IsOpen(source))
                throw new InvalidOperationException("Plik bazy danych jest w użyciu: " + source);
            using (OdbcConnection connection = OleDbConnection.OpenSqlite(source))
            {
                OdbcCommand command = connection.CreateCommand();
                command.CommandText = "VACUUM INTO ?";
                command.Parameters.AddWithValue("@destination", OleDbConnection.DataSourceOf(Destconnection));
                command.ExecuteNonQuery();
            }
        }
    }
}
