/*
 * Wraps either an OLE DB or an ODBC command behind one interface, so callers can set SQL text and
 * run it without knowing the provider. Each member forwards to the OLE DB command if one was
 * given, and otherwise to the ODBC command.
 */
using System.Data.OleDb;
using System.Data.Odbc;


namespace SwdeFileModule
{
    public class CommandAdapter
    {
        OleDbCommand oleCommand;
        OdbcCommand odbcCommand;

        public CommandAdapter(OleDbCommand ole)
        {
            oleCommand = ole;
        }
        public CommandAdapter(OdbcCommand odbc)
        {
            odbcCommand = odbc;
        }

        public string CommandText
        {
            get {
                // Each constructor sets only one field, so a null OLE DB command means the ODBC
                // command is the one in use.
                if (oleCommand != null)
                    return oleCommand.CommandText;
                return odbcCommand.CommandText;
            }
            set
            {
                if (oleCommand != null)
                    oleCommand.CommandText = value;
                else
                    odbcCommand.CommandText = value;
            }

        }

        public void ExecuteNonQuery()
        {
            if(oleCommand !=null)
                oleCommand.ExecuteNonQuery();
            else odbcCommand.ExecuteNonQuery();
        }
       

    }
}
