/*
 * A named tree node that holds an ordered list of filters and serializes them by hand. It writes
 * the count, the name, the description and each filter under the keys Filter_1 to Filter_n.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SwdeFileModule;
using System.Data;

namespace SwdeFileModule
{
    /// <summary>
    /// Reprezentuje węzeł drzewa filtrów.  
    /// </summary>
    /// 
    [Serializable]
    public class FilterNode : ISerializable
    {

        /// <summary>
        /// Projekt/bazadanych do jakiej przynależy filtr 
        /// </summary>
        public BaseProjection MBaseProjection;

        /// <summary>
        /// Nazwa 
        /// </summary>
        public string Name;


        /// <summary>
        /// Opis węzła
        /// </summary>
        public string Description;


        public List<Filter> SubFilters = new List<Filter>();

        public FilterNode(BaseProjection bp, string name, string description)
        {
            MBaseProjection = bp;
            Name = name;
            Description = description;
        }

        #region ISerializable Members

        /// <summary>
        /// The counter is raised before each write, so keys start at Filter_1, which matches the
        /// 1-based loop in the deserializing constructor. MBaseProjection is not written.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Count", SubFilters.Count);
            info.AddValue("Description", Description);
            info.AddValue("Name", Name);


            int i = 0;
            //serializacja ustawień filtra
            foreach (Filter f in SubFilters)
            {
                i++;
                info.AddValue("Filter_" + i, f);
            }
        }

        public void RemoveSubFilter(Filter filter)
        {
            // Removes the first matching entry; a filter that is not in the list leaves the list
            // unchanged.
            SubFilters.Remove(filter);
        }

        /// <summary>
        /// Reads the filters back in their stored order. MBaseProjection stays null here until a
        /// caller sets it.
        /// </summary>
        public FilterNode(SerializationInfo info, StreamingContext ctxt)
        {
            int fCount = (int)info.GetValue("Count", typeof(int));
            Description = (string)info.GetValue("Description", typeof(string));
            Name = (string)info.GetValue("Name", typeof(string));
            for (int i = 1; i <= fCount; i++)
            {
                SubFilters.Add((Filter)info.GetValue("Filter_" + i, typeof(Filter)));
                
            }
        }

        #endregion
    }
}
