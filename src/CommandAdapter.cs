using System.Data.OleDb;
using System.Data.Odbc;


namespace SwdeFileModule
{
    public class CommandAdapter
    {
        OleDbCommand ole1;
        OdbcCommand odbc1;

        public CommandAdapter(OleDbCommand ole)
        {
            ole1 = ole;
        }
        public CommandAdapter(OdbcCommand odbc)
        {
            odbc1 = odbc;
        }

        public string CommandText
        {
            get {
                if (ole1 != null)
                    return ole1.CommandText;
                return odbc1.CommandText;
            }
            set
            {
                if (ole1 != null)
                    ole1.CommandText = value;
                else
                    odbc1.CommandText = value;
            }

        }

        public void ExecuteNonQuery()
        {
            if(ole1 !=null)
                ole1.ExecuteNonQuery();
            else odbc1.ExecuteNonQuery();
        }
       

    }
}
