/*
 * Provides two TextValue sources: Name returns the string it was built with, while DictionaryCall
 * parses a call expression once and looks its value up in a registered Dictionary on every
 * GetValue.
 */
using System;
using System.Collections.Generic;

namespace SwdeFileModule.GeoInterpreterNamespace
{
    public class Name : TextValue
    {
        public string NameValue;


        public Name(string name)
        {
            NameValue = name;
        }

        #region TextValue Members

        public string GetValue()
        {
            return NameValue;
        }

        #endregion
    }

    public class DictionaryCall : TextValue
    {
        public Dictionary MDictionary;
        public TextValue[] Arguments;


        /// <summary>
        /// Only the first match of GetDictionaryValue(...) with at least two comma-separated names
        /// is used, and text without one throws. Each part loses one character from each end. The
        /// first part picks a dictionary that must already be registered in DictionaryCollection,
        /// and the rest become Name keys in order.
        /// </summary>
        public DictionaryCall(string stringToParse)
        {
            string dict = "GetDictionaryValue\\((?<a1>(" + LineReader.name + ",)+" + LineReader.name + ")\\)";

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(dict);

            
                        System.Text.RegularExpressions.MatchCollection collection = regex.Matches(stringToParse);

            List<TextValue> valuesList = new List<TextValue>();

            string[] splited = collection[0].Groups["a1"].Value.Split(',');

            MDictionary = DictionaryCollection.Dictionaries[splited[0].Substring(1, splited[0].Length - 2)];

            for (int i = 1; i < splited.Length; i++)
            {
                valuesList.Add(new Name(splited[i].Substring(1, (splited[i].Length - 2))));
            }

            Arguments = valuesList.ToArray();
        }



        #region TextValue Members

        public string GetValue()
        {
            return MDictionary.GetValue(Arguments);
        }

        #endregion
    }
}
