namespace Zendarel.Helpers
{
    ///<summary>
    ///程序集的帮助类
    ///</summary>
    ///<threadsafety static="true" instance="true"/>
    public static class AssemblyHelper
    {
        /// <summary>
        /// One cache shared by all four methods: entries are byte arrays, decoded strings, or null
        /// for a missing resource, and the key prefixes keep the different kinds of entry apart.
        /// </summary>
        private static System.Collections.Generic.IDictionary<string, object> m_TextCache;

        /// <summary>
        /// The cache is built once before first use, and the Synchronized static methods below all
        /// lock on this type, so only one call touches it at a time.
        /// </summary>
        static AssemblyHelper()
        {
            m_TextCache = new System.Collections.Generic.Dictionary<string, object>();
        }

        ///<summary>
        ///加载内嵌资源的流，请把要读取的文件作为内嵌的资源文件添加到项目中
        ///</summary>
        ///<param name="filename">文件名称</param>
        ///<returns>流，流的编码为UTF8</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static System.IO.Stream GetStream(string filename)
        {
            string key = string.Format("{0}", filename);
            if (!m_TextCache.ContainsKey(key))
            {
                // Looks only in the assembly that defines this class, so the file name must be
                // that assembly's full manifest resource name.
                System.Reflection.Assembly assembly = typeof(AssemblyHelper).Assembly;
                System.IO.Stream stream = assembly.GetManifestResourceStream(string.Format("{0}", filename));
                // Reads the whole resource into memory once; a missing resource is cached as null,
                // so later calls skip the lookup and also return null.
                m_TextCache.Add(key, stream == null ? null : new System.IO.BinaryReader(stream).ReadBytes((int)stream.Length));
            }
            // Each caller gets its own read-only MemoryStream over the shared bytes, with its own
            // position, and cannot change the cached copy.
            return m_TextCache[key] == null ? null : new System.IO.MemoryStream((byte[])m_TextCache[key], false);
        }

        ///<summary>
        ///加载内嵌资源的文本内容，请把要读取的文件作为内嵌的资源文件添加到项目中
        ///</summary>
        ///<param name="filename">文件名称</param>
        ///<returns>文本内容，文件的编码为UTF8</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetText(string filename)
        {
            string key = string.Format("file-text:{0}", filename);
            if (!m_TextCache.ContainsKey(key))
            {
                System.Text.StringBuilder buf = new System.Text.StringBuilder();
                // If the resource is missing, GetStream returns null and the StreamReader
                // constructor throws, so nothing is cached under this key; the reentrant lock lets
                // this nested synchronized call proceed.
                using (System.IO.StreamReader reader = new System.IO.StreamReader(AssemblyHelper.GetStream(filename), System.Text.Encoding.UTF8))
                    buf.Append(reader.ReadToEnd());
                m_TextCache.Add(key, buf.ToString());
            }
            return (string)m_TextCache[key];
        }

        ///<summary>
        ///加载内嵌资源的流，请把要读取的文件作为内嵌的资源文件添加到项目中
        ///</summary>
        ///<param name="type">类型</param>
        ///<param name="name">名称</param>
        ///<returns>流，流的编码为UTF8</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static System.IO.Stream GetStream(System.Type type, string name)
        {
            // The key combines the type's string form with the name, so the same name looked up
            // through types in different assemblies gets separate entries.
            string key = string.Format("{0},{1}", type, name);
            if (!m_TextCache.ContainsKey(key))
            {
                System.Reflection.Assembly assembly = type.Assembly;
                // The name is looked up as given in the type's assembly; the type's namespace is
                // not prepended.
                System.IO.Stream stream = assembly.GetManifestResourceStream(name);
                m_TextCache.Add(key, stream == null ? null : new System.IO.BinaryReader(stream).ReadBytes((int)stream.Length));
            }
            return m_TextCache[key] == null ? null : new System.IO.MemoryStream((byte[])m_TextCache[key], false);
        }

        ///<summary>
        ///加载内嵌资源的文本内容，请把要读取的文件作为内嵌的资源文件添加到项目中
        ///</summary>
        ///<param name="type">类型</param>
        ///<param name="name">名称</param>
        ///<param name="encoding">指定编码</param>
        ///<returns>文本内容</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetText(System.Type type, string name, System.Text.Encoding encoding)
        {
            // The encoding is not part of the key, so after the first call, later calls return the
            // text decoded with the first call's encoding.
            string key = string.Format("type-text:{0},{1}", type, name);
            if (!m_TextCache.ContainsKey(key))
            {
                System.Text.StringBuilder buf = new System.Text.StringBuilder();
                using (System.IO.StreamReader reader = new System.IO.StreamReader(AssemblyHelper.GetStream(type, name), encoding))
                    buf.Append(reader.ReadToEnd());
                m_TextCache.Add(key, buf.ToString());
            }
            return (string)m_TextCache[key];
        }
    }
}
