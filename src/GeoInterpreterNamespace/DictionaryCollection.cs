/*
 * Keeps process-wide static registries of dictionaries and layers keyed by name, plus a default
 * layer whose presence DefaultDefined marks.
 */
using System.Collections.Generic;

namespace SwdeFileModule.GeoInterpreterNamespace
{
    public class DictionaryCollection
    {
        public static SortedList<string, Dictionary> Dictionaries = new SortedList<string, Dictionary>();
    }



    public class LayerCollection
    {
        public static SortedList<string, GeoLayer> Layers = new SortedList<string, GeoLayer>();

        /// <summary>
        /// Starts as a pair with null key and value while DefaultDefined is false.
        /// </summary>
        public static KeyValuePair<string, GeoLayer> Default=new KeyValuePair<string,GeoLayer>();

        public static bool DefaultDefined = false;
    }
}
