/*
 * Builds an SQL IN condition on one field from a list of values. For serialization it stores the
 * list as a count plus numbered values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace SwdeFileModule
{
    [Serializable]
    public class INFieldSelector: FieldSelector 
    {
        /// <summary>
        /// wartośc dla której należy warunkować
        /// </summary>
        public List<string> values;

        public INFieldSelector(FieldAttribute fieldAttribute,List <string> _values)
        {
            values = _values;
            MFieldAttribute = fieldAttribute;
        }

        public INFieldSelector(SerializationInfo info, StreamingContext ctxt)
        {
            GetSerialized(info, ctxt);
            values = new List<string>();

            int valuesCount=(int)info.GetValue("values", typeof(int));
            for (int i = 1; i <= valuesCount; i++)
            {
                values.Add((string)info.GetValue("value_" + i, typeof(string)));

            }




        }
        /// <summary>
        /// Values go under value_1 to value_n and their count under values. The deserializing
        /// constructor reads the count first, then reads the keys in the same 1-based order.
        /// </summary>
        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
            int i = 0;
            foreach (string value in values)
            {
                i++;
                info.AddValue("value_" + i, value);

            }
            info.AddValue("values", values.Count);
        }

        /// <summary>
        /// Example: field F with values A and B gives ([F] in (x,y)), where x and y are A and B
        /// after ModulateSqlValue. An empty list gives ([F] in ()).
        /// </summary>
        public override string GetChecker()
        {
            string retStr = "([" + MFieldAttribute.MAttribute.Name + "] in (";
            bool first = true;
            foreach (string s in values)
            {
                
                if (!first) retStr += ",";
                first = false;

                retStr += MFieldAttribute.MAttribute.ModulateSqlValue(s);//nie dodaje apostrofów jeżęli jest liczbą.To ułatwi pisanie
                //warunków dla liczb.
            }
            retStr += "))";
            return retStr;
        }
    }
}
