/*
 * Reads SWDE records from a shared SwdeFile and turns object records into table rows. Record
 * tracks the current line and stops at a record or section end. SORecord parses the object header
 * and registers the target table type the first time it sees it. It then consumes the attribute
 * lines and relation lines that follow, and adds any unknown field to the table type and to the
 * file's shared attribute and relation collections. GetTableRow drives this sequence and flags the
 * row as a new table or as having new fields. GeoRecord adds the abstract step that turns a record
 * into geometry rows.
 */
using System;
using System.Collections.Generic;

namespace SwdeFileModule
{
    /// <summary>
    /// Every method reads and advances the SwdeFile's LastLine, so all records built on one file
    /// share a single read position.
    /// </summary>
    public class Record
    {
        Line currentLine;
        public SwdeFile handle;

        public Record(SwdeFile swdeFile)
        {
            handle = swdeFile;
        }

        public virtual void MoveNext()
        {
            // The file does not advance past a record or section end, so further calls there
            // rebuild a Line on that same closing line.
            if(!Eof())
            handle.NextLine();
            currentLine = new Line(handle);
        }

        public virtual void MoveFirst()
        {
            currentLine = new Line(handle);
        }

        public virtual bool Eof()
        {
            // Checks the file's current line, not currentLine, so reading done through the handle
            // elsewhere is reflected.
            if (handle.Delimiter.IsRecordEnd(handle.LastLine) ||
                                handle.Delimiter.IsSectionEnd(handle.LastLine))
                return true;
            else return false;
        }

        public virtual Line CurrentLine
        {
            get
            {
                return currentLine;
            }
        }


    }

    public class SORecord : Record
    {
        /// <summary>
        /// Fixed seed: the generated IDs follow the same sequence on every run, and this single
        /// generator is shared by all records.
        /// </summary>
        static Random ran = new Random(9999999);
        public bool NewTable = false;
        public bool NewFields = false;
        public BaseType MBaseType;
        public string Code;
        public string ApplicationType;
        public string ID;
        public string IDR;
        public string ST_OBJ;
        public string TableName;
        public TableRow CurrentTableRow;

        public static string GenerateUniqueID()
        {
            return ran.Next().ToString();
        }

        public SORecord(SwdeFile swdeFile):base(swdeFile)
        {

            // Skips record ends and irrelevant lines so that LastLine holds the object header when
            // parsing starts.
            while (handle.Delimiter.IsRecordEnd(handle.LastLine) || handle.Delimiter.IsIrrelevantLine(handle.LastLine))
            {
                handle.NextLine();
            }
           
            // Text after the first ';' is ignored; fields are comma separated, and field 0 is the
            // base type.
            string[] slines = swdeFile.LastLine.Split(';')[0].Split(',');
            // Enum.Parse throws on a first field that is not a BaseType name, and a header with
            // fewer than six fields makes the indexing throw; neither is caught here.
            MBaseType = (BaseType)Enum.Parse(typeof(BaseType), slines[0]);
            Code = slines[1];
            ApplicationType = slines[2];
            ID = slines[3];
            // Generated identifiers start with '@'. Example: an empty ID and IDR with draws 42 and
            // 7 give ID "@42" and IDR "@@42_7", because the IDR embeds the already generated ID.
            if (ID == "")
                ID ="@" + GenerateUniqueID();
            IDR = slines[4];
            if (IDR == "")
                IDR = "@" + ID + "_" + GenerateUniqueID();

            ST_OBJ = slines[5];
        }

        public virtual TableType CreateIfDoesNotExist()
        {
            // The table name is the application type, else the code, else the base type's name. On
            // first sight the table type is built from the dictionary entry for that name,
            // registered and returned with NewTable set. A known name returns null and leaves
            // NewTable unchanged.
            if (ApplicationType != "")
            {
                TableName = ApplicationType;
            }
            else if (Code != "")
            {
                TableName = Code;
            }
            else TableName = MBaseType.ToString(); 

            if (!handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(TableName))
            {
                NewTable = true;
                TableType table = new TableType(TableType.Dictionary.GetValue(TableName));
                table.MBaseType = MBaseType;
                table.Name = TableName;
                handle.MSwdeTablePatterns.MTableTypesCollection.Add(table.Name, table);

                return table;
            }
            return null;
        }

