using System;
using System.Collections;
using Zendarel.Documents;
using Zendarel.Index;
using Zendarel.Index.Builders;
using Zendarel.Tests.Storage;

namespace Zendarel.Tests.Search
{
    /// <summary>
    /// Two indexes made by the index builder: Big holds 25 documents over three segments, Small 5.
    /// Document i's body holds apple when i is even (twice when i % 4 == 0), banana when i % 3 == 0,
    /// cherry when i % 5 == 0 and apricot when i == 7; n is i (a sort field); tag is the index's
    /// letter and i % 4.
    /// </summary>
    public sealed class SearchIndexes : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();
        public readonly IndexManager Big, Small;

        public SearchIndexes()
        {
            Big = Build("a", 25);
            Small = Build("b", 5);
        }

        private IndexManager Build(string name, int count)
        {
            string dir = _folder.File(name);
            IndexManager index = IndexBuilder.Create(new Hashtable { { "apple", null }, { "apricot", null }, { "banana", null }, { "cherry", null } });
            index.OpenOrNew(dir);
            for (int i = 0; i < count; i++)
            {
                string body = "kiwi" + (i % 2 == 0 ? " apple" : "") + (i % 4 == 0 ? " apple" : "") + (i % 3 == 0 ? " banana" : "")
                    + (i % 5 == 0 ? " cherry" : "") + (i == 7 ? " apricot" : "");
                Document doc = new Document();
                doc.Fields.Add(new Field("body", body, FieldAttributes.Index | FieldAttributes.Analyse));
                doc.Fields.Add(new Field("n", i, FieldAttributes.Sort));
                doc.Fields.Add(new Field("tag", name + i % 4, FieldAttributes.Index));
                index.Add(doc);
            }
            return index;
        }

        public void Dispose()
        {
            Big.Close();
            Small.Close();
            _folder.Dispose();
        }
    }
}
