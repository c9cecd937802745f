/*
 * Defines a FieldSelector that matches a field by prefixes of a code value. TerValues holds pairs
 * of a level key and a code. SerializeMe writes the pairs under numbered keys, and the
 * deserializing constructor first restores the attribute through GetSerialized, then reads the
 * pairs back. GetChecker joins one Mid condition per pair with " or " inside parentheses, so an
 * empty list gives "()".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SwdeFileModule
{
    [Serializable()]
    public class TercFieldSelector : FieldSelector
    {
        public List<KeyValuePair<int, String>> TerValues = new List<KeyValuePair<int, String>>();

        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
            int i = 0;
            foreach (KeyValuePair<int, string> k in TerValues)
            {
                i++;
                info.AddValue("value_" + i,k.Value);
                info.AddValue("valueIndex_" + i,k.Key);
            }
            // The count is written after the pairs; order does not matter, because values are read
            // back by key name.
            info.AddValue("value_count",TerValues.Count);
        }

        public TercFieldSelector(SerializationInfo info, StreamingContext ctxt)
        {
            this.GetSerialized(info, ctxt);
            int Count = (int)info.GetValue("value_count",typeof(int));
            for (int i = 1; i <= Count; i++)
            {
                int Index = (int)info.GetValue("valueIndex_" + i,typeof(int));
                String pole = (String)info.GetValue("value_" + i, typeof(String));
                TerValues.Add(new KeyValuePair<int, string>(Index, pole));
            }

        }
        
        public TercFieldSelector()
        { }


        public override string GetChecker()
        {
            String Checker = "(";
            bool first = true;
            foreach (KeyValuePair<int, string> o in TerValues)
            {
                if (first == false)
                    Checker += " or ";
                first = false;
                // Single quotes are doubled so a value cannot end the string literal early; for
                // example, O'x becomes O''x.
                String value = o.Value == null ? null : o.Value.Replace("'", "''");
                // The key sets the prefix length compared: 0 gives 2 characters, 1 gives 4, 2
                // gives 6 and 3 gives 13. For example, key 1 with value "1465" on field T gives "
                // Mid([T],1,4)='1465' ".
                switch (o.Key)
                {
                    case 0:
                        // Mid(field,1,n) takes the first n characters of the field, and
                        // MFieldAttribute must be set before this runs.
                        Checker += " Mid([" + MFieldAttribute.MAttribute.Name + "],1,2)='" +
                                 value + "' ";
                        break;
                    case 1:
                        Checker += " Mid([" + MFieldAttribute.MAttribute.Name + "],1,4)='" +
                                 value + "' ";
                        break;
                    case 2:
                        Checker += " Mid([" + MFieldAttribute.MAttribute.Name + "],1,6)='" +
                                 value + "' ";
                        break;
                    case 3:
                        Checker += " Mid([" + MFieldAttribute.MAttribute.Name + "],1,13)='" +
                                 value + "' ";
                        break;
                }
            }
            Checker += ")";
            return Checker;
        }
    }
}
