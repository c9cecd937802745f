namespace SwdeFileModule
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Lets BinaryFormatter read only what the program's own files hold: the types of this library,
    /// primitives, strings, enums, arrays of those and the generic collections that carry them.
    /// Any other type (a delegate, a type of another library) stops the reading.
    /// </summary>
    public class SwdeSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName, true);
            if (!IsAllowed(type))
                throw new SerializationException("Niedozwolony typ w pliku: " + typeName);
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
                return IsAllowed(type.GetElementType());
            if (type.Assembly == typeof(SwdeSerializationBinder).Assembly || type.IsPrimitive || type.IsEnum
                || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                return true;
            if (!type.IsGenericType || type.Namespace != "System.Collections.Generic")
                return false;
            foreach (Type argument in type.GetGenericArguments())
                if (!IsAllowed(argument))
                    return false;
            return true;
        }
    }
}
