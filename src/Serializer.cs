/*
 * Saves and loads OutBase with BinaryFormatter, and loading resolves types through
 * SwdeSerializationBinder. Saving overwrites the file.
 */
namespace SwdeFileModule
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    public class Serializer
    {        

        public Serializer()
        {
            
        }
        public void SerializeObject(String filename, OutBase objectToSerialize)
        {
            try
            {
                using (Stream stream = File.Open(filename, FileMode.Create))
                {
                    BinaryFormatter formatter = new BinaryFormatter();

                    formatter.Serialize(stream, objectToSerialize);
                }
            }
            catch (Exception e)
            {
                // A save error is logged and swallowed, so the caller gets no other sign of it;
                // load errors do reach the caller.
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
            }
        }

        public OutBase DeSerializeObject(String filename)
        {
            using (Stream stream = File.Open(filename, FileMode.Open))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new SwdeSerializationBinder();

                return (OutBase)formatter.Deserialize(stream);
            }
        }
    }
}