        public IEnumerable<ApplicationAttribute> GetApplicationAttributes()
        {
            
            string[] lines;

            // A NoSpatialRecord first steps off its header line; other records start reading
            // attributes at the current line.
            if (this is NoSpatialRecord)
            {
                handle.NextLine();
            }

            // Lazy: the file is advanced before each yield, so lines are consumed only as the
            // caller enumerates. GetTableRow enumerates fully before it reads relations.
            while (handle.Delimiter.IsApplicationAttributeBeginning(handle.LastLine))
            {
                ApplicationAttribute aa = new ApplicationAttribute();

                lines = handle.LastLine.Split(';')[0].Split(',');

                // Field 1 is the attribute name and field 3 its value. An unknown name gets a new
                // multi-valued field and sets NewFields. The field reuses the file-wide attribute
                // definition of that name, or a Varchar definition is registered for it.
                if (!handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes.ContainsKey(lines[1]))
                {
                    NewFields = true;

                    FieldAttribute fa = new FieldAttribute();

                    fa.FieldName = lines[1];
                    fa.MultiAttribute = true;
                    fa.MAttribute = new Attribute();

                    if (handle.MSwdeTablePatterns.MAttributeCollection.ContainsKey(lines[1]))
                        fa.MAttribute = handle.MSwdeTablePatterns.MAttributeCollection[lines[1]];
                    else
                    {
                        fa.MAttribute = new Attribute();
                        fa.MAttribute.MAttributeType = AttributeType.Varchar;
                        fa.MAttribute.Name = lines[1];
                        handle.MSwdeTablePatterns.MAttributeCollection.Add(lines[1], fa.MAttribute);
                    }

                    aa.Attribute = fa;
                    handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes.Add(
                        fa.MAttribute.Name, fa);
                }
                else aa.Attribute =
                    handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[lines[1]];


                aa.Value = lines[3];

                handle.NextLine();
                yield return aa;
            }

        }

        public IEnumerable<ApplicationRelation> GetApplicationRelations()
        {

            // Yields before advancing, so the line of the item just taken stays current until the
            // caller asks for the next one; leaving the loop early leaves that relation line
            // unconsumed.
            while (handle.Delimiter.IsApplicationRelationBeginning(handle.LastLine))
            {
                ApplicationRelation ar = new ApplicationRelation();
                List<string> refTableNames = null;
                string[] lines = handle.LastLine.Split(';')[0].Split(',');

                // Four fields name the target table (field 2) and its identifier (field 3); any
                // other count means field 2 is an IDR identifier with no table named. Example:
                // "X,R,T,5" gives table T with identifier 5, and "X,R,5" gives identifier 5 with
                // IsIDR true.
                if (lines.Length == 4)
                {
                    ar.ReferenceApplicationName = lines[2];
                    ar.Identifier = lines[3];
                     ar.IsIDR = false;
                }
                else
                {
                    ar.Identifier = lines[2];
                    ar.IsIDR = true;
                }

                // Known relation field: an explicitly named table is added to MultiRelations when
                // it is loaded and not there yet. An IDR-only relation reuses the target cached on
                // the field, or resolves one through the Relations dictionary.
                if (handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldElements.ContainsKey(lines[1]))
                {
                    ar.Relation = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldElements[lines[1]];
                    if (lines.Length == 4)
                    {
                        if (!ar.Relation.MultiRelations.ContainsKey(lines[2])
                            && handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(lines[2]))
                            ar.Relation.MultiRelations.Add(lines[2], handle.MSwdeTablePatterns.MTableTypesCollection[lines[2]]);
                    }
                    else
                    {
                        

                        ar.ReferenceApplicationName = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].
                            FieldElements[lines[1]].ReferenceApplicationName;

                        // The target is looked up as "table@field" first, then by field name; the
                        // last loaded match wins, is cached on the relation field and joins its MultiRelations.
                        if (ar.ReferenceApplicationName == null)
                        {
                            refTableNames = TableType.Relations.GetTables(TableName + "@" + lines[1]);
                            if (refTableNames != null)
                            {
                                foreach (string table in refTableNames)
                                {
                                    if (handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(table))
                                    {
                                        ar.ReferenceApplicationName = table;
                                        handle.MSwdeTablePatterns.MTableTypesCollection[TableName].
                                            FieldElements[lines[1]].ReferenceApplicationName = table;
                                    }
                                }
                            }
                        }

                        if (ar.ReferenceApplicationName == null)
                        {
                            refTableNames = TableType.Relations.GetTables(lines[1]);
                            if (refTableNames != null)
                            {
                                foreach (string table in refTableNames)
                                {
                                    if (handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(table))
                                    {
                                        ar.ReferenceApplicationName = table;
                                        handle.MSwdeTablePatterns.MTableTypesCollection[TableName].
                                            FieldElements[lines[1]].ReferenceApplicationName = table;
                                    }
                                }
                            }
                        }

                        if (ar.ReferenceApplicationName != null && !ar.Relation.MultiRelations.ContainsKey(ar.ReferenceApplicationName)
                            && handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(ar.ReferenceApplicationName))
                            ar.Relation.MultiRelations.Add(ar.ReferenceApplicationName, handle.MSwdeTablePatterns.MTableTypesCollection[ar.ReferenceApplicationName]);
                    }
                }
                else
                {
                    // New relation field: it is marked multi-valued, and its targets are every
                    // loaded table listed for "table@field", or, if there are none, for the field
                    // name alone. An explicitly named target is added only when that table is
                    // loaded.
                    NewFields = true;

                    FieldRelation fr = new FieldRelation();
                    fr.FieldName = lines[1];
                    fr.ReferenceApplicationName = ar.ReferenceApplicationName;
                    fr.MultiRelation = true;
                    if (fr.ReferenceApplicationName == null)
                    {
                        refTableNames = TableType.Relations.GetTables(TableName + "@" + fr.FieldName);
                        if (refTableNames != null)
                        {
                            foreach (string table in refTableNames)
                            {
                                if (handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(table))
                                {
                                    fr.MultiRelations.Add(table, handle.MSwdeTablePatterns.MTableTypesCollection[table]);
                                }

                            }
                        }

                        if (fr.MultiRelations.Count == 0)
                        {
                            refTableNames = TableType.Relations.GetTables(fr.FieldName);
                            if (refTableNames != null)
                            {
                                foreach (string table in refTableNames)
                                {
                                    if (handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(table))
                                    {
                                        fr.MultiRelations.Add(table, handle.MSwdeTablePatterns.MTableTypesCollection[table]);
                                    }

                                }
                            }
                        }

                    }
                    else
                    {
                        if (handle.MSwdeTablePatterns.MTableTypesCollection.ContainsKey(ar.ReferenceApplicationName))
                        {
                            if (!fr.MultiRelations.ContainsKey(ar.ReferenceApplicationName))
                                fr.MultiRelations.Add(ar.ReferenceApplicationName, handle.MSwdeTablePatterns.MTableTypesCollection[ar.ReferenceApplicationName]);
                        }

                    }

                    // Relation definitions are shared file-wide by name: an existing one is
                    // reused, otherwise a bare one is registered.
                    if (handle.MSwdeTablePatterns.MRelationCollection.ContainsKey(lines[1]))
                    {
                        fr.MRelation = handle.MSwdeTablePatterns.MRelationCollection[lines[1]];
                    }
                    else
                    {
                        fr.MRelation = new Relation();
                        fr.MRelation.Name = lines[1];
                        handle.MSwdeTablePatterns.MRelationCollection.Add(fr.MRelation.Name, fr.MRelation);
                    }

                    handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldElements.Add(lines[1], fr);
                    ar.Relation = fr;
                }

                yield return ar;
                handle.NextLine();
            }

        }
        /// <summary>
        /// Creates TableRow without GeoConnections that can be replaced
        /// meanwhile they are diffrent than '@'
        /// </summary>
        /// <param name="tt">TableType</param>
        /// <returns>one TableRow object</returns>
        public virtual TableRow GetTableRow(TableType tt, TableCreatorTemplate template)
        {
            TableRow result = new TableRow();
            
            result.MTableType = tt;
            result.NewFields = NewFields;
            result.NewTable = NewTable;
            result.ID = ID;
            result.IDR = IDR;
            result.ST_OBJ = ST_OBJ;
            result.Code = Code;

            // The first two attributes are always the ID and IDR, mapped to the fields the
            // template names. Both fields must already exist in the table type, or the dictionary
            // lookup throws.
            ApplicationAttribute aa = new  ApplicationAttribute();
            aa.Value = result.ID;
            aa.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDName];
            result.ApplicationAttributes.Add(aa);

