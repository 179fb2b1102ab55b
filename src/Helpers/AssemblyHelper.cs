/*
 * Loads embedded resources from assemblies and caches them in one static dictionary for the life
 * of the process. Each resource is read fully into a byte array once, and every later stream
 * request gets a new read-only MemoryStream over those cached bytes, so callers get their own read
 * positions and can dispose their streams freely. The text methods decode a resource through the
 * matching stream method and cache the resulting string under a separate key. All four methods are
 * Synchronized static methods, so they lock on the type and one runs at a time; a text method's
 * nested call to a stream method re-enters the same lock.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 程序集帮助类
    /// </summary>
    public static class AssemblyHelper
    {
        /// <summary>
        /// Maps a built key to a byte array for stream keys, a string for text keys, or null when a
        /// resource was not found, so a missing resource is looked up only once.
        /// </summary>
        private readonly static IDictionary<string, object> resources; //资源对象的缓存

        /// <summary>
        /// Runs once before first use, so the cache exists before any method reads it.
        /// </summary>
        static AssemblyHelper()
        {
            //初始化资源缓存
            resources = new Dictionary<String, object>();
        }

        /// <summary>
        /// 根据文件名在当前目录获取文件流
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>文件流</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining |
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] //函数同步
        public static Stream GetStream(string filename)
        {
            // The key is only a cache label; the lookup below does not use it as a path.
            string key = string.Format("file://./{0}", filename);
            //判断缓存中是否存在该文件流，如果不存在就通过程序集获得该资源
            if (!resources.ContainsKey(key))
            {
                // Resolves against the assembly that contains this helper, whatever assembly the
                // caller is in.
                Assembly assemb = typeof(AssemblyHelper).Assembly;
                // The manifest resource name is a fixed namespace prefix followed by the filename,
                // so the filename must use the resource's dotted naming, not a file-system path.
                Stream stream = assemb.GetManifestResourceStream(string.Format("info.tellemex.Zero.{0}", filename));
                // The whole resource is read into memory; a missing resource is cached as null so
                // later calls skip the assembly lookup.
                resources.Add(key, stream == null ? null : new BinaryReader(stream).ReadBytes((int)stream.Length));
            }
            // A new read-only stream per call lets callers share the cached bytes without sharing
            // a position.
            return resources[key] == null ? null : new MemoryStream((byte[])resources[key], false);
        }

        /// <summary>
        /// 根据文件名在当前目录获取文件的文本内容
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>文件文本内容</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining |
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] //函数同步
        public static string GetText(string filename)
        {
            // The "#string" suffix keeps decoded text apart from the byte-array entry of the same
            // file.
            string key = string.Format("file://./{0}#string", filename);
            //判断缓存中是否存在该文件文本内容，如果不存在就通过文件流获得该资源
            if (!resources.ContainsKey(key))
            {
                //创建字符串生成器
                StringBuilder sb = new StringBuilder();
                // Always decodes as UTF-8; if the resource is missing, GetStream returns null and
                // the StreamReader constructor throws, so nothing is cached for this key.
                using (StreamReader sr = new StreamReader(GetStream(filename), Encoding.UTF8))
                {
                    sb.Append(sr.ReadToEnd());
                }
                // Cached only after a successful read, so a failed decode is retried on the next
                // call.
                resources.Add(key, sb.ToString());
            }
            // Later calls return the same string instance without touching the resource again.
            return (string)resources[key];
        }

        /// <summary>
        /// 获得指定类在程序集的嵌套资源
        /// </summary>
        /// <param name="type">指定的类</param>
        /// <param name="name">嵌套资源名称</param>
        /// <returns>嵌套资源</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining |
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] //函数同步
        public static Stream GetStream(Type type, string name)
        {
            // Uses the type's full name and the resource name, so two types asking for the same
            // name get separate cache entries.
            string key = string.Format("type://{0}#{1}", type, name);
            //判断缓存中是否存在嵌套资源，如果不存在就通过Assembly对象对象获得嵌套资源
            if (!resources.ContainsKey(key))
            {
                // Resolves against the assembly that defines the given type.
                Assembly assemb = type.Assembly;
                // The name is used exactly as given, with no prefix added.
                Stream stream = assemb.GetManifestResourceStream(name);
                // Same full read and null caching as the filename overload.
                resources.Add(key, stream == null ? null : new BinaryReader(stream).ReadBytes((int)stream.Length));
            }
            // Each call gets its own read-only stream over the shared bytes.
            return resources[key] == null ? null : new MemoryStream((byte[])resources[key], false);
        }

        /// <summary>
        /// 获得指定类在程序集内嵌套资源的文本内容
        /// </summary>
        /// <param name="type">指定的类</param>
        /// <param name="name">嵌套资源名称</param>
        /// <param name="encoding">编码方式</param>
        /// <returns>指定目录下的文本</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining |
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] //函数同步
        public static string GetText(Type type, string name, Encoding encoding)
        {
            // The encoding is not part of the key, so after the first call for a type and name,
            // later calls get that first decoding whatever encoding they pass.
            string key = string.Format("type://{0}#{1}##string", type, name);
            //判断缓存中是否存在嵌套资源文本正文，如果不存在就通过Assembly对象对象获得嵌套资源的文本内容
            if (!resources.ContainsKey(key))
            {
                StringBuilder sb = new StringBuilder();
                // A missing resource makes GetStream return null, and the StreamReader constructor
                // then throws before anything is cached.
                using (StreamReader sr = new StreamReader(GetStream(type, name), encoding))
                {
                    sb.Append(sr.ReadToEnd());
                }
                // Stored under the text key, separate from the byte-array entry.
                resources.Add(key, sb.ToString());
            }
            return (string)resources[key];
        }
    }
}
