/*
 * Saves and loads ReasoningNodes with BinaryFormatter. Saving overwrites the file, loading
 * resolves types through SwdeSerializationBinder, and errors from either call reach the caller.
 */
namespace SwdeFileModule
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    public class ReasoningNodesSerializer
    {

        public ReasoningNodesSerializer()
        {
           
        }
        public void SerializeObject(String filename, ReasoningNodes objectToSerialize)
        {
            using (Stream stream = File.Open(filename, FileMode.Create))
            {
                BinaryFormatter formatter = new BinaryFormatter();

                formatter.Serialize(stream, objectToSerialize);
            }
        }

        public ReasoningNodes DeSerializeObject(String filename)
        {
            using (Stream stream = File.Open(filename, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder is set only for loading, where the stored type names must be
                // resolved.
                formatter.Binder = new SwdeSerializationBinder();

                return (ReasoningNodes)formatter.Deserialize(stream);
            }
        }
    }
}
