using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zendarel.IO
{
    /// <summary>
    /// Lets the formatter that reads a directory's header build only the types that a
    /// LogicDirectoryInfo is made of, so a header can bring in no other object.
    /// </summary>
    internal sealed class LogicDirectoryInfoBinder : SerializationBinder
    {
        private static readonly Type[] AllowedTypes = new Type[]
        {
            typeof(LogicDirectoryInfo), typeof(LogicStreamInfo), typeof(Dictionary<string, LogicStreamInfo>),
            typeof(KeyValuePair<string, LogicStreamInfo>), typeof(List<long>), EqualityComparer<string>.Default.GetType()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (Array.IndexOf(AllowedTypes, type) < 0)
                throw new SerializationException("A directory header may not hold " + typeName);
            return type;
        }
    }
}
