using System;

namespace Framework.Utils
{
    /// <summary>
    /// A System.Type kept by its assembly-qualified name so it can be serialized.
    /// </summary>
    [Serializable]
    public class SerializableSystemType
    {
        public string assemblyQualifiedName;

        /// <summary>
        /// Null when the stored name is empty or does not resolve.
        /// </summary>
        public Type SystemType
        {
            get
            {
                if (string.IsNullOrEmpty(assemblyQualifiedName))
                {
                    return null;
                }
                return Type.GetType(assemblyQualifiedName, false);
            }
        }
    }
}
