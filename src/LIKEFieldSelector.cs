/*
 * Turns one user value into an SQL condition on a field. Text fields get a substring LIKE, other
 * types get an equality, and a value containing the $wartość placeholder becomes a custom
 * expression.
 */
using System;
using System.Runtime.Serialization;
namespace SwdeFileModule
{
    [Serializable]
    public class LIKEFieldSelector : FieldSelector
    {
        public string value;
        public LIKEFieldSelector(FieldAttribute fieldAttribute, string _value)
        {
            value = _value;
            MFieldAttribute = fieldAttribute;
        }

        /// <summary>
        /// Example: for a Varchar field F, the value abc gives ([F] LIKE m), where m is %abc% after
        /// ModulateSqlValue. On a DOUBLE field, the value "$wartość &gt; 10" gives ([F] &gt; 10).
        /// The placeholder is used only for Varchar, DECIMAL and DOUBLE fields; other types always
        /// compare with =.
        /// </summary>
        public override string GetChecker()
        {


            if (MFieldAttribute.MAttribute.MAttributeType == SwdeFileModule.AttributeType.Varchar)
            {
                if (value.Contains("$wartość")) return "(" + value.Replace("$wartość", "[" + MFieldAttribute.MAttribute.Name + "]") + ")";
                else
                return "([" + MFieldAttribute.MAttribute.Name + "] LIKE " + MFieldAttribute.MAttribute.ModulateSqlValue("%" + value + "%") + ")";
            }
            else
            {
                if (MFieldAttribute.MAttribute.MAttributeType == SwdeFileModule.AttributeType.DECIMAL || MFieldAttribute.MAttribute.MAttributeType == SwdeFileModule.AttributeType.DOUBLE)
                {
                    if (value.Contains("$wartość")) return "(" + value.Replace("$wartość", "[" + MFieldAttribute.MAttribute.Name + "]") + ")";
                }

                return "([" + MFieldAttribute.MAttribute.Name + "] =" + MFieldAttribute.MAttribute.ModulateSqlValue(value) + ")";

            }
        }

        /// <summary>
        /// The value is read under the key value_, which is the key SerializeMe writes.
        /// </summary>
        public LIKEFieldSelector(SerializationInfo info, StreamingContext ctxt)
        {
            GetSerialized(info,ctxt);
            value = (string)info.GetValue("value_", typeof(string));
        }
        public override void SerializeMe(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("value_", this.value);

        }
    }
}
