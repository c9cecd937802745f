/*
 * Lets a sorted name-to-mirror-table collection round-trip through binary serialization. It stores
 * an entry count plus numbered key and value pairs, and re-adds them in order when deserialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using System.Linq;

namespace SwdeFileModule
{
  [Serializable]
  public class BaseMirrorTableTypeCollection : SortedList<string, BaseMirrorTableType>, ISerializable
  {
    public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
    {
      info.AddValue("Count", this.Keys.Count);
      int i = 0;
      foreach(string key in this.Keys)
      {
        info.AddValue("k" + i.ToString(), key);
        // Keys and Values share sorted order, so index i pairs them: two entries give Count 2, k0,
        // v0, k1, v1. Storing the runtime type lets derived values round-trip.
        info.AddValue("v" + i.ToString(), this.Values[i], this.Values[i].GetType());
        i++;
      }
    }

    public BaseMirrorTableTypeCollection()
    {
    }

    public BaseMirrorTableTypeCollection(SerializationInfo info, StreamingContext ctxt)
    {
      int count = (int)info.GetValue("Count", typeof(int));

      for (int i = 0; i < count; i++)
      {
        this.Add((string)info.GetValue("k" + i.ToString(), typeof(string)),
          (BaseMirrorTableType)info.GetValue("v" + i.ToString(), typeof(BaseMirrorTableType)));
      }
    }
  }
}
