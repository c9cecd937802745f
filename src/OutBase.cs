/*
 * Holds the result of building a database: the mirror table collection and the SWDE header text.
 * Serialization writes and reads only Mirrors, so Header is null after deserialization. OutBase
 * also serves as its own serialization surrogate, and DynamicCast converts a value through a
 * public static conversion operator found by reflection.
 */
namespace SwdeFileModule
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    [Serializable]
    public class OutBase : ISerializable, ISerializationSurrogate
    {
        public BaseMirrorTableTypeCollection Mirrors;
        public string Header;

        /// <summary>
        /// As a surrogate, it fills this instance rather than o and returns it.
        /// </summary>
        public object SetObjectData(object o, SerializationInfo info, StreamingContext ctxt, ISurrogateSelector selector)
        {
            Mirrors = (BaseMirrorTableTypeCollection)info.GetValue("Mirrors", typeof(BaseMirrorTableTypeCollection));
            return this;
        }

        public void GetObjectData(object o, SerializationInfo info, StreamingContext ctxt)
        {
            this.GetObjectData(info, ctxt);
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Mirrors", this.Mirrors);
        }

        public OutBase()
        {
        }

        public OutBase(SerializationInfo info, StreamingContext ctxt)
        {
            Mirrors = (BaseMirrorTableTypeCollection)info.GetValue("Mirrors", typeof(BaseMirrorTableTypeCollection));
        }

        public static MethodInfo GetMethod(Type toSearch, String methodName, Type returnType, BindingFlags bindingFlags)
        {
            // Returns the first method with that name and the exact return type, or null if there
            // is none.
            return Array.Find<MethodInfo>(
                toSearch.GetMethods(bindingFlags), delegate(MethodInfo inf) { return inf.Name == methodName && inf.ReturnType == returnType; });
        }

        /// <summary>
        /// Searches only the runtime type of o, trying op_Implicit returning T first and then
        /// op_Explicit; it throws InvalidCastException when neither exists.
        /// </summary>
        public static T DynamicCast<T>(object o)
        {
            Type type = o.GetType();
            MethodInfo method = GetMethod(type, "op_Implicit", typeof(T), BindingFlags.Static | BindingFlags.Public);
            if (method == null)
            {
                method = GetMethod(type, "op_Explicit", typeof(T), BindingFlags.Static | BindingFlags.Public);
            }
            if (method == null)
                throw new InvalidCastException("Invalid Cast.");
            return (T)method.Invoke(null, new object[] { o });
        }
    }
}
