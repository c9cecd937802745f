/*
 * Holds one parsed record as attributes and relations and writes it out either as text in the
 * file's line format or as database rows. ID and IDR are derived in their setters from the table
 * type, and setting IDR also fills a static map shared by every row. GetSwdeText rebuilds the
 * header, attribute and relation lines. Insert builds one INSERT for the mirror table and routes
 * multi-valued or repeated attributes and relations to side tables through
 * DataBaseOperationProvider inserters. GeoTableRow adds the geometry element and a selection flag.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace SwdeFileModule
{
    public class TableRow
    {
        #region atributes

        /// <summary>
        /// Maps each IDR to the table type name of the first row that set it; later rows with the
        /// same IDR leave the entry unchanged.
        /// </summary>
        public static SortedList<string, string> IDRTableReferences = new SortedList<string, string>();

        public List<ApplicationAttribute> ApplicationAttributes = new List<ApplicationAttribute>();

        public List<ApplicationRelation> ApplicationRelations = new List<ApplicationRelation>();


        public string Code;

        public TableType MTableType;


        public BaseType MBaseType;


        private string id;

        public string idr;

        public LocationInfoSpliter LocationInfo;

        public string ST_OBJ;

        #region Jesli widzi nowa tabele lub nowe pole to zaznacza te wlasciwosc

        public bool NewFields;

        public bool NewTable;

        #endregion

        #endregion

        #region IDRP

        public string IDR
        {
            get
            {
                return idr;
            }
            set
            {
                // Registers the IDR only once. MTableType must already be set, and a null IDR
                // throws in ContainsKey.
                idr = value;
                if (!IDRTableReferences.ContainsKey(idr))
                    IDRTableReferences.Add(idr, MTableType.Name);
            }
        }


        #endregion

        #region IDP

        public string ID
        {
            get
            {
                return id;
            }

            set
            {
                // Appends the table type name without its first two characters. For example, value
                // 12 with type name G_DZ stores 12DZ, and a type name shorter than two characters
                // throws. Assigning the getter's result back appends the suffix again.
                id = value + MTableType.Name.Substring(2, MTableType.Name.Length - 2);
            }
        }
        #endregion


        #region Methods

        /// <summary>
        /// Returns the value of the first attribute with that name, or an empty string if none
        /// matches, so an absent attribute and an empty value look the same.
        /// </summary>
        public string FindAttributeValue(string name)
        {
            foreach (ApplicationAttribute atr in ApplicationAttributes)
            {
                if (atr.Attribute.MAttribute.Name == name)
                    return atr.Value;
            }

            return "";
        }

        /// <summary>
        /// Joins the values of the attributes the mirror lists for the description, in
        /// ApplicationAttributes order, with FieldSeparator between them. For example, values A and
        /// B with separator - give A-B, and no match gives an empty string.
        /// </summary>
        public string GetDescription(MirrorTableRelationToGeoFile mirrorGr)
        {
            string toReturn = "";

            bool IsFirst = true;

            foreach (ApplicationAttribute atr in ApplicationAttributes)
            {
                if (mirrorGr.FieldsComposedInDescription.Contains(atr.Attribute.MAttribute.Name))
                {
                    if (!IsFirst)
                    {
                        toReturn += mirrorGr.FieldSeparator;
                    }
                    else
                        IsFirst = false;

                    toReturn += atr.Value;
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Writes the header line, then one D line per attribute, one WL or WG line per relation
        /// and a closing X line. WL is used for IDR relations. WG adds the reference application
        /// name. A non-empty JustInCaseField replaces the relation's name.
        /// </summary>
        public string GetSwdeText(BaseMirrorTableType mirror, TableCreatorTemplate template)
        {
            string ret;

            ret = MTableType.MBaseType + "," + Code + "," + MTableType.Name + "," + ID + "," + IDR + "," + ST_OBJ + ";\r\n";



            foreach (ApplicationAttribute itemat1 in ApplicationAttributes)
            {
                // Attributes named like the template's code, ID, IDR and ST_OBJ fields are
                // skipped, since the header line already carries those values.
                if ((itemat1.Attribute.MAttribute.Name != template.Code) && (itemat1.Attribute.MAttribute.Name != template.IDName) && (itemat1.Attribute.MAttribute.Name != template.IDRName) && (itemat1.Attribute.MAttribute.Name != template.ST_OBJName))
                {
                    // D lines end without the semicolon that the header and relation lines carry.
                    ret = ret + "D," + itemat1.Attribute.MAttribute.Name + ",D," + itemat1.Value + "\r\n";
                }


            }


            foreach (ApplicationRelation r in ApplicationRelations)
            {
                if (r.IsIDR)
                {
                    if (r.JustInCaseField != null && r.JustInCaseField != "")
                        ret = ret + "WL," + r.JustInCaseField + "," + r.Identifier + ";\r\n";
                    else
                        ret = ret + "WL," + r.Relation.MRelation.Name + "," + r.Identifier + ";\r\n";

                }
                else
                {
                    if (r.JustInCaseField != null && r.JustInCaseField != "")
                        ret = ret + "WG," + r.JustInCaseField + "," + r.ReferenceApplicationName + "," + r.Identifier + ";\r\n";
                    else
                        ret = ret + "WG," + r.Relation.MRelation.Name + "," + r.ReferenceApplicationName + "," + r.Identifier + ";\r\n";
                }
            }
            ret = ret + "X;\r\n";

            return ret;
        }

        /// <summary>
        /// Names already used for a main-table column or value in the current pass; Insert clears
        /// it before each of its two passes.
        /// </summary>
        List<string> listOfProper = new List<string>();

        #region SQLInserterPart


        string command;

        bool first;

        /// <summary>
        /// Collects a comma-separated copy of the values for a file inserter, alongside the SQL
        /// VALUES list.
        /// </summary>
        string commandForInserter;



        /// <summary>
        /// Makes two passes over the same lists. The first writes column names and sends
        /// multi-valued or repeated items to side tables. The second writes values in the same list
        /// order, skipping multi-valued and repeated items. The main INSERT runs once at the end,
        /// using the shared command, first and listOfProper fields, so calls must not overlap.
        /// </summary>
        public void Insert(OdbcCommand dataBase, BaseMirrorTableType mirror, TableCreatorTemplate template)
        {


            command = "INSERT INTO [" + mirror.TableName + "] (";


            commandForInserter = "";

            first = true;

            listOfProper.Clear();

            foreach (ApplicationAttribute attribute in ApplicationAttributes)
            {

                // Empty attribute values get neither a column nor a side-table row.
                if (attribute.Value != "")
                    if (mirror.AttributeTable != null && mirror.AttributeTable.MultiAttributes.ContainsKey(attribute.Attribute.MAttribute.Name))
                    {

                        string comm = "INSERT INTO [" + mirror.AttributeTable.TableName + "] ([ID],[IDR],[Attribute],[Value],[Type]) values('" + ID + "','" + IDR + "' ,'" + attribute.Attribute.MAttribute.Name + "', '" + attribute.Value + "', '" + attribute.Attribute.MAttribute.MAttributeType + "')";

                        dataBase.CommandText = comm;

                        FileDataBaseInserter ins = DataBaseOperationProvider.GetInserter(mirror.AttributeTable.TableName);


                        ins.Insert(ID + "," + IDR + "," + attribute.Attribute.MAttribute.Name + "," + attribute.Value + "," + attribute.Attribute.MAttribute.MAttributeType);
                    }
                    else
                    {
                        // A second attribute with the same name in this row is treated as
                        // multi-valued: it is flagged, and its value goes to the type's
                        // _MultiAttributes table.
                        if (listOfProper.Contains(attribute.Attribute.MAttribute.Name))
                        {
                            string mtable = mirror.InMemoryTableType.Name + "_MultiAttributes";

                            attribute.Attribute.HasBeenChangedToMultiAttribute = true;

                            string comm = "INSERT INTO [" + mtable + "] ([ID],[IDR],[Attribute],[Value],[Type]) values('" + ID + "','" + IDR + "' ,'" + attribute.Attribute.MAttribute.Name + "', '" + attribute.Value + "', '" + attribute.Attribute.MAttribute.MAttributeType + "')";

                            dataBase.CommandText = comm;

                            // A type without multi-valued attributes gets its side table now.
                            if (mirror.AttributeTable == null)
                            {
                                mirror.AttributeTable = new MultiAttributeTable();
                                mirror.AttributeTable.TableName = mtable;
                                dataBase.CommandText = "CREATE TABLE [" + mtable + "] ([ID] Varchar(60),[IDR] Varchar(60),[Attribute] Varchar(6),[Value] Varchar(60),[Type] Varchar(10))";
                                dataBase.ExecuteNonQuery();
                                // The inserter registered here under the table name is the one
                                // GetInserter fetches next, and the now-set AttributeTable skips
                                // creation for later rows.
                                DataBaseOperationProvider.AddInserter(mtable, "ID,IDR,Attribute,Value,Type");
                            }

                            FileDataBaseInserter ins = DataBaseOperationProvider.GetInserter(mtable);


                            ins.Insert(ID + "," + IDR + "," + attribute.Attribute.MAttribute.Name + "," + attribute.Value + "," + attribute.Attribute.MAttribute.MAttributeType);

                            continue;
                        }
                        else
                            listOfProper.Add(attribute.Attribute.MAttribute.Name);

                        if (!first)
                        {
                            command += ", ";
                        }
                        first = false;

                        // The column name comes from the mirror's BaseFields mapping, not from the
                        // attribute name itself.
                        command = command + "[" + mirror.BaseFields[attribute.Attribute.MAttribute.Name] + "]";
                    }
            }


            foreach (ApplicationRelation relation in ApplicationRelations)
            {
                // Relations with an empty identifier are left out of both the column list and the
                // side tables.
                if (relation.Identifier != "")
                    if (mirror.RelationTable != null && (mirror.RelationTable.MultiRelations.ContainsKey(relation.Relation.MRelation.Name) || relation.Relation.MultiRelation))
                    {

                        string comm = "INSERT INTO [" + mirror.RelationTable.TableName + "] ([ID],[IDR],[Relation],[ApplicationName],[ID_Relation]) values('" + ID + "','" + IDR + "' ,'" + relation.Relation.MRelation.Name + "', '" + relation.ReferenceApplicationName + "', '" + relation.Identifier + "')";

                        dataBase.CommandText = comm;

                        FileDataBaseInserter ins = DataBaseOperationProvider.GetInserter(mirror.RelationTable.TableName);

                        ins.Insert(ID + "," + IDR + "," + relation.Relation.MRelation.Name + "," + relation.ReferenceApplicationName + "," + relation.Identifier);
                    }
                    else
                    {
                        // A repeated relation name is flagged and sent to the type's
                        // _MultiRelations table through the inserter registered under that name;
                        // no table or inserter is created here.
                        if (listOfProper.Contains(relation.Relation.MRelation.Name))
                        {
                            string mtable = mirror.InMemoryTableType.Name + "_MultiRelations";

                            relation.Relation.HasBeenChangedToMultiRelation = true;

                            string comm = "INSERT INTO [" + mtable + "] ([ID],[IDR],[Relation],[ApplicationName],[ID_Relation]) values('" + ID + "','" + IDR + "' ,'" + relation.Relation.MRelation.Name + "', '" + relation.ReferenceApplicationName + "', '" + relation.Identifier + "')";
                            dataBase.CommandText = comm;


                            #region divergedPart
                            FileDataBaseInserter ins = DataBaseOperationProvider.GetInserter(mtable);

                            ins.Insert(ID + "," + IDR + "," + relation.Relation.MRelation.Name + "," + relation.ReferenceApplicationName +
                                         "," + relation.Identifier);
                            #endregion
                            continue;
                        }


                        listOfProper.Add(relation.Relation.MRelation.Name);



                        if (!first)
                            command += ", ";
                        first = false;

                        command = command + "[" + mirror.BaseRelations[relation.Relation.MRelation.Name] + "]";

                        // Records the reference application name on relation.Relation; a later row
                        // using the same Relation object overwrites it.
                        relation.Relation.ReferenceApplicationName = relation.ReferenceApplicationName;
                    }
            }


            command += ") VALUES(";


            // Resets the name tracking so the value pass again treats the first occurrence of a
            // name as the main one and skips repeats.
            listOfProper.Clear();

            first = true;

            foreach (ApplicationAttribute attribute in ApplicationAttributes)
            {
                if (attribute.Value != "")
                {
                    if (mirror.AttributeTable != null && mirror.AttributeTable.MultiAttributes.ContainsKey(attribute.Attribute.MAttribute.Name))
                    {

                        continue;
                    }

                    if (listOfProper.Contains(attribute.Attribute.MAttribute.Name))
                    {
                        continue;
                    }
                    else
                        listOfProper.Add(attribute.Attribute.MAttribute.Name);

                    if (!first) { command += ", "; commandForInserter += ","; }
                    first = false;

                    // ModulateSqlValue formats the value for SQL. The inserter copy turns its
                    // single quotes into double quotes and removes every occurrence of the text
                    // null, even inside a value.
                    command += attribute.Attribute.MAttribute.ModulateSqlValue(attribute.Value);
                    commandForInserter += attribute.Attribute.MAttribute.ModulateSqlValue(attribute.Value).Replace("'", "\"").Replace("null", "");
                }
            }


            foreach (ApplicationRelation relation in ApplicationRelations)
            {

                // Relations that the mirror's relation table lists as multi get no value here.
                if (mirror.RelationTable != null && mirror.RelationTable.MultiRelations.ContainsKey(relation.Relation.MRelation.Name))
                {

                    continue;
                }


                if (relation.Relation == null)
                    continue;

                if (relation.Relation.MultiRelation)
                    continue;

                // A relation without an identifier has no column in the list above.
                if (relation.Identifier == "")
                    continue;


                if (listOfProper.Contains(relation.Relation.MRelation.Name))
                {
                    continue;
                }
                else
                    listOfProper.Add(relation.Relation.MRelation.Name);


                if (!first) { command += ", "; commandForInserter += ","; }
                first = false;

                // Identifiers are single-quoted with embedded quotes doubled; for example, O'K
                // becomes 'O''K'.
                command = command + "'" + (relation.Identifier ?? "").Replace("'", "''") + "'";

                commandForInserter = commandForInserter + "\"" + relation.Identifier + "\"";
            }

            command += ")";

            dataBase.CommandText = command;

            // Runs the single INSERT for the main mirror table; side-table rows went through their
            // inserters instead.
            dataBase.ExecuteNonQuery();

        }

        #endregion


        #endregion


    }

    /// <summary>
    /// Table row that also carries a geometry element, which GeoSpatialRecord.GetTableRow sets to
    /// its area collection, and a Selected flag that starts false.
    /// </summary>
    public class GeoTableRow : TableRow
    {
        public GeoSignificantElement MGeoSignificantElement;

        public bool Selected = false;
    }
}
