/*
 * Describes SWDE attributes, relations and the fields that use them; each type serializes through
 * ISerializable with named keys. Attribute and Relation build themselves from one definition line:
 * the text is split first on ';' to get the comment, then on ','. Attribute.ModulateSqlValue turns
 * a raw value into an SQL literal chosen by the attribute type, while Relation always quotes.
 * FieldAttribute wraps an Attribute and picks the SQL column name from the naming mode.
 */
using System;
using System.Runtime.Serialization;

namespace SwdeFileModule
{
    [Serializable]
    public class Attribute:ISerializable
    {
        public Attribute(string line)
        {
            // The text after the first ';' becomes the comment, and the part before it is split on
            // ',' with its first field ignored. For B,NAZWA,<type>,40;Opis this gives Name NAZWA,
            // Length 40 and Comment Opis. A line without ';', or with fewer than four comma
            // fields, throws IndexOutOfRangeException.
            string[] lines = (line).Split(';');
            Comment = lines[1].Trim();
            lines = lines[0].Split(',');
            Name = lines[1];
            MAttributeType = FieldTypeOrganizer.MiddleTypes[lines[2]];
            // An empty length field falls back to the numeric value of the AttributeType found for
            // the type code. A non-numeric length makes Int32.Parse throw FormatException.
            if (lines[3] == "") Length = (int)FieldTypeOrganizer.MiddleTypes[lines[2]];
            else Length = Int32.Parse(lines[3]);
        }

        public Attribute()
        {

        }
        public AttributeType MAttributeType;
        public String Name;
        public int Length;
        public String Comment;
        #region ISerializable Members

        /// <summary>
        /// These four keys must match the ones read by the serialization constructor below, or
        /// stored data can no longer be read.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("MAttributeType", MAttributeType);
            info.AddValue("Name", Name);
            info.AddValue("Length", Length);
            info.AddValue("Comment", Comment);
        }

        public Attribute(SerializationInfo info, StreamingContext ctxt)
        {
            MAttributeType=(AttributeType)info.GetValue("MAttributeType", typeof(AttributeType));
            Name = (string)info.GetValue("Name", typeof(string));
            Length = (int)info.GetValue("Length", typeof(int));
            Comment = (string)info.GetValue("Comment", typeof(string));
        }
        #endregion
        //=====================================================================================//
        // Taken from AdoMD module.
        //=====================================================================================//
        public string ModulateSqlValue(string val)
        {
            // A null value is taken as an empty one, which each type writes as null.
            if (val == null) val = "";
            //Pozbywamy sie delimiterów tworzacych pojedynczy wyraz
            //Sklejamy e'cokolwiek'e, i wstawiamy jako jedno slowo wewnatrz jednego pola.
            val = val.Replace("'", "");

            // Because apostrophes were removed above, the quoted branches need no escaping:
            // O'Brien is written as 'OBrien'.
            switch (MAttributeType)
            {
                case AttributeType.BIT:
                    // Numeric types are written unquoted only when every character passes
                    // IsPlainLiteral. For example, 12.5 stays 12.5, while 1,5 becomes null.
                    if (val == "" || !IsPlainLiteral(val)) return "null";
                    return val;
                case AttributeType.DOUBLE:
                    if (val == "" || !IsPlainLiteral(val)) return "null";
                    return (val);
                case AttributeType.DECIMAL:
                    if (val == "" || !IsPlainLiteral(val)) return "null";
                    return (val);
                // Dates and times are written as null whatever the input.
                case AttributeType.DATE:
                    return "null";
                case AttributeType.TIME:
                    return "null";
                case AttributeType.Varchar:
                    if (val == "") return "null";
                    return "'" + val + "'";
                // Types without a case are quoted even when empty, so an empty value gives ''.
                default:
                    return "'" + val + "'";
            }
        }

        // Unquoted values may only hold letters, digits, signs and the decimal point.
        private static bool IsPlainLiteral(string val)
        {
            // Letters pass as well, so a value such as 1e5 is written unquoted.
            foreach (char c in val)
                if (!char.IsLetterOrDigit(c) && c != '.' && c != '-' && c != '+') return false;
            return true;
        }
    }

    [Serializable]
    public class Relation:ISerializable
    {
        /// <summary>
        /// The comment is what follows the first ';', and the name is the second comma field before
        /// it. For example, W,REL;Opis gives Name REL and Comment Opis.
        /// </summary>
        public Relation(string line)
        {
            string[] temp = line.Split(';');
            Comment = temp[1].Trim();
            Name = temp[0].Split(',')[1];
        }

        public Relation()
        {

        }

        public String Name;
        public String Comment;

        public string ModulateSqlValue(string val,TableCreatorTemplate template)
        {
            // Unlike Attribute, this doubles apostrophes instead of dropping them, and null
            // becomes an empty quoted string. For example, O'Brien gives 'O''Brien'.
            return "'" + (val ?? "").Replace("'", "''") + "'";
        }

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Name", Name);
            info.AddValue("Comment", Comment);
        }

        public Relation(SerializationInfo info, StreamingContext ctxt)
        {
            Name=(string)info.GetValue("Name",typeof(string));
            Comment=(string)info.GetValue("Comment",typeof(string));
        }
        #endregion
    }


    [Serializable]
    public class FieldAttribute:ISerializable
    {
        public Attribute MAttribute;

        public string FieldName;
        public bool HasBeenChangedToMultiAttribute = false;
        public bool MultiAttribute;
        public bool PrimaryKey = false;
        public bool Created = false;
        public bool Indexed = false;

        public AttributeValueGrouped MGrouped;

        public FieldAttribute()
        {

        }

        /// <summary>
        /// The attribute comment is used when the naming mode is CommentName and the comment is
        /// non-empty; otherwise FieldName is used when set, and the attribute name last. Whichever
        /// is chosen passes through SqlPreparation.PrepareFieldName.
        /// </summary>
        public string GetSqlCreatePhrase(FieldNaming naming)
        {
            if (naming == FieldNaming.CommentName && MAttribute.Comment != "") return SqlPreparation.PrepareFieldName(MAttribute.Comment);
            else if (FieldName != null&&FieldName!="") return SqlPreparation.PrepareFieldName(FieldName);
            else return SqlPreparation.PrepareFieldName(MAttribute.Name);

        }

        #region ISerializable Members

        /// <summary>
        /// Only five members are stored. After deserialization, HasBeenChangedToMultiAttribute and
        /// Indexed come back false and MGrouped comes back null.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("FieldName", FieldName);
            info.AddValue("MultiAttribute", MultiAttribute);
            info.AddValue("PrimaryKey", PrimaryKey);
            info.AddValue("Created", Created);
            // MAttribute is stored as a nested object, so its own GetObjectData and serialization
            // constructor handle its fields.
            info.AddValue("MAttribute", MAttribute);

        }

        public FieldAttribute(SerializationInfo info, StreamingContext ctxt)
        {
            FieldName=(string)info.GetValue("FieldName",typeof(string));
            MultiAttribute= (bool)info.GetValue("MultiAttribute", typeof(bool));
            PrimaryKey = (bool)info.GetValue("PrimaryKey", typeof(bool));
            Created = (bool)info.GetValue("Created", typeof(bool));
            MAttribute = (Attribute)info.GetValue("MAttribute", typeof(Attribute));

        }
        #endregion
    }
}
