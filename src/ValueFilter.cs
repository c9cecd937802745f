using System.Collections.Generic;
using System.Data.OleDb;

namespace SwdeFileModule
{
    /// <summary>
    /// Adding a key already present in AttrubutesAndValues throws, and entries are kept in
    /// ascending key order.
    /// </summary>
    public class ValueFilter
    {
        /// <summary>
        /// lista ID obiektów,kórych odpowiednik powinien podczas wyszukiwania zostać uwzględniony. 
        ///Współdzieli ją CalculationInterface z TableData danej warstwy 
        /// </summary>
        public List<IDClass> ListOfSelected;
        /// <summary>
        /// lista zawiera obiekty filtra definiowane przez użytkownika przy pomocy kontrolek 
        /// </summary>
        public SortedList<int, KeyValuePair<string, string>> AttrubutesAndValues = new SortedList<int, KeyValuePair<string, string>>();
    }
}
