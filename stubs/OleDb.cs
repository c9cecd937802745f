// Stand-in for System.Data.OleDb with the Jet 4.0 provider: Mono's classes only throw "OleDb is
// not implemented", and no Linux machine has Jet. Only the members SwdeFileModule calls; compiled
// into the library, these types win over Mono's (warning CS0436, silenced in the project file).
// The databases (.mdb) are SQLite files, reached through Mono's System.Data.Odbc and the SQLite3
// ODBC driver registered under the Access driver's name (stubs/odbcinst.ini). What Jet SQL has and
// SQLite lacks is turned into SQLite here: SELECT INTO, "union (select ...)", "+" on strings, Mid,
// ALTER TABLE ... add(...), the Text and dBase IV drivers; an Excel 8.0 connection reads sheet
// ranges through ExcelDataReader.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ExcelDataReader;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        /// <summary>
        /// Databases held open by a connection; Jet does not compact those.
        /// </summary>
        private static readonly List<string> openFiles = new List<string>();

        private readonly string dataSource;
        private readonly bool excel;
        internal OdbcConnection Odbc;

        public OleDbConnection(string connectionString)
        {
            dataSource = DataSourceOf(connectionString);
            excel = connectionString.Contains("Excel 8.0");
        }

        /// <summary>
        /// The file named by Data Source, with '/' for '\' since native code sees no MONO_IOMAP.
        /// </summary>
        internal static string DataSourceOf(string connectionString)
        {
            return Regex.Match(connectionString, "Data Source=([^;]*)").Groups[1].Value.Trim().Replace('\\', '/');
        }

        internal static OdbcConnection OpenSqlite(string file)
        {
            if (!File.Exists(file))
                throw new OleDbException("Nie można odnaleźć pliku '" + file + "'.");
            OdbcConnection connection = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Database=" + file + ";");
            connection.Open();
            return connection;
        }

        internal static bool IsOpen(string file)
        {
            lock (openFiles)
                return openFiles.Contains(Path.GetFullPath(file));
        }

        internal string DataSource { get { return dataSource; } }
        internal bool IsExcel { get { return excel; } }

        public void Open()
        {
            // With an Excel connection nothing is opened here: the file is only checked to exist,
            // and ReadSheet opens it for each query. The real OleDbConnection opens the workbook
            // through Jet at this call.
            if (excel)
            {
                if (!File.Exists(dataSource))
                    throw new OleDbException("Nie można odnaleźć pliku '" + dataSource + "'.");
                return;
            }
            // A second Open opens another ODBC connection and lists the file twice, so one Close
            // still leaves it counted as open. The real OleDbConnection throws
            // InvalidOperationException when Open is called on an open connection.
            Odbc = OpenSqlite(dataSource);
            lock (openFiles)
                openFiles.Add(Path.GetFullPath(dataSource));
        }

        public void Close()
        {
            if (Odbc == null)
                return;
            Odbc.Close();
            Odbc = null;
            lock (openFiles)
                openFiles.Remove(Path.GetFullPath(dataSource));
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }

        /// <summary>
        /// "tables": column 2 is the table name and column 3 is TABLE for a user table.
        /// </summary>
        public DataTable GetSchema(string collectionName)
        {
            // collectionName is ignored: any name gives the user tables, with only these four
            // columns. The real OleDbConnection returns the collection that is named, and its
            // Tables collection has more columns and also lists views and system tables.
            OleDbCommand command = new OleDbCommand("select null as TABLE_CATALOG, null as TABLE_SCHEMA, name as TABLE_NAME, 'TABLE' as TABLE_TYPE from sqlite_master where type='table'", this);
            return command.Query();
        }
    }

    public class OleDbException : Exception
    {
        public OleDbException(string message) : base(message) { }
    }

    public class OleDbParameterCollection
    {
        internal readonly List<KeyValuePair<string, object>> Values = new List<KeyValuePair<string, object>>();

        public void Clear()
        {
            Values.Clear();
        }

        /// <summary>
        /// This returns nothing, while the real AddWithValue returns the OleDbParameter it added.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            Values.Add(new KeyValuePair<string, object>(parameterName, value));
        }
    }

    public class OleDbCommand
    {
        private static readonly Regex textSource = new Regex(@"\[Text;DATABASE=(?<dir>[^;\]]*);FMT=Delimited\]\.\[(?<file>[^\]]+)\]", RegexOptions.IgnoreCase);
        private static readonly Regex dbaseTarget = new Regex(@"^\s*insert\s+into\s+\[dBase IV;DATABASE=(?<dir>[^\]]*)\]\.\[(?<file>[^\]]+)\]\s+(?<select>select\s.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex selectInto = new Regex(@"^\s*select\s+(?<columns>.*?)\s+into\s+(?<table>\[[^\]]+\])\s+(?<rest>from\s.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex alterAdd = new Regex(@"^\s*alter\s+table\s+(?<table>\[[^\]]+\])\s+add\s*(?<columns>.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex sheetRange = new Regex(@"from\s+\[(?<sheet>[^\]$]+)\$(?<c1>[A-Z]+)(?<r1>\d+):(?<c2>[A-Z]+)(?<r2>\d+)\]", RegexOptions.IgnoreCase);

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        /// <summary>
        /// The body is empty, so nothing is cancelled; the real Cancel tries to stop the running
        /// command.
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// Parameters are not copied to the clone, unlike the real Clone, which copies them along
        /// with the text and the connection.
        /// </summary>
        public OleDbCommand Clone()
        {
            return new OleDbCommand(CommandText, Connection);
        }

        public int ExecuteNonQuery()
        {
            Match dbase = dbaseTarget.Match(CommandText);
            if (dbase.Success)
                return AppendToDbf(dbase.Groups["dir"].Value + "/" + dbase.Groups["file"].Value, dbase.Groups["select"].Value);
            Match alter = alterAdd.Match(CommandText);
            if (alter.Success)
            {
                string columns = alter.Groups["columns"].Value.Trim();
                if (columns.StartsWith("("))
                    columns = columns.Substring(1, columns.Length - 2);
                foreach (string column in SplitTopLevel(columns, ','))
                    Execute("ALTER TABLE " + alter.Groups["table"].Value + " ADD COLUMN " + column.Trim());
                return 0;
            }
            return Execute(CommandText);
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Connection.IsExcel ? ReadSheet() : Query());
        }

        internal DataTable Query()
        {
            DataTable table = new DataTable();
            lock (Connection)
                WithTextSources(CommandText, sql =>
                {
                    using (OdbcDataReader reader = Odbc(sql).ExecuteReader())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                            table.Columns.Add(UniqueName(table, reader.GetName(i)), typeof(object));
                        object[] values = new object[reader.FieldCount];
                        while (reader.Read())
                        {
                            reader.GetValues(values);
                            table.Rows.Add(values);
                        }
                    }
                    return 0;
                });
            return table;
        }

        private int Execute(string sql)
        {
            lock (Connection)
                return WithTextSources(sql, text => Odbc(text).ExecuteNonQuery());
        }

        /// <summary>
        /// The Jet SQL text turned into SQLite, with this command's parameters.
        /// </summary>
        private OdbcCommand Odbc(string sql, bool withParameters = true)
        {
            if (Connection.Odbc == null)
                throw new InvalidOperationException("Połączenie nie jest otwarte.");
            Match into = selectInto.Match(sql);
            if (into.Success)
            {
                // Jet lets the columns of a derived table keep the name of their table.
                string columns = into.Groups["columns"].Value;
                if (Regex.IsMatch(into.Groups["rest"].Value, @"^from\s*\(", RegexOptions.IgnoreCase))
                    columns = Regex.Replace(columns, @"\[[^\]]+\]\.", "");
                sql = "CREATE TABLE " + into.Groups["table"].Value + " AS SELECT " + columns + " " + into.Groups["rest"].Value;
            }
            sql = RemoveUnionParentheses(sql);
            sql = Regex.Replace(sql, @"\]\s*\+\s*\[", "] || [");
            sql = Regex.Replace(sql, @"\bMid\s*\(", "substr(", RegexOptions.IgnoreCase);
            OdbcCommand command = Connection.Odbc.CreateCommand();
            command.CommandText = sql;
            if (withParameters)
                foreach (KeyValuePair<string, object> parameter in Parameters.Values)
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            return command;
        }

        /// <summary>
        /// "union (select ...)": SQLite takes a compound member without the parentheses.
        /// </summary>
        private static string RemoveUnionParentheses(string sql)
        {
            Regex union = new Regex(@"\bunion\s*\(\s*select\b", RegexOptions.IgnoreCase);
            Match m;
            while ((m = union.Match(sql)).Success)
            {
                int open = sql.IndexOf('(', m.Index);
                int depth = 0, close = open;
                for (; close < sql.Length; close++)
                {
                    if (sql[close] == '(') depth++;
                    else if (sql[close] == ')' && --depth == 0) break;
                }
                sql = sql.Substring(0, open) + " " + sql.Substring(open + 1, close - open - 1) + sql.Substring(close + 1);
            }
            return sql;
        }

        private static IEnumerable<string> SplitTopLevel(string text, char separator)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == separator && depth == 0)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return text.Substring(start);
        }

        /// <summary>
        /// Jet's Text driver: each [Text;DATABASE=dir;FMT=Delimited].[file] is loaded into a
        /// temporary table for the statement; the file's first line names the columns.
        /// </summary>
        private int WithTextSources(string sql, Func<string, int> run)
        {
            List<string> loaded = new List<string>();
            try
            {
                foreach (Match m in textSource.Matches(sql))
                {
                    string name = "[text_" + loaded.Count + "_" + Guid.NewGuid().ToString("N") + "]";
                    LoadText(m.Groups["dir"].Value + "/" + m.Groups["file"].Value, name);
                    loaded.Add(name);
                    sql = sql.Replace(m.Value, "temp." + name);
                }
                return run(sql);
            }
            finally
            {
                foreach (string name in loaded)
                    Odbc("drop table temp." + name, false).ExecuteNonQuery();
            }
        }

        private void LoadText(string file, string table)
        {
            string[] lines = File.ReadAllLines(file.Replace('\\', '/'), Encoding.GetEncoding("ISO-8859-2"));
            List<string> columns = SplitCsv(lines[0]);
            Odbc("CREATE TEMP TABLE " + table + " (" + string.Join(",", columns.Select(c => "[" + c + "]")) + ")", false).ExecuteNonQuery();
            string insert = "INSERT INTO temp." + table + " VALUES (" + string.Join(",", columns.Select(c => "?")) + ")";
            foreach (string line in lines.Skip(1).Where(l => l != ""))
            {
                OdbcCommand command = Connection.Odbc.CreateCommand();
                command.CommandText = insert;
                List<string> values = SplitCsv(line);
                for (int i = 0; i < columns.Count; i++)
                    command.Parameters.AddWithValue("@p" + i, i < values.Count ? values[i] : "");
                command.ExecuteNonQuery();
            }
        }

        private static List<string> SplitCsv(string line)
        {
            List<string> values = new List<string>();
            StringBuilder value = new StringBuilder();
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else value.Append(c);
            }
            values.Add(value.ToString());
            return values;
        }

        /// <summary>
        /// Jet's dBase IV driver: the rows of the select are appended to the .dbf file, whose own
        /// fields take the values in column order.
        /// </summary>
        private int AppendToDbf(string file, string select)
        {
            file = file.Replace('\\', '/');
            Encoding encoding = Encoding.GetEncoding("windows-1250");
            List<DbfField> fields = new List<DbfField>();
            List<object[]> records = new List<object[]>();
            using (DbfReader reader = new DbfReader(file, encoding))
            {
                foreach (DbfField field in reader.Fields)
                    fields.Add(field);
                while (reader.Read())
                    records.Add(reader.Fields.GetValues());
            }
            DataTable rows = new OleDbCommand(select, Connection).Query();
            foreach (DataRow row in rows.Rows)
                records.Add(fields.Select((f, i) => i < row.ItemArray.Length && row[i] != DBNull.Value ? Convert.ToString(row[i], CultureInfo.InvariantCulture) : null).ToArray<object>());
            using (DbfWriter writer = new DbfWriter(file, fields, encoding))
                foreach (object[] record in records)
                {
                    writer.Fields.SetValues(record);
                    writer.Write();
                }
            return rows.Rows.Count;
        }

        /// <summary>
        /// "SELECT * FROM [Sheet$B1:F50]": that cell range of that sheet, its first row the column
        /// names (HDR=Yes); an empty cell reads as DBNull.
        /// </summary>
        private DataTable ReadSheet()
        {
            Match range = sheetRange.Match(CommandText);
            int c1 = ColumnIndex(range.Groups["c1"].Value), c2 = ColumnIndex(range.Groups["c2"].Value);
            int r1 = int.Parse(range.Groups["r1"].Value), r2 = int.Parse(range.Groups["r2"].Value);
            DataTable table = new DataTable();
            using (Stream stream = File.OpenRead(Connection.DataSource))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateBinaryReader(stream))
            {
                while (reader.Name != range.Groups["sheet"].Value)
                    if (!reader.NextResult())
                        throw new OleDbException("Nie znaleziono arkusza '" + range.Groups["sheet"].Value + "'.");
                for (int row = 1; row <= r2 && reader.Read(); row++)
                {
                    if (row < r1)
                        continue;
                    object[] values = new object[c2 - c1 + 1];
                    for (int c = c1; c <= c2; c++)
                        values[c - c1] = c < reader.FieldCount && reader.GetValue(c) != null ? reader.GetValue(c) : DBNull.Value;
                    if (row == r1)
                        for (int c = 0; c < values.Length; c++)
                            table.Columns.Add(UniqueName(table, values[c] == DBNull.Value ? "F" + (c + 1) : values[c].ToString()), typeof(object));
                    else
                        table.Rows.Add(values);
                }
            }
            return table;
        }

        private static int ColumnIndex(string letters)
        {
            int index = 0;
            foreach (char c in letters.ToUpperInvariant())
                index = index * 26 + c - 'A' + 1;
            return index - 1;
        }

        private static string UniqueName(DataTable table, string name)
        {
            string unique = name;
            for (int i = 1; table.Columns.Contains(unique); i++)
                unique = name + i;
            return unique;
        }
    }

    /// <summary>
    /// The rows of one query, read before the reader is handed out.
    /// </summary>
    public class OleDbDataReader : DbDataReader
    {
        private readonly DataTableReader rows;

        internal OleDbDataReader(DataTable table)
        {
            rows = table.CreateDataReader();
        }

        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return rows.FieldCount; } }
        public override bool HasRows { get { return rows.HasRows; } }
        public override bool IsClosed { get { return rows.IsClosed; } }
        public override int RecordsAffected { get { return -1; } }
        public override object this[int ordinal] { get { return rows[ordinal]; } }
        public override object this[string name] { get { return rows[name]; } }
        public override void Close() { rows.Close(); }
        public override DataTable GetSchemaTable() { return rows.GetSchemaTable(); }
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(rows.GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(rows.GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return rows.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return Convert.ToChar(rows.GetValue(ordinal)); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return rows.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return rows.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(rows.GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(rows.GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(rows.GetValue(ordinal)); }
        public override IEnumerator GetEnumerator() { return rows.GetEnumerator(); }
        public override Type GetFieldType(int ordinal) { return rows.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(rows.GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return rows.GetGuid(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(rows.GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(rows.GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(rows.GetValue(ordinal)); }
        public override string GetName(int ordinal) { return rows.GetName(ordinal); }
        public override int GetOrdinal(string name) { return rows.GetOrdinal(name); }
        public override string GetString(int ordinal) { return (string)rows.GetValue(ordinal); }
        public override object GetValue(int ordinal) { return rows.GetValue(ordinal); }
        public override int GetValues(object[] values) { return rows.GetValues(values); }
        public override bool IsDBNull(int ordinal) { return rows.IsDBNull(ordinal); }
        public override bool NextResult() { return false; }
        public override bool Read() { return rows.Read(); }
    }
}
