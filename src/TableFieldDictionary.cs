/*
 * Maps each source table name to a target table name plus a per-table map of source field names to
 * target names. Lookups fall back to the name passed in when no mapping exists, and AddAllPairs
 * adds pairs one field at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SwdeFileModule
{
  public class TableFieldDictionary:ExcelDictionary
  {
    /// <summary>
    /// The key is the source table name; the value holds the target table name and that table's
    /// field-name map.
    /// </summary>
    SortedList<string, KeyValuePair<string, SortedList<string, string>>> dictionary = new SortedList<string, KeyValuePair<string, SortedList<string, string>>>();
    public string GetOrgTableName(string swdeName)
    {
      if (dictionary.ContainsKey(swdeName))
      {
        return dictionary[swdeName].Key;
      }
      else
        return swdeName;
    }

    /// <summary>
    /// Gives the same result as GetOrgTableName.
    /// </summary>
    public string GetTable(string swdeTableName)
    {
      if (dictionary.ContainsKey(swdeTableName))
        return dictionary[swdeTableName].Key;
      else
        return swdeTableName;
    }

    public bool TableExists(string swdeTableName)
    {
      return dictionary.Keys.Contains(swdeTableName);
    }

    public bool FieldExists(string swdeTableName, string swdeFieldName)
    {
      if (dictionary.Keys.Contains(swdeTableName))
      {
        return dictionary[swdeTableName].Value.Keys.Contains(swdeFieldName);
      }
      else return false;
    }

    public IEnumerable<KeyValuePair<string, string>> GetTables()
    {
      foreach (KeyValuePair<string, KeyValuePair<string, SortedList<string, string>>> Pair in dictionary)
        yield return new KeyValuePair<string, string>(
          Pair.Key, Pair.Value.Key);
    }

    public void AddTablePair(string swdeTableName, string realName)
    {
      // Adding a table name that is already present throws ArgumentException.
      dictionary.Add(swdeTableName, new KeyValuePair<string, SortedList<string, string>>(realName, new SortedList<string, string>()));
    }

    /// <summary>
    /// When the table already exists, realTableName is ignored, so the first row seen for a table
    /// sets its target name. Adding the same field twice for one table throws.
    /// </summary>
    public void AddAllPairs(string swdeTableName, string realTableName, string swdeFieldName, string realName)
    {
      if (TableExists(swdeTableName))
        dictionary[swdeTableName].Value.Add(swdeFieldName, realName);
      else
      {
        AddTablePair(swdeTableName, realTableName);
        dictionary[swdeTableName].Value.Add(swdeFieldName, realName);
      }
    }

    /// <summary>
    /// Returns the target name only when both the table and the field are mapped; otherwise it
    /// returns attributeName itself.
    /// </summary>
    public string GetAttributeName(string swdeTableName, string attributeName)
    {
      if (TableExists(swdeTableName))
        if (dictionary[swdeTableName].Value.ContainsKey(attributeName))
          return dictionary[swdeTableName].Value[attributeName];
      return attributeName;

    }


  }
}
