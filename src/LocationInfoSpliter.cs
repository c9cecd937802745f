/*
 * Splits a location code into four levels, WOJ, POW, GM and OBR_EW, and finds a name for each. WOJ
 * and POW names come from dictionary tables through a single OleDb command that all instances
 * share and that the static constructor opens once. GM names come from the TER dictionary. OBR_EW
 * names come from a G5OBR table, a second dictionary or the code itself. The results are read back
 * as a tail name, a tooltip text, or a column list and quoted values for SQL.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data.OleDb;

namespace SwdeFileModule
{
    public class LocationInfoSpliter
    {
        public string WOJ_KOD;
        public string POW_KOD;
        public string GM_KOD;
        public string OBR_EW_KOD;

        public string WOJ_NAME;
        public string POW_NAME;
        public string GM_NAME;
        public string OBR_EW_NAME;

        /// <summary>
        /// Shared by every instance; each query clears and refills its parameters before running.
        /// </summary>
        static OleDbCommand command;
        public static TERYT TER;

        static LocationInfoSpliter()
        {
            OleDbConnection adm = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" +    General.GeneralDirectory +"slowniki\\ADMINISTRACJA.mdb");
            adm.Open();
            command = adm.CreateCommand();
            TER = new TERYT(General.GeneralDirectory);
        }

        public LocationInfoSpliter(string valueToSplit)
        {
            try
            {
                // An empty value leaves every field null. Example: "141201_2.0005" gives WOJ "14",
                // POW "12", GM "01" and OBR_EW "0005". GM needs more than six characters and
                // OBR_EW more than twelve. A value shorter than four makes Substring throw, and
                // the error is reported.
                if (valueToSplit == "") return;
                WOJ_KOD = valueToSplit.Substring(0, 2);
                POW_KOD = valueToSplit.Substring(2, 2);
                if (valueToSplit.Length > 6)
                    GM_KOD = valueToSplit.Substring(4, 2);
                if (valueToSplit.Length > 12)
                    OBR_EW_KOD = valueToSplit.Substring(9, 4);

                command.CommandText = "select [wojewodztwo_nazwa] from [CD_ADRES_WOJEWODZTWO] where [wojewodztwo_cd]=?";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@woj", WOJ_KOD ?? "");
                // The readers are closed also when a code is missing and GetString throws.
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    WOJ_NAME = reader.GetString(0);
                }

                // OleDb binds '?' markers by position, so the parameters are added in the order
                // they appear in the query.
                command.CommandText = "select [powiat_nazwa] from [CD_ADRES_POWIAT] where [wojewodztwo_cd]=? and [powiat_cd]=?";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@woj", WOJ_KOD ?? "");
                command.Parameters.AddWithValue("@pow", POW_KOD ?? "");

                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    POW_NAME = reader.GetString(0);
                }

                GM_NAME = TER.GetValue(WOJ_KOD, POW_KOD, GM_KOD);

                // This constructor does no precinct lookup: the name is the code itself.
                OBR_EW_NAME = OBR_EW_KOD;
            }
            catch(Exception e)
            {
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
            }

        }

        /// <summary>
        /// Takes one code per level, and only the levels given are resolved; with no arguments
        /// WOJ_KOD is set to "Nieznane" and no names are set. Unlike the string constructor, lookup
        /// failures are not caught here and reach the caller.
        /// </summary>
        public LocationInfoSpliter(bool it,BaseProjection bp, params string[] ters)
        {
            if (ters.Length == 0)WOJ_KOD = "Nieznane";
            if (ters.Length > 0)
            {
                WOJ_KOD = ters[0];
                command.CommandText = "select [wojewodztwo_nazwa] from [CD_ADRES_WOJEWODZTWO] where [wojewodztwo_cd]=?";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@woj", WOJ_KOD ?? "");
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    // Read is not checked, so a code missing from the dictionary makes GetString
                    // throw; the reader is closed all the same.
                    reader.Read();
                    WOJ_NAME = reader.GetString(0);
                }
            }

            if (ters.Length > 1)
            {
                POW_KOD = ters[1];
                command.CommandText = "select [powiat_nazwa] from [CD_ADRES_POWIAT] where [wojewodztwo_cd]=? and [powiat_cd]=?";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@woj", WOJ_KOD ?? "");
                command.Parameters.AddWithValue("@pow", POW_KOD ?? "");

                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    POW_NAME = reader.GetString(0);
                }

            }

            if (ters.Length > 2)
            {
                GM_KOD = ters[2];
                GM_NAME = TER.GetValue(WOJ_KOD, POW_KOD, GM_KOD);
            }

            if (ters.Length > 3)
            {
                OBR_EW_KOD = ters[3];

                OBR_EW_NAME = "";
                // The name is read from G5OBR only when its mirror has both G5NAZ and G5NRO. Jet's
                // Mid is 1-based: characters 1 to 6 of G5NRO must equal WOJ+POW+GM, and the part
                // from character 10 on must equal the precinct code, so "141201_2.0005" matches
                // 14, 12, 01 and 0005.
                if (bp.MirrorCollection.ContainsKey("G5OBR"))
                    if (bp.MirrorCollection["G5OBR"].InMemoryTableType.FieldAttributes.ContainsKey("G5NAZ") && bp.MirrorCollection["G5OBR"].InMemoryTableType.FieldAttributes.ContainsKey("G5NRO"))
                    {
                        bp.Command.CommandText = "select [G5NAZ] from [G5OBR] where mid([G5NRO],1,6)=? and mid([G5NRO],10,63)=?";
                        bp.Command.Parameters.Clear();
                        bp.Command.Parameters.AddWithValue("@gm", WOJ_KOD + POW_KOD + GM_KOD);
                        bp.Command.Parameters.AddWithValue("@obr", OBR_EW_KOD ?? "");
                        OleDbDataReader reader = bp.Command.ExecuteReader();
                        if (reader.Read())
                            OBR_EW_NAME = reader.GetValue(0).ToString();
                        reader.Close();
                        bp.Command.Parameters.Clear();
                    }

                // Fallback order: G5OBR, then ObrebyDictionary, then the code itself when the
                // dictionary gives null or an empty string.
                if (OBR_EW_NAME == "")
                {
                    OBR_EW_NAME = TableType.ObrebyDictionary.GetValue(WOJ_KOD, POW_KOD, GM_KOD, OBR_EW_KOD);

                    if (OBR_EW_NAME == "" || OBR_EW_NAME == null)
                    {
                        OBR_EW_NAME = OBR_EW_KOD;
                    }
                }
            }

        }

        /// <summary>
        /// Returns the most specific name that is set, checking OBR_EW, then GM, then POW, then
        /// WOJ.
        /// </summary>
        public string GetTail()
        {
            if (OBR_EW_NAME != null) return OBR_EW_NAME;
            else if (GM_NAME != null) return GM_NAME;
            else if (POW_NAME != null) return POW_NAME;
            else return WOJ_NAME;
        }

        public string GetToolTipInfo()
        {
            return "Województwo: " + WOJ_NAME + "(" + WOJ_KOD + ")"
                + "\r\nPowiat: " + POW_NAME + "(" + POW_KOD + ")"
                + "\r\nGmina: " + GM_NAME + "(" + GM_KOD + ")"
                + "\r\nObręb ewidencyjny: " + OBR_EW_NAME + "(" + OBR_EW_KOD + ")" + "\r\n";
        }

        public static string GetAldterSqlText(string table)
        {

            // Column order here matches GetDefValue and GetValues, which pair column names with
            // values.
            return "alter table [" + table + "] add [WOJ_KOD] varchar(2), [POW_KOD] varchar(2), [GM_KOD] varchar(2), [OBR_EW_KOD] varchar(4), [WOJ_NAME] varchar(20), [POW_NAME] varchar(30), [GM_NAME] varchar(25), [OBR_EW_NAME] varchar(30)";
        }

        public static string GetDefValue()
        {
            return "[WOJ_KOD], [POW_KOD], [GM_KOD], [OBR_EW_KOD], [WOJ_NAME], [POW_NAME], [GM_NAME], [OBR_EW_NAME]";
        }

        public string GetValues()
        {
            // Single quotes inside a value are doubled. A null field becomes an empty string in
            // the concatenation, so it is stored as '' and not NULL.
            return "'" + Quote(WOJ_KOD) + "','" + Quote(POW_KOD) + "','" + Quote(GM_KOD) + "', '" + Quote(OBR_EW_KOD) + "','" + Quote(WOJ_NAME) + "','" + Quote(POW_NAME) + "','" + Quote(GM_NAME) + "', '" + Quote(OBR_EW_NAME) + "'";
        }

        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
