/*
 * Loads an ISO-8859-2 text file of comma-separated lines into a sorted map from each line's first
 * field to the list of its second fields. GetTables then looks up that list by relation name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace SwdeFileModule
{
    public class RelationDictionary
    {
        SortedList<string, List<string>> relations = new SortedList<string, List<string>>();
       
        public RelationDictionary(string relationFile)
        {
            string line;
            using (TextReader tr = new StreamReader(relationFile, Encoding.GetEncoding("ISO-8859-2")))
            do
            {
               
                line = tr.ReadLine();
                // A null line means end of file; returning inside the using block still disposes
                // the reader.
                if (line == null)
                    return;
                string[] parts = line.Split(new char[]{','});
                // Lines with fewer than two fields are skipped, and fields after the second are
                // ignored.
                if (parts.Length < 2)
                    continue;
                // Repeated keys append, so lines "R,T1" and "R,T2" give R mapped to [T1, T2].
                if (relations.ContainsKey(parts[0]))
                {
                    relations[parts[0]].Add(parts[1]);
                }
                else
                {
                    relations.Add(parts[0], new List<string>()); 
                    relations[parts[0]].Add(parts[1]);
                }
            }while(true);

        }
        public List<string> GetTables(string relation)
        {
          
            // An unknown relation yields null rather than an empty list.
            if (!relations.ContainsKey(relation))
                return null;
            return relations[relation];
        }
    }
}
