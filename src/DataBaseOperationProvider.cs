/*
 * Builds a working Jet database from an SWDE text file and writes SWDE files back out of it.
 * CreateFullDataBase copies the source file and a template .mdb into a target folder, parses table
 * patterns and creates the tables over OLE DB. It then streams parsed rows in over an exclusive
 * ODBC connection, switching back to OLE DB whenever a table or column must be created, and
 * compacts the file every 100000 rows and again at the end. Per-name inserters in static state are
 * created before rows are parsed and bulk-flushed after them. SaveToSwde copies a source SWDE file
 * line by line, rewriting header records, keeping only the records the classifier accepts and
 * masking values in demo mode.
 */
namespace SwdeFileModule
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Data.OleDb;
    using System.IO;
    using System.Text;

    public class DataBaseOperationProvider
    {
        public static bool dropADR_ZMN_DOK = true;

        /// <summary>
        /// Text written in demo mode in place of masked values; it is cut to the column's declared
        /// length when it is longer.
        /// </summary>
        private static string WERSJA_DEMONSTRACYJNA = "WERSJA DEMONSTRACYJNA - wpis usunięto";
        /// <summary>
        /// Inserters keyed by object name; SortedList keeps its values in key order, so BulkInsert
        /// flushes them sorted by name. The list is null before CreateNewInserters and after
        /// DestroyInserters, and any access then throws.
        /// </summary>
        private static SortedList<string, FileDataBaseInserter> inserters;
        /// <summary>
        /// Folder handed to every inserter that AddInserter creates; set by CreateNewInserters.
        /// </summary>
        private static string directory;

        /// <summary>
        /// Must run before AddInserter, GetInserter or BulkInsert; it replaces any previous set
        /// without flushing it.
        /// </summary>
        public static void CreateNewInserters(string dir)
        {
            directory = dir;
            inserters = new SortedList<string, FileDataBaseInserter>();
        }

        /// <summary>
        /// After this, every inserter call throws until CreateNewInserters runs again.
        /// </summary>
        public static void DestroyInserters()
        {
            inserters.Clear();
            inserters = null;
        }

        public static void BulkInsert(OleDbCommand command)
        {
            // Every inserter gets the same command; an exception from one stops the inserters
            // after it in key order.
            foreach (FileDataBaseInserter inserter in inserters.Values)
            {
                inserter.BulkInsertAndCleanUp(command);
            }
        }

        public static void AddInserter(string objectName, string fields)
        {
            FileDataBaseInserter inserter = new FileDataBaseInserter(directory, objectName, fields);
            // SortedList.Add throws ArgumentException when objectName is already registered.
            inserters.Add(objectName, inserter);
        }

        public static FileDataBaseInserter GetInserter(string objectName)
        {
            // Throws KeyNotFoundException for a name that was never added.
            return inserters[objectName];
        }

        /// <summary>
        /// Returns the populated OutBase, or null after logging and showing any error that escapes
        /// the per-row handling. destinateDirectory is joined directly to file names, so it needs a
        /// trailing separator, and File.Copy throws if plik.swd or baza.mdb already exist there.
        /// </summary>
        public OutBase CreateFullDataBase(string destinateDirectory, string swdeSourceFile)
        {
            OleDbConnection connection = null;
            OdbcConnection odbcConnection = null;
            try
            {
                File.Copy(swdeSourceFile, destinateDirectory + @"plik.swd");
                File.Copy(General.GeneralDirectory + @"slowniki\baza.mdb", destinateDirectory + "baza.mdb");

                connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source="
                    + destinateDirectory + @"baza.mdb");
                connection.Open();
               
                OleDbCommand command = connection.CreateCommand();

                // The inserters must exist before rows are parsed; they are flushed into the
                // database after the row loop.
                CreateNewInserters(destinateDirectory);

                TableCreatorTemplate template = new TableCreatorTemplate();
                SwdeFile swdeReader = new SwdeFile(swdeSourceFile, new DelimiterSwde2_0());

                // The shared SOSection command points at the OLE DB command while patterns are
                // parsed and tables created, and is switched to the ODBC command before rows are
                // parsed.
                SOSection.CurrentComand = new CommandAdapter(command);
                SwdeParser parser = new SwdeParser(swdeReader);

                SwdeTablePatterns tablePatterns = parser.ParsePatterns();
                // The identification columns are added to every table type before CreateTablesOn
                // runs, so each created table contains them.
                AddIdentificationFields(tablePatterns, template);
                GroupsClass groups = new GroupsClass(General.GeneralDirectory + @"slowniki\slownik_wartosci_pol.xls");

                // Value groups are keyed by table name concatenated with attribute name, so table
                // A with attribute B looks up key AB; a field with a matching key gets that group
                // attached.
                SortedList<String, AttributeValueGrouped> values = groups.GetGroups();
                foreach (KeyValuePair<string, TableType> pair in tablePatterns.MTableTypesCollection)
                {
                    foreach (KeyValuePair<string, FieldAttribute> attrP in pair.Value.FieldAttributes)
                    {
                        if (values.ContainsKey(pair.Value.Name + attrP.Value.MAttribute.Name))
                            attrP.Value.MGrouped = values[pair.Value.Name + attrP.Value.MAttribute.Name];
                    }
                }

                int counter = 0;

                

                // Creates one table per parsed type on the OLE DB connection; the returned
                // collection maps type names to their mirrors and grows below as new types appear
                // among the rows.
                BaseMirrorTableTypeCollection mirorCollection = tablePatterns.CreateTablesOn(connection, template);

                OutBase outBase = new OutBase();
                outBase.Mirrors = mirorCollection;
                // The header keeps all text before the SO section, followed by a rebuilt SO; line.
                outBase.Header = swdeReader.GetUntilSO() + "SO;\r\n";
                // The OLE DB connection closes before ODBC opens with Exclusive=1, which needs no
                // other connection on the file; the code below keeps both from being open at once.
                connection.Close();

                odbcConnection 
                    = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Database=" + destinateDirectory + "baza.mdb" + ";Exclusive=1;");
                odbcConnection.Open();
                OdbcCommand odbcCommand = odbcConnection.CreateCommand();
                SOSection.CurrentComand = new CommandAdapter(odbcCommand);

                // ParseRows yields rows one at a time; null rows are skipped and not counted.
                foreach (TableRow row in parser.ParseRows(mirorCollection, template, destinateDirectory))
                {
                    try
                    {
                        if (row == null)
                            continue;

                        counter++;

                        // Every 100000 counted rows both connections close, the file is compacted
                        // into baza_c.mdb and copied back over baza.mdb, and the counter restarts
                        // at 0, so compaction follows rows 100000, 200000 and so on. The new OLE
                        // DB connection is left closed; the branches below open it when needed.
                        if (counter == 100000)
                        {
                            odbcConnection.Close();
                            String connectionString =
                                "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + destinateDirectory + "baza.mdb" + ";";

                            command.Cancel();
                            connection.Close();
                            String connectionStringTo =
                            "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + destinateDirectory + "baza_c.mdb" + ";";

                            JRO.JetEngineClass jetEngineClass = new JRO.JetEngineClass();
                            jetEngineClass.CompactDatabase(
                                       connectionString, connectionStringTo);
                            File.Delete(destinateDirectory + "baza.mdb");
                            File.Copy(destinateDirectory + "baza_c.mdb", destinateDirectory + "baza.mdb");
                            File.Delete(destinateDirectory + "baza_c.mdb");

                            connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + destinateDirectory + "baza.mdb" + ";");
                            command = connection.CreateCommand();

                            counter = 0;
                            GC.Collect();
                            odbcConnection.Open();
                        }
                        // Creating a table or adding columns needs the OLE DB connection, so ODBC
                        // closes, OLE DB opens for the change, and the order is then reversed.
                        // Clearing NewTable keeps the table from being created twice.
                        if (row.NewTable)
                        {
                            odbcConnection.Close();
                            connection.Open();
                            mirorCollection.Add(row.MTableType.Name, row.MTableType.CreateTableOn(connection, template));
                            row.NewTable = false;
                            connection.Close();
                            odbcConnection.Open();
                        }
                        else if (row.NewFields)
                        {
                            odbcConnection.Close();
                            connection.Open();
                            // A failure to add fields is logged, but the row is still inserted
                            // below.
                            try
                            {
                                row.MTableType.AddNewFields(connection, mirorCollection[row.MTableType.Name], template);
                            }
                            catch (Exception e)
                            {
                                ErrorContainer.ReportError("(" + swdeReader.LastLine + ")" + e.Message + " : " + e.StackTrace);
                            }
                            connection.Close();
                            odbcConnection.Open();
                        }

                        // Each non-null row is inserted through the ODBC command into the mirror
                        // of its type.
                        row.Insert(odbcCommand, mirorCollection[row.MTableType.Name], template);
                    }
                    catch (Exception e)
                    {
                        // An error on one row is logged together with the reader's last line, and
                        // parsing goes on with the next row.
                        ErrorContainer.ReportError("(" + swdeReader.LastLine + ")" + e.Message + " : " + e.StackTrace);
                    }
                }
                // Row parsing is done: ODBC and the source handle close, and OLE DB reopens for
                // the bulk load.
                odbcConnection.Close();
                swdeReader.Handle.Close();
                connection.Open();
                try
                {
                    // A bulk-load error is logged but does not stop the final compaction.
                    BulkInsert(connection.CreateCommand());
                }
                catch (Exception e)
                {
                    ErrorContainer.ReportError("(" + swdeReader.LastLine + ")" + e.Message + " : " + e.StackTrace);
                }
                DestroyInserters();
                odbcConnection.Close();
                // SOSection is pointed back at the OLE DB command once the ODBC work is finished.
                SOSection.CurrentComand = new CommandAdapter(command);

                String connectionString2 =
                                "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + destinateDirectory + "baza.mdb" + ";";

                command.Cancel();
                connection.Close();


                String connectionStringTo2 =
                "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + destinateDirectory + "baza_c.mdb" + ";";

                // The final compaction uses the same compact, delete and copy-back steps as the
                // periodic one.
                JRO.JetEngineClass jetEngineClass2 = new JRO.JetEngineClass();
                jetEngineClass2.CompactDatabase(
                           connectionString2, connectionStringTo2);

                File.Delete(destinateDirectory + "baza.mdb");
                File.Copy(destinateDirectory + "baza_c.mdb", destinateDirectory + "baza.mdb");
                File.Delete(destinateDirectory + "baza_c.mdb");
                GC.Collect();
                return outBase;
            }
            catch (Exception e)
            {
                // An error that escapes closes whichever connections exist, is logged and shown in
                // a message box, and the method returns null.
                if (odbcConnection != null) odbcConnection.Close();
                if (connection != null) connection.Close();
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
                System.Windows.Forms.MessageBox.Show(e.Message + ":::" + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// True only for '0' through '9', the character codes strictly between '/' and ':'.
        /// </summary>
        private static bool isDigit(char ch)
        {
            return ch > '/' && ch < ':';
        }

        /// <summary>
        /// Matches lines of at least three characters that start with SO, so "SO;" matches but "SO"
        /// does not.
        /// </summary>
        private static bool _isSO(string s)
        {
            if (s.Length > 2)
                if (s[0] == 'S')
                    if (s[1] == 'O')
                        return true;
            return false;
        }

        /// <summary>
        /// Same length rule as _isSO, for lines starting with SN.
        /// </summary>
        private static bool _isSN(string s)
        {
            if (s.Length > 2)
                if (s[0] == 'S')
                    if (s[1] == 'N')
                        return true;
            return false;
        }

        /// <summary>
        /// Writes swdeFileName in ISO-8859-2, overwriting it, from the lines of sourceSwde. It
        /// writes the header lines up to and including the SO line, then every record the
        /// classifier accepts, until an SWDEX or SXC line ends the output. Errors are logged and
        /// rethrown, and both files are closed in every case.
        /// </summary>
        public static void SaveToSwde(string swdeFileName, string sourceSwde, BaseProjection bp, RecordsClassifier recordsClassifier)
        {
            TextWriter tw = null;
            TextReader tr = null;
            try
            {
                string mainDir = bp.MainDir;
                if (mainDir[mainDir.Length - 1] + "" != @"\")
                    mainDir = mainDir + @"\";
                OutBase outBases = bp.MOutBase;
            

                tw = new StreamWriter(swdeFileName, false, Encoding.GetEncoding("ISO-8859-2"));
                TableCreatorTemplate template = new TableCreatorTemplate();

                tr =
                   new StreamReader(sourceSwde, Encoding.GetEncoding("ISO-8859-2"));

                // str is the trimmed line used for the tests, and str2 keeps the line as read so
                // that unchanged lines are written exactly.
                String str = "";
                String str2 = "";
                bool hasNS = false;
                bool isZN = false;
                bool isZR = false;
                if (_isSN(str))
                {
                    hasNS = true;
                }
                // The test runs before each read, so the SO line itself is written by the last
                // pass of this loop.
                while (!_isSO(str))
                {
                    str = (str2 = tr.ReadLine()).Trim();
                    if (_isSN(str))
                    {
                        hasNS = true;
                    }
                    // Both the NS,ZN and the NS, ZN forms are replaced by this program's own NS,ZN
                    // line; NS,ZR lines are replaced in the same way with the program version.
                    if (str.Length > 5)
                        if (str.Substring(0, 5) == "NS,ZN" || str.Substring(0, 6) == "NS, ZN")
                        {
                            tw.Write("NS,ZN,TALLEZA Konfigurator SWDE;\r\n");
                            isZN = true;
                            continue;
                        }
                    if (str.Length > 5)
                        if (str.Substring(0, 5) == "NS,ZR" || str.Substring(0, 6) == "NS, ZR")
                        {
                            tw.Write("NS,ZR," + General.PROGRAM_Version + ";\r\n");
                            isZR = true;
                            continue;
                        }
                    // At an SX line that follows an SN line, any NS,ZN or NS,ZR line not yet
                    // written is added before SX; the isZN and isZR flags keep each from being
                    // written twice.
                    if (str.Length > 2)
                        if (str.Substring(0, 2) == "SX")
                            if (hasNS)
                            {
                                hasNS = false;
                                if (!isZN)
                                {
                                    isZN = true;
                                    tw.Write("NS,ZN,TALLEZA Konfigurator SWDE;\r\n");
                                }
                                if (!isZR)
                                {
                                    isZR = true;
                                    tw.Write("NS,ZR," + General.PROGRAM_Version + ";\r\n");

                                }
                                tw.Write("SX;\r\n");
                                continue;
                            }
                    // All other header lines are copied as read.
                    tw.Write(str2 + "\r\n");
                }

                bool hasSlownikCheck = false;
                Dictionary<string, Attribute> slowniki = new Dictionary<string, Attribute>();
                // From here on, every write starts with \r\n, so each line is ended by the next
                // write rather than by its own.
                tw.Write("C; Sekcja przetworzona przez program Konfigurator Swde autorstwa firmy TALLEZA");

                // Each pass of the outer loop handles one record. The inner loop copies lines
                // through until a record start (RO, RC, RL, RP or RD followed by a comma) or an
                // SWD or SXC line; lines shorter than three characters are copied as they are.
                while (true)
                {
                    while (true)
                    {
                        str = str2 = tr.ReadLine().Trim();
                        if (str.Length < 3)
                        {
                            tw.Write("\r\n" + str);
                            continue;
                        }

                        str = str.Substring(0, 3);
                        if (str == "RO," || str == "RC," || str == "RL," || str == "RP," || str == "RD," || str == "SWD" || str == "SXC")
                        {
                            break;
                        }
                        else
                        {
                            tw.Write("\r\n" + str2);
                        }
                    }
                    // SXC ends the output with SX; and SWDEX;, while SWD ends it with SWDEX;
                    // alone.
                    if (str == "SXC")
                    {
                        tw.Write("\r\nSX;");
                        tw.Write("\r\nSWDEX;");
                        break;
                    }
                    if (str == "SWD")
                    {
                        tw.Write("\r\nSWDEX;");
                        break;
                    }

                    RecordHeader header = new RecordHeader();
                    try
                    {
                        // The header is the part before the first ';', split on commas:
                        // "A,B,C,D,E,F;x" gives MBaseType A, Code B, Type C, ID D, IDR E and
                        // ST_OBJ F. With fewer fields the remaining ones stay unset and the
                        // exception is ignored.
                        string[] fields = str2.Split(';')[0].Split(',');
                        header.MBaseType = fields[0];
                        header.Code = fields[1];
                        header.Type = fields[2];
                        header.ID = fields[3];
                        header.IDR = fields[4];
                        header.ST_OBJ = fields[5];
                    }
                    catch (Exception e)
                    {
                    }
                    // Accepted records are copied through, and all others are skipped.
                    if (recordsClassifier.IsQualifiedForExporting(header))
                    {
                        try
                        {
                            // In demo mode the record's header line gets a demo note appended.
                            if (General.IsDemo())
                            {
                                if (str2.PadRight(1) == ";")
                                    tw.Write("\r\n" + str2 + "WERSJA DEMONSTRACYJNA - Konfigurator SWDE - Talleza");
                                else
                                    tw.Write("\r\n" + str2 + "; WERSJA DEMONSTRACYJNA - Konfigurator SWDE - Talleza");
                            }
                            else
                                tw.Write("\r\n" + str2);

                            str2 = tr.ReadLine().Trim();
                            if (General.IsDemo())
                            {
                                // slowniki caches, per record type, the column to mask: the first
                                // Varchar attribute that is not _ID or _IDR, is longer than three
                                // characters and does not start with G5ID. A null entry records
                                // that the type was checked and has no such column, so the
                                // attribute scan runs once per type.
                                hasSlownikCheck = false;
                                if (slowniki.ContainsKey(header.Type))
                                {
                                    if (slowniki[header.Type] != null)
                                        hasSlownikCheck = true;
                                }
                                else
                                {
                                    foreach (FieldAttribute attr in bp.MirrorCollection[header.Type].InMemoryTableType.FieldAttributes.Values)
                                    {
                                        if (attr.MAttribute.Name == "_ID")
                                            continue;
                                        if (attr.MAttribute.Name == "_IDR")
                                            continue;
                                        if (attr.MAttribute.Name.Length <= 3 || attr.MAttribute.Name.Substring(0, 4) == "G5ID")
                                            continue;

                                        if (attr.MAttribute.MAttributeType == AttributeType.Varchar)
                                        {
                                            slowniki.Add(header.Type, attr.MAttribute);
                                            hasSlownikCheck = true;
                                            break;
                                        }
                                    }
                                }

                                if (!slowniki.ContainsKey(header.Type))
                                    slowniki.Add(header.Type, null);
                            }
                            if (General.IsDemo())
                            {
                                // Body lines run until a line starting with X. If a line's second
                                // field names the masked column and its fourth field is empty or
                                // starts with a non-digit, that value is replaced by
                                // WERSJA_DEMONSTRACYJNA cut to the column length; with a length of
                                // 10, only its first 10 characters are written. Other lines are
                                // copied unchanged.
                                while (!str2.StartsWith("X"))
                                {
                                    if (hasSlownikCheck)
                                    {
                                        string[] strTab = str2.Split(',');
                                        if (strTab.Length > 2 && strTab[1] == slowniki[header.Type].Name)
                                            if ((strTab.Length > 3 && strTab[3].Length > 0 && !isDigit(strTab[3][0])) || strTab[3].Length == 0)
                                            {
                                                if (WERSJA_DEMONSTRACYJNA.Length > slowniki[header.Type].Length)
                                                    tw.Write("\r\n" + strTab[0] + "," + strTab[1] + "," + strTab[2] + "," + WERSJA_DEMONSTRACYJNA.Substring(0, slowniki[header.Type].Length));
                                                else

                                                    tw.Write("\r\n" + strTab[0] + "," + strTab[1] + "," + strTab[2] + "," + WERSJA_DEMONSTRACYJNA);


                                            }
                                            else
                                                tw.Write("\r\n" + str2);
                                        else
                                            tw.Write("\r\n" + str2);

                                    }
                                    else
                                        tw.Write("\r\n" + str2);

                                    str2 = tr.ReadLine().Trim();
                                }
                            }
                            else
                                while (!str2.StartsWith("X"))
                                {
                                    tw.Write("\r\n" + str2);
                                    str2 = tr.ReadLine().Trim();
                                }
                            // The X line that ended the body is not copied; X; is written in its
                            // place.
                            tw.Write("\r\nX;");
                        }
                        catch (Exception e)
                        {

                        }
                    }
                    else
                    {
                        try
                        {
                            // Skips lines up to one starting with X; or XC. PadRight(2) keeps
                            // Substring valid on lines shorter than two characters, and the ending
                            // line is consumed without being written.
                            string str3 = str2.PadRight(2).Substring(0, 2);
                            while (str3 != "X;" && str3 != "XC")
                            {
                                str2 = tr.ReadLine().Trim();
                                str3 = str2.PadRight(2).Substring(0, 2);
                            }
                        }
                        catch
                        { }
                    }
                }



                // Reached only after an SWDEX or SXC line breaks the record loop.
                tw.Flush();

            }
            catch (Exception e)
            {
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
                throw;
            }
            finally
            {
                if (tw != null) tw.Close();
                if (tr != null) tr.Close();
            }
        }

        /// <summary>
        /// Adds four Varchar columns, named by the template, to every table type: ID and IDR with
        /// length 60, and code and ST_OBJ with length 2. None of them is marked as a primary key.
        /// </summary>
        private static void AddIdentificationFields(SwdeTablePatterns tablePatterns, TableCreatorTemplate template)
        {
            foreach (KeyValuePair<string, TableType> pair in tablePatterns.MTableTypesCollection)
            {
                FieldAttribute fieldAttribute = new FieldAttribute();
                fieldAttribute.MAttribute = new Attribute();
                fieldAttribute.MAttribute.MAttributeType = AttributeType.Varchar;
                fieldAttribute.MAttribute.Name = template.IDName;
                fieldAttribute.MAttribute.Length = 60;
                fieldAttribute.MAttribute.Comment = template.IDName;
                fieldAttribute.Indexed = false;
                fieldAttribute.PrimaryKey = false;
                pair.Value.FieldAttributes.Add(fieldAttribute.MAttribute.Name, fieldAttribute);

                fieldAttribute = new FieldAttribute();
                fieldAttribute.MAttribute = new Attribute();
                fieldAttribute.MAttribute.MAttributeType = AttributeType.Varchar;
                fieldAttribute.MAttribute.Name = template.IDRName;
                fieldAttribute.MAttribute.Length = 60;
                fieldAttribute.MAttribute.Comment = template.IDRName;
                fieldAttribute.PrimaryKey = false;
                fieldAttribute.Indexed = false;
                pair.Value.FieldAttributes.Add(fieldAttribute.MAttribute.Name, fieldAttribute);

                fieldAttribute = new FieldAttribute();
                fieldAttribute.MAttribute = new Attribute();
                fieldAttribute.MAttribute.MAttributeType = AttributeType.Varchar;
                fieldAttribute.MAttribute.Name = template.Code;
                fieldAttribute.MAttribute.Length = 2;
                fieldAttribute.MAttribute.Comment = template.Code;
                fieldAttribute.PrimaryKey = false;
                pair.Value.FieldAttributes.Add(fieldAttribute.MAttribute.Name, fieldAttribute);

                fieldAttribute = new FieldAttribute();
                fieldAttribute.MAttribute = new Attribute();
                fieldAttribute.MAttribute.MAttributeType = AttributeType.Varchar;
                fieldAttribute.MAttribute.Name = template.ST_OBJName;
                fieldAttribute.MAttribute.Length = 2;
                fieldAttribute.MAttribute.Comment = template.ST_OBJName;
                fieldAttribute.PrimaryKey = false;
                pair.Value.FieldAttributes.Add(fieldAttribute.MAttribute.Name, fieldAttribute);
            }
        }

    }
}
