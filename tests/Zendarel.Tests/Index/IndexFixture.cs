using System.Collections;
using Zendarel.Documents;
using Zendarel.Index;
using Zendarel.Index.Builders;

namespace Zendarel.Tests.Index
{
    /// <summary>
    /// Documents with an analysed "body" (every one holds "fruit", even ones "red apple", odd ones
    /// "green pear") and a sortable "rank" equal to the document's number.
    /// </summary>
    static class IndexFixture
    {
        public static readonly Hashtable Words = new Hashtable { { "fruit", null }, { "red", null }, { "apple", null }, { "green", null }, { "pear", null } };

        public static Document Doc(int i)
        {
            Document doc = new Document();
            doc.Fields.Add(new Field("body", (i % 2 == 0 ? "red apple" : "green pear") + " fruit", FieldAttributes.Index | FieldAttributes.Analyse));
            doc.Fields.Add(new Field("rank", i, FieldAttributes.Sort));
            return doc;
        }

        /// <summary>
        /// A new index in a new folder through the builder, holding documents 0 to count-1.
        /// </summary>
        public static IndexManager Build(string path, int count, int mergeFactor)
        {
            IndexManager manager = IndexBuilder.Create(Words);
            manager.MergeFactor = mergeFactor;
            manager.OpenOrNew(path);
            for (int i = 0; i < count; i++)
            {
                manager.Add(Doc(i));
            }
            return manager;
        }

        public static IndexManager Reopen(string path)
        {
            IndexManager manager = IndexBuilder.Create(Words);
            manager.OpenOrNew(path);
            return manager;
        }
    }
}