            aa = new ApplicationAttribute();
            aa.Value = result.IDR ;
            aa.Attribute = handle.MSwdeTablePatterns.MTableTypesCollection[TableName].FieldAttributes[template.IDRName];
            result.ApplicationAttributes.Add(aa);

            // Attributes must be read before relations, because both consume the same file lines
            // in sequence. G5DTU and G5DTW values are dropped, yet a new field for them is still
            // registered while enumerating.
            foreach (ApplicationAttribute app in GetApplicationAttributes())
            {
                if(app.Attribute.MAttribute.Name != "G5DTU" &&
                    app.Attribute.MAttribute.Name != "G5DTW")
                result.ApplicationAttributes.Add(app);
            }

            foreach (ApplicationRelation relation in GetApplicationRelations())
            {
                result.ApplicationRelations.Add(relation);
            }
            
            // Copied again because enumerating the lines above can set NewFields.
            result.NewFields = NewFields;
            result.NewTable = NewTable;

            CurrentTableRow = result;
            return result;
        }
    }

    public abstract class GeoRecord : SORecord
    {
        /// <summary>
        /// Starts false; nothing in GeoRecord itself sets it.
        /// </summary>
        public bool AreThereAnyUnknownTopologyReferences = false;
        public GeoRecord(SwdeFile swdeFile):base(swdeFile)
        {

        }

        /// <summary>
        /// Each subclass builds the geometry rows of the current record, given the mirror table
        /// collection.
        /// </summary>
        public abstract IEnumerable<GeoRow> GetGeoRows(BaseMirrorTableTypeCollection mirrors);
    }
}
