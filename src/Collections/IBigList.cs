using System.Collections;
using System.Runtime.Serialization;

namespace Zendarel.Collections
{
    /// <summary>
    /// A list kept on disk whose items are stored serialised.
    /// </summary>
    public interface IBigList : IList
    {
        object Get(int index, IFormatter formatter);
        void Flush();
        void Close();
    }
}
