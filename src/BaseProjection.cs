/*
 * Opens a project folder that holds a Jet database, baza.mdb, and its saved configuration, or
 * builds both from a SWDE file. It keeps one open OleDb connection and one command that the
 * filters share for their SQL. Folder paths are joined to file names by plain concatenation, so
 * the folder path must end with a directory separator. Both constructors also load three Excel
 * dictionaries from the slowniki folder under General.GeneralDirectory. Dispose, or the finalizer
 * when Dispose was not called, closes the connection and compacts the database once more.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using JRO;
using System.Data;
using System.IO;
namespace SwdeFileModule
{
    /// <summary>
    /// Zawiera strukturę która ma zastąpić BaseFilter.
    /// </summary>
    public class BaseProjection : IDisposable
    {
        /// <summary>
        /// Ścieżka folderu z plikami tymczasowymi.
        /// </summary>
        public string MainDir;


        /// <summary>
        /// Połączenie z bazą danych.
        /// </summary>
        OleDbConnection oledbConnection;


        /// <summary>
        /// Komenda bazadanowa.
        /// </summary>
        OleDbCommand command;

        /// <summary>
        /// konfiguracja otwartego SWDE-a filtrów,warstw i obrazów.
        /// </summary>
        public OutBase MOutBase;


        /// <summary>
        /// Słownik indeksowy oparty na SortedList
        /// </summary>
        public TableFieldDictionary MTableFieldDictionary;

        /// <summary>
        /// słownik powierzchni.
        /// </summary>
        public ExcelDictionary Areas;

        /// <summary>
        /// lista zdeklarwoanych grup
        /// </summary>
        public SortedList<string, AttributeValueGrouped> Groups;


        /// <summary>
        /// Konstruktor ładujący projekt na podstawie zawartości folderu.
        /// </summary>
        public BaseProjection(string dir)
        {
            // Everything from loading the configuration to reading the dictionaries runs under one
            // handler. Any failure is reported, the connection is closed if it was created, and
            // the constructor throws.
            try
            {


                // MainDir is set first because Dispose and the finalizer use it to locate
                // baza.mdb.
                MainDir = dir;





                Serializer ser = new Serializer();
                // Reads back the OutBase that the SWDE constructor wrote to konfiguracja.cfg;
                // MirrorCollection later returns its Mirrors.
                this.MOutBase = ser.DeSerializeObject(dir + "konfiguracja.cfg");


                #region Kompresja bazy przed użyciem.

                // Compacts baza.mdb into baza_c.mdb with the JRO engine, deletes the original,
                // copies the compacted file to the old name and deletes the copy. The connection
                // is opened only after this, so no handle is held on the file while it is
                // replaced.
                string destinationConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;  Data Source=" +
                 dir + "baza_c.mdb";
                JetEngineClass myJet = new JetEngineClass();

                myJet.CompactDatabase(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + dir +
                    "baza.mdb", destinationConnectionString);

                File.Delete(dir + "baza.mdb");
                File.Copy(dir + "baza_c.mdb", dir + "baza.mdb");
                File.Delete(dir + "baza_c.mdb");
                #endregion

                oledbConnection = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" +
                dir + "baza.mdb");
                oledbConnection.Open();
                Areas = new ExcelDictionary(General.GeneralDirectory + @"slowniki\slownik_powierzchni.xls");
                command = oledbConnection.CreateCommand();


                //usunięcie pozostałych tabel tymczasowych.
                DataTable Tables = oledbConnection.GetSchema("tables");
                // GetSchema("tables") returns one row per table, with the name in column 2 and the
                // type in column 3; only rows of type TABLE are examined, which leaves views and
                // system tables alone.
                for (int i = 0; i < Tables.Rows.Count; i++)
                    if (Tables.Rows[i][3].ToString() == "TABLE")
                    {
                        // Drops temporary tables left over from an earlier session, found by the
                        // Ultimate_Table or TempTableSWDE prefix. The name must have at least 14
                        // characters, so both Substring calls stay in range; a table named exactly
                        // TempTableSWDE (13 characters) is therefore not dropped.
                        if (Tables.Rows[i][2].ToString().Length > 13)
                            if (Tables.Rows[i][2].ToString().Substring(0, 14) == "Ultimate_Table" ||
                                Tables.Rows[i][2].ToString().Substring(0, 13) == "TempTableSWDE")
                            {
                                command.CommandText = "drop table [" + Tables.Rows[i][2] + "]";
                                command.ExecuteNonQuery();
                            }
                    }

                GroupsClass grupy = new GroupsClass(General.GeneralDirectory + @"slowniki\slownik_wartosci_pol.xls");
                // The groups and the table-and-field dictionary are read after the database work,
                // so a failure in them still goes through the handler below.
                Groups = grupy.GetGroups();
                MTableFieldDictionary = new TableFieldReader(General.GeneralDirectory + @"slowniki\slownik_tabel_i_pol.xls").GetTableFieldDictionary();

            }
            catch (Exception err)
            {
                // The message and stack trace go to ErrorContainer before it is closed. The new
                // exception keeps the same message and carries the original as its inner
                // exception.
                ErrorContainer.ReportError(err.Message + " : " + err.StackTrace);
                ErrorContainer.Close();
                if (oledbConnection != null) oledbConnection.Close();

                throw new Exception(err.Message, err);
            }

        }

        /// <summary>
        /// Closes the connection and compacts baza.mdb the same way the loading constructor does.
        /// Any exception is swallowed, including the one from a null connection, so Dispose does
        /// not throw. SuppressFinalize then stops the finalizer from compacting the file a second
        /// time.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The connection is closed before compaction so that baza.mdb can be deleted and
                // replaced.
                oledbConnection.Close();
                string destinationConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;  Data Source=" +
                 MainDir + "baza_c.mdb";
                JetEngineClass myJet = new JetEngineClass();

                myJet.CompactDatabase(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + MainDir +
                    "baza.mdb", destinationConnectionString);

                File.Delete(MainDir + "baza.mdb");
                File.Copy(MainDir + "baza_c.mdb", MainDir + "baza.mdb");
                File.Delete(MainDir + "baza_c.mdb");
            }
            catch 
            {
               
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was not called. It repeats the same close-and-compact steps and
        /// also swallows every exception.
        /// </summary>
        ~BaseProjection()
        {
            try
            {
                oledbConnection.Close();
                string destinationConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;  Data Source=" +
                 MainDir + "baza_c.mdb";
                JetEngineClass myJet = new JetEngineClass();

                myJet.CompactDatabase(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + MainDir +
                    "baza.mdb", destinationConnectionString);

                File.Delete(MainDir + "baza.mdb");
                File.Copy(MainDir + "baza_c.mdb", MainDir + "baza.mdb");
                File.Delete(MainDir + "baza_c.mdb");
            }
            catch 
            {
               
            }
        }

        /// <summary>
        /// tworzy bazę danych na podstawie pliku SWDE, tworzy odpowiednie filtry i warstwy w strukturze OutBase
        /// i zapisuje tę konfigurację w folderze projektu
        /// </summary>
        public BaseProjection(string dir, string swdeFile)
        {
            // Builds the database and its OutBase from the SWDE file, then saves the OutBase to
            // konfiguracja.cfg so the one-argument constructor can later reopen the project from
            // the folder alone. Unlike that constructor, it neither compacts the database nor
            // drops leftover temporary tables.
            try
            {
                OutBase fStructure = null;

                MainDir = dir;



                DataBaseOperationProvider dbOper = new DataBaseOperationProvider();
                fStructure = dbOper.CreateFullDataBase(dir, swdeFile);

                this.MOutBase = fStructure;
                Serializer ser = new Serializer();

                ser.SerializeObject(dir + "konfiguracja.cfg", fStructure);

                Areas = new ExcelDictionary(General.GeneralDirectory + @"slowniki\slownik_powierzchni.xls");

                GroupsClass grupy = new GroupsClass(General.GeneralDirectory + @"slowniki\slownik_wartosci_pol.xls");
                Groups = grupy.GetGroups();
                MTableFieldDictionary = new TableFieldReader(General.GeneralDirectory + @"slowniki\slownik_tabel_i_pol.xls").GetTableFieldDictionary();

                // The connection is opened last, after CreateFullDataBase has produced baza.mdb in
                // the folder.
                oledbConnection = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" +
                dir + "baza.mdb");
                oledbConnection.Open();
                command = oledbConnection.CreateCommand();

            }
            catch (Exception err)
            {
                // Reports the failure and rethrows it in the same way as the loading constructor.
                ErrorContainer.ReportError(err.Message + " : " + err.StackTrace);
                ErrorContainer.Close();

                throw new Exception(err.Message, err);
            }
        }
        public void SaveToNewSwde(string filePath, FilterNode bigFilter)
        {





        }



        public bool IsQualifiedForExporting(RecordHeader header)
        {

            return true;
        }


        /// <summary>
        /// Kolekcja warstw-tabel z bazy danych zsynchronizowanych z plikiem konfiguracji.
        /// </summary>
        public BaseMirrorTableTypeCollection MirrorCollection
        {
            get
            {
                // Filters look up a layer's mirror table by name here, as in
                // MirrorCollection[TableName]. It reads through to MOutBase, so a constructor must
                // have set MOutBase first.
                return MOutBase.Mirrors;
            }
        }

        public OleDbCommand Command
        {
            get
            {
                // One command is shared by every filter of the project. Each caller overwrites
                // CommandText just before executing, so only one query can be in flight on it at a
                // time.
                return command;
            }
        }

    }


}
