/*
 * Wraps the top-level list of table reasoning nodes for binary serialization and merges saved
 * selections into it. The list is stored as a count plus entries ReasoningNodes_1 through
 * ReasoningNodes_N, numbered from 1, and is read back in the same order.
 */
namespace SwdeFileModule
{
    using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;

    [Serializable]
    public class ReasoningNodes : ISerializable
    {

        #region ISerializable Members

        private List<TableReasoningNode> Nodes;

        public ReasoningNodes(List<TableReasoningNode> nodes)
        {
            Nodes = nodes;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            int number = 0;
            info.AddValue("ReasoningNodesCount", Nodes.Count);
            foreach (TableReasoningNode node in Nodes)
            {
                number++;
                info.AddValue("ReasoningNodes_" + number, node);
            }
        }

        public void Adapt(ReasoningNodes nodeFromFile)
        {


            // Every in-memory node whose TableName matches a node from the file adapts to it, so
            // nodes sharing a name are all updated; nodes with no match are left unchanged.
            foreach (TableReasoningNode mInNode in nodeFromFile.Nodes)
            {
                foreach (TableReasoningNode node in Nodes)
                    if (node.TableName == mInNode.TableName)
                    {
                        node.Adapt(mInNode);
                    }
            }

        }

        public ReasoningNodes(SerializationInfo info, StreamingContext ctxt)
        {
            try
            {
                Nodes = new List<TableReasoningNode>();
                int count = (Int32)info.GetValue("ReasoningNodesCount", typeof(Int32));
                for (int i = 1; i <= count; i++)
                {
                    Nodes.Add((TableReasoningNode)info.GetValue("ReasoningNodes_" + i, typeof(TableReasoningNode)));
                }
            }
            catch (Exception e)
            {
                // A read failure is logged, and the list keeps the nodes read before it.
                ErrorContainer.ReportError(e.Message +" : " + e.StackTrace);
            }
        }

        #endregion
    }
    }
