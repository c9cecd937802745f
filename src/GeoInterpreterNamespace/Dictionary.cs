/*
 * Resolves a text value by descending through nested keyed valuators, one level per key.
 */
using System.Collections.Generic;

namespace SwdeFileModule.GeoInterpreterNamespace
{
    public class Dictionary
    {

        public XmlValuator xmlValuator;

        /// <summary>
        /// The first key picks from the top-level values and each later key descends one level. The
        /// value of the first entry at the last level is returned, and an empty keys array throws.
        /// </summary>
        public string GetValue(TextValue[] keys)
        {
            XmlValuator.KeysValuator valuator = xmlValuator.GetValues().values[keys[0].GetValue()];

            for (int i = 1; i < keys.Length; i++)
            {
                valuator = valuator.values[keys[i].GetValue()];
            }

            return valuator.values.Values[0].value;
        }

    }
}
