using System.Collections;

namespace Zendarel.Collections
{
    /// <summary>
    /// A dictionary kept on disk, from string keys to serialised values.
    /// </summary>
    public interface IBHS : IDictionary
    {
        int Insert(string key, object value);
        bool ContainsKey(object key);
        void Flush();
        void Close();
    }
}
