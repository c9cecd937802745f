/*
 * Keeps Attribute objects sorted by string key and adds no members of its own.
 */
using System;
using System.Collections.Generic;


namespace SwdeFileModule
{
  public class AttributeCollection:SortedList<string,Attribute>
  {

  }
}
