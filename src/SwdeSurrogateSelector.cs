/*
 * Supplies serialization surrogates for types whose full name begins with Swde, such as
 * SwdeFileModule.OutBase. It creates a fresh instance of that type with the parameterless
 * constructor and returns it as the surrogate, so the type must implement ISerializationSurrogate.
 * Other types get no surrogate, and the chained next selector is stored and returned but never
 * consulted.
 */
namespace SwdeFileModule
{
    using System;
    using System.Runtime.Serialization;

    public class SwdeSurrogateSelector : ISurrogateSelector
    {
        private ISurrogateSelector nextSelector;

        #region ISurrogateSelector Members

        public void ChainSelector(ISurrogateSelector selector)
        {
            nextSelector = selector;
        }

        public ISurrogateSelector GetNextSelector()
        {
            return nextSelector;
        }

        public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
        {
            if (type.FullName.Substring(0, 4) == "Swde")
            {
                // Type.GetType with a name that has no assembly part searches only the calling
                // assembly and the core library.
                Type newType = Type.GetType(type.Namespace + "." + type.Name);
                System.Reflection.ConstructorInfo ctInfo = newType.GetConstructor(new Type[] {}) ;
                object rt = ctInfo.Invoke(new object[] { });
                selector = this;
                return (ISerializationSurrogate)rt;
            }
            else
            {
                selector = this;
                return null;
            }
        }

        #endregion
    }
}
