/*
 * Collection of Relation objects kept sorted by their string keys.
 */
using System.Collections.Generic;


namespace SwdeFileModule
{
  public class RelationCollection : SortedList<string, Relation>
  {

  }
}
