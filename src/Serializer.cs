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
                Stream stream = File.Open(filename, FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
               
                formatter.Serialize(stream, objectToSerialize);
                stream.Close();
            }
            catch (Exception e)
            {
                ErrorContainer.ReportError(e.Message + " : " + e.StackTrace);
            }
        }

        public OutBase DeSerializeObject(String filename)
        {
            OutBase objectToSerialize;
            Stream stream = File.Open(filename, FileMode.Open);
            BinaryFormatter formatter = new BinaryFormatter();

           
            Object obj=formatter.Deserialize(stream);
            objectToSerialize=(OutBase)obj;
            stream.Close();
            return objectToSerialize;
        }
    }
}
