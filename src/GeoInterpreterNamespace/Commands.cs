/*
 * Two command objects register what they build in shared static collections.
 * CreateLayerCommand.Commit puts a new GeoLayer, made on an empty TableType, into
 * LayerCollection.Layers under Name, and it also makes that layer the default when Default is
 * true. OpenDictionaryCommand.Commit loads an XmlValuator from Path into a new Dictionary and adds
 * it to DictionaryCollection.Dictionaries under Name. DescribtionGenerator parses a
 * GenerateDescription(...) call: its first argument gives the separator and the rest become
 * field-name values.
 */
using System;
using System.Collections.Generic;

namespace SwdeFileModule.GeoInterpreterNamespace
{
    public class CreateLayerCommand : Committee
    {
        public string Name;

        public string Directory;
        
        public void Commit()
        {
            GeoLayer layer = new GeoLayer(Directory, Name, new TableType(""));
            LayerCollection.Layers[Name] = layer;
            // Default is read here, so it has to be set before Commit is called.
            if (Default)
            {
                LayerCollection.Default = new KeyValuePair<string, GeoLayer>(Name, layer);
                LayerCollection.DefaultDefined = true;
            }
        }

        public bool Default=false;
    }
    public class OpenDictionaryCommand : Committee
    {
        public string Name;

        public string Path;

        public void Commit()
        {
            Dictionary dictionary = new Dictionary();

            // The valuator is built from Path at commit time, so the file is read now and not when
            // the dictionary is first used.
            dictionary.xmlValuator = new XmlValuator(Path);

            DictionaryCollection.Dictionaries.Add(Name, dictionary);
        }
    }

    public class DescribtionGenerator
    {
        public DescribtionGenerator(string stringToParse)
        {
            string dict = "GetDictionaryValue\\((" + LineReader.name + ",)+" + LineReader.name + "\\)";

            string getter = "((" + LineReader.name + ")|(" + dict + "))";

            // Anchored at the end, so a1 runs to the last parenthesis, past those of a dictionary call.
            string generDesc = "GenerateDescription\\((?<a1>(" + getter + ",)+" + getter + ")\\)$";

            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(generDesc);

            // When the text does not match, the collection is empty and collection[0] throws
            // ArgumentOutOfRangeException.
            System.Text.RegularExpressions.MatchCollection collection = regex.Matches(stringToParse);


            // A comma inside a dictionary call's parentheses does not split the arguments.
            string[] splited = System.Text.RegularExpressions.Regex.Split(collection[0].Groups["a1"].Value, ",(?![^(]*\\))");

            // Only the first argument is evaluated now, to a plain string. The others stay
            // TextValue objects, to be valued later. For example, an argument text of
            // "a,GetDictionaryValue(b,c),d" splits into "a", "GetDictionaryValue(b,c)" and "d", so
            // the separator comes from "a" and FieldNameList holds two entries.
            Separator = LineReader.GetProperTextValue(splited[0]).GetValue();

            List<TextValue> values = new List<TextValue>();

            for (int i = 1; i < splited.Length; i++)
            {
                values.Add(LineReader.GetProperTextValue(splited[i]));
            }

            FieldNameList = values.ToArray();


        }

        public string Separator;

        public TextValue[] FieldNameList;
    }

    public class PlaceGeo : Committee
    {
        public TextValue TableName;

        public TextValue LayerName;

        public DescribtionGenerator DG;

        public void Commit()
        {
        }
    }

}
