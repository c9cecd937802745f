/*
 * Stores filter data through ISerializable under numbered keys. FilterNodeContainer writes "Count"
 * and then each node as "ContainerNode_1" up to "ContainerNode_n", and its deserializing
 * constructor reads them back with the same keys. FieldSelector writes its MFieldAttribute and
 * then hands the same SerializationInfo to the subclass's SerializeMe. A subclass's deserializing
 * constructor calls GetSerialized to restore that attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SwdeFileModule
{
    [Serializable()]
    public class FilterNodeContainer : ISerializable
    {
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Count", Container.Count);
            int i = 0;
            foreach (FilterNode node in Container)
            {
                // i is incremented before the key is built, so keys start at 1, which matches the
                // reader's loop from 1 to Count.
                i++;
                info.AddValue("ContainerNode_" + i, node);
            }
        }
        
        public List<FilterNode> Container = new List<FilterNode>();

        public FilterNodeContainer()
        { }

        public FilterNodeContainer(SerializationInfo info, StreamingContext ctxt)
        {
            int Count=(int)info.GetValue("Count", typeof(int));
            for (int i = 1; i <= Count; i++)
            {
                Container.Add((FilterNode)info.GetValue("ContainerNode_" + i, typeof(FilterNode)));
            }
        }
    }
     [Serializable()]
    public abstract class FieldSelector : ISerializable
    {
        public FieldAttribute MFieldAttribute;

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("MFieldAttribute", MFieldAttribute);
            // Subclass values go into the same info as the attribute, so their key names must not
            // reuse "MFieldAttribute".
            SerializeMe(info,ctxt);
        }

        public void GetSerialized(SerializationInfo info, StreamingContext ctxt)
        {
            // This only restores the shared attribute; each subclass still reads its own keys.
            this.MFieldAttribute = (FieldAttribute)info.GetValue("MFieldAttribute", typeof(FieldAttribute));
        }

        public abstract string GetChecker();
        public abstract void SerializeMe(SerializationInfo info, StreamingContext ctxt);
   }
}
