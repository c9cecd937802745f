/*
 * Creates a database table for every stored TableType and gathers the resulting mirror
 * descriptions into a collection keyed by type name.
 */
using System.Collections.Generic;

using System.Data.OleDb;

namespace SwdeFileModule
{
  public class TableTypesCollection:SortedList<string,TableType>
  {
    public BaseMirrorTableTypeCollection CreateTablesOn(OleDbConnection dataBase, TableCreatorTemplate template)

    {
      BaseMirrorTableTypeCollection coll = new BaseMirrorTableTypeCollection();

      BaseMirrorTableType bt;
      foreach (KeyValuePair<string, TableType> pr in this)
      {
        // These four fields are removed from the TableType itself before creation, so they never
        // become columns and stay removed afterwards.
        pr.Value.FieldAttributes.Remove("_Kod");
        pr.Value.FieldAttributes.Remove("_ST_OBJ");
        pr.Value.FieldAttributes.Remove("G5DTU");
        pr.Value.FieldAttributes.Remove("G5DTW");
        bt = pr.Value.CreateTableOn(dataBase,template);
        // Entries are keyed by Name rather than by this list's key, and a repeated Name throws.
        coll.Add(pr.Value.Name, bt);
      }

      return coll;

    }
  }
}
