/*
 * Tests the storage collections. It checks a hash storage split into sub-stores that reopens from
 * a folder or from one stream's bytes, and a chunked list read back by index. It also checks queue
 * and stack wrappers that work directly on a given IList, and a list that refuses a second item
 * with the same property value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using Zendarel.Collections;
using Zendarel.Exceptions;
using Zendarel.IO;

namespace Zendarel.Tests.Storage
{
    public class CollectionTests
    {
        [Fact]
        public void BigHashStorageKeepsKeysOverReopenAndRemoval()
        {
            using (TempFolder tmp = new TempFolder())
            {
                // n = 0.05 and ResizeFactor 80: bhs0 has 5000 slots for the first 2500 keys, bhs1 the rest.
                BigHashStorage bhs = new BigHashStorage(new PhysicalDirectory(tmp.Path), 0.05, new BinaryFormatter()) { ResizeFactor = 80 };
                for (int i = 0; i < 6000; i++)
                    bhs.Add("key" + i, i);
                bhs.Close();

                // The storage is reopened from the same folder without the 0.05 argument and still
                // finds all 6000 keys.
                bhs = new BigHashStorage(new PhysicalDirectory(tmp.Path), new BinaryFormatter()) { ResizeFactor = 80 };
                Assert.Equal(6000, bhs.Count);
                // All 6000 keys come back distinct, so no key is listed twice across the two
                // sub-stores.
                Assert.Equal(6000, bhs.Keys.Cast<string>().Distinct().Count());
                for (int i = 0; i < 6000; i += 2)
                    bhs.Remove("key" + i);
                Assert.Equal(3000, bhs.Count);
                for (int i = 1; i < 6000; i += 2)
                    Assert.Equal(i, bhs["key" + i]);
                int seen = 0;
                IDictionaryEnumerator e = bhs.GetEnumerator();
                while (e.MoveNext()) seen++;
                // The enumerator visits exactly the 3000 remaining entries.
                Assert.Equal(3000, seen);
                bhs.Close();

                // Flush writes a key put into an existing sub-store: a copy of the flushed bytes holds it.
                MemoryStream ms = new MemoryStream();
                bhs = new BigHashStorage(new LogicDirectory(ms), 0.05, new BinaryFormatter());
                bhs.Add("a", 1);
                bhs.Flush();
                bhs.Add("b", 2);
                bhs.Flush();
                // A second storage is built over a copy of the stream's bytes taken after the
                // second Flush, so "b" must already be written into the existing sub-store.
                Assert.Equal(2, new BigHashStorage(new LogicDirectory(new MemoryStream(ms.ToArray())), new BinaryFormatter())["b"]);
            }
        }

        [Fact]
        public void BigListReadsItemsBackByIndexAfterReopen()
        {
            using (TempFolder tmp = new TempFolder())
            {
                BigList list = new BigList(new PhysicalDirectory(tmp.Path), new BinaryFormatter());
                for (int i = 0; i < 300; i++)
                    list.Add(new string((char)('a' + i % 26), i * 30));
                list.Close();

                list = new BigList(new PhysicalDirectory(tmp.Path), new BinaryFormatter());
                Assert.Equal(300, list.Count);
                for (int i = 0; i < 300; i++)
                    Assert.Equal(new string((char)('a' + i % 26), i * 30), list.Get(i, new BinaryFormatter()));
                list.Close();
            }
            using (TempFolder tmp = new TempFolder())
            {
                // With chunks of two, "a" stands in the first and the second chunk; Remove takes the first only.
                BigList list = new BigList(new PhysicalDirectory(tmp.Path), new BinaryFormatter()) { SubSize = 2 };
                foreach (string s in new[] { "a", "b", "a", "c" })
                    list.Add(s);
                list.Remove("a");
                // The second "a" stays in place between "b" and "c".
                Assert.Equal(new object[] { "b", "a", "c" }, Enumerable.Range(0, list.Count).Select(i => list[i]));
                list.Close();
            }
        }

        [Fact]
        public void WrappersServeAnIListAsQueueAndStack()
        {
            ArrayList items = new ArrayList();
            // The queue writes straight into the ArrayList: Dequeue takes the first item, and the
            // list then holds only 2.
            Queue queue = new QueueWrapper(items);
            queue.Enqueue(1);
            queue.Enqueue(2);
            Assert.Equal(2, queue.Count);
            Assert.Equal(1, queue.Dequeue());
            Assert.Equal(new object[] { 2 }, items.ToArray());

            // The stack works on the same list that now holds 2. Pop returns the pushed 3 and
            // leaves 2 on top.
            Stack stack = new StackWrapper(items);
            stack.Push(3);
            Assert.Equal(3, stack.Pop());
            Assert.Equal(2, stack.Peek());
        }

        class Named { public string Name { get; set; } }

        [Fact]
        public void UniqueListRefusesARepeatedKey()
        {
            // Uniqueness is judged by the value of the property named "Name".
            UniqueList<Named> list = new UniqueList<Named>("Name");
            list.Add(new Named { Name = "a" });
            list.Add(new Named { Name = "b" });
            Assert.Throws<ZendarelCollectionException>(() => list.Add(new Named { Name = "a" }));
            // Adding through the IList<Named> interface is refused as well, and the count stays at
            // 2.
            Assert.Throws<ZendarelCollectionException>(() => ((IList<Named>)list).Add(new Named { Name = "b" }));
            Assert.Equal(2, list.Count);
        }
    }
}
