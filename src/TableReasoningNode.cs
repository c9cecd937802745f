/*
 * A node in a tree of tables, carrying a reasoning direction, a relation, and head and selection
 * flags. Adapt copies saved selections onto the tree by matching table names level by level.
 * Serialization writes the fields and then the children numbered from 1. Parent is not stored; on
 * load, each child gets the node being constructed as its Parent.
 */
namespace SwdeFileModule
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;

    [Serializable]
    public class TableReasoningNode : ISerializable
    {
        public String TableName;
        public List<TableReasoningNode> Nodes = new List<TableReasoningNode>();
        /// <summary>
        /// A new node defaults to Backward reasoning and has no children.
        /// </summary>
        public Reasoning MReasoning = Reasoning.Backward;
        public bool Head;
        public bool Selected;
        public String Relation = "";
        public TableReasoningNode Parent;
        #region ISerializable Members

        public TableReasoningNode(TableReasoningNode parent)
        {
            Parent = parent;
        }

        public void Adapt(TableReasoningNode nodeFromFile)
        {
            // Selected is taken from the saved node only when the names match, the saved node is
            // not a head and its reasoning is Backward. Children are then matched by TableName and
            // adapted recursively, so every same-named child is updated.
            if (nodeFromFile.TableName == TableName && !nodeFromFile.Head && nodeFromFile.MReasoning==Reasoning.Backward)
            {
                Selected = nodeFromFile.Selected;
            }
            foreach (TableReasoningNode mInMemoryTypeTransform in nodeFromFile.Nodes)
            {
                foreach (TableReasoningNode node in Nodes)
                    if (node.TableName == mInMemoryTypeTransform.TableName)
                    {
                        node.Adapt(mInMemoryTypeTransform);
                    }
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
       {
            info.AddValue("Count", Nodes.Count);
            info.AddValue("Reasoning", MReasoning);
            info.AddValue("TableName",TableName);
            info.AddValue("Relation", Relation);
            info.AddValue("Head", Head);
            info.AddValue("Selected", Selected);
            Int32 number = 0;
            foreach (TableReasoningNode node in Nodes)
            {
                number++;
                info.AddValue("TableReasoningNode_" + number, node);
            }
        }

        public TableReasoningNode(SerializationInfo info, StreamingContext ctxt)
        {
            Nodes = new List<TableReasoningNode>();
            // Count gives how many TableReasoningNode_i entries to read, with i running from 1 to
            // Count.
            Int32 count=(Int32)info.GetValue("Count",typeof(Int32));
            MReasoning = (Reasoning) info.GetValue("Reasoning", typeof (Reasoning));
            TableName=(String) info.GetValue("TableName", typeof (String));
            Relation = (String)info.GetValue("Relation", typeof(String));
            Head = (Boolean) info.GetValue("Head", typeof (Boolean));
            Selected = (Boolean) info.GetValue("Selected", typeof (Boolean));
            for (int i=1 ; i<=count ;i++)
            {
                TableReasoningNode node = (TableReasoningNode) info.GetValue("TableReasoningNode_" + i, typeof (TableReasoningNode));
            node.Parent = this;
               Nodes.Add(node);
            }
        }

        #endregion
    }
}
