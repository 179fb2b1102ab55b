/*
 * Checks the SQLite-backed dictionary, list, queue and stack. Each is created on a file, changed,
 * closed and opened again from that file, and the test checks that contents and order survive the
 * reopen. The queue and stack are reopened through their constructors rather than Open.
 */
using System.Collections;
using System.Collections.Generic;
using Xunit;
using Zendarel.Collections.SQLite;
using Zendarel.Tests.Storage;

namespace Zendarel.Tests.SQLite
{
    public class SQLiteCollectionsTests
    {
        [Fact]
        public void DictKeepsEntriesAcrossReopen()
        {
            using (TempFolder tmp = new TempFolder())
            {
                SQLiteDict dict = SQLiteDict.Create(tmp.File("dict.db"));
                dict.Add("a", 1);
                // A null value is stored as an entry, so "b" is counted below and ContainsKey
                // still finds it after reopen.
                dict.Add("b", null);
                dict["c"] = "three";
                // Setting an existing key replaces its value, here 1 with 10.
                dict["a"] = 10;
                // Removing a key that is not there does not throw, and reading it returns null
                // rather than throwing.
                dict.Remove("missing");
                Assert.Equal(10, dict["a"]);
                Assert.Null(dict["missing"]);
                var entries = new Dictionary<object, object>();
                foreach (DictionaryEntry entry in dict)
                    entries.Add(entry.Key, entry.Value);
                // The enumeration yields a, b and c once each.
                Assert.Equal(3, entries.Count);
                Assert.Null(entries["b"]);
                // Removing "c" after enumerating is reflected on reopen, where "c" is gone and the
                // new "d" sits beside "a" and "b".
                dict.Remove("c");
                dict.Close();

                dict = SQLiteDict.Open(tmp.File("dict.db"));
                dict.Add("d", 4);
                Assert.Equal(10, dict["a"]);
                Assert.True(dict.ContainsKey("b"));
                Assert.False(dict.ContainsKey("c"));
                dict.Close();
            }
        }

        [Fact]
        public void ListKeepsOrderAcrossReopen()
        {
            using (TempFolder tmp = new TempFolder())
            {
                SQLiteList list = SQLiteList.Create(tmp.File("list.slt"));
                list.Add("a");
                list.Add("c");
                // Inserting at 1 shifts "c" to index 2, giving a, b, c.
                list.Insert(1, "b");
                // Add returns the new item's index, 3 for the fourth item.
                Assert.Equal(3, list.Add("d"));
                // RemoveAt(3) drops "d" before closing, so the reopened list holds a, b, c.
                list.RemoveAt(3);
                Assert.Equal("b", list[1]);
                list.Close();

                list = SQLiteList.Open(tmp.File("list.slt"));
                Assert.Equal(new object[] { "a", "b", "c" }, list.ToArray());
                list.Add("e");
                // Remove by value drops "a" while "e" was appended at the end, leaving b, c, e.
                list.Remove("a");
                list.Close();

                list = SQLiteList.Open(tmp.File("list.slt"));
                Assert.Equal(new object[] { "b", "c", "e" }, list.ToArray());
                list.Close();
            }
        }

        [Fact]
        public void QueueAndStackKeepTheirOrderAcrossReopen()
        {
            using (TempFolder tmp = new TempFolder())
            {
                SQLiteQueue queue = SQLiteQueue.Create(tmp.File("queue.slt"));
                SQLiteStack stack = SQLiteStack.Create(tmp.File("stack.slt"));
                foreach (int i in new[] { 1, 2, 3 })
                {
                    queue.Enqueue(i);
                    stack.Push(i);
                }
                Assert.Equal(1, queue.Dequeue());
                Assert.Equal(3, stack.Pop());
                ((Queue)queue).Enqueue(4);
                Assert.Equal(new object[] { 2, 3, 4 }, (IEnumerable)queue);
                Assert.Equal(3, ((ICollection)queue).Count);
                queue.Close();
                stack.Close();

                // The constructor opens the existing file with its contents rather than starting
                // empty.
                queue = new SQLiteQueue(tmp.File("queue.slt"));
                stack = new SQLiteStack(tmp.File("stack.slt"));
                Assert.Equal(3, queue.Count);
                Assert.Equal(2, queue.Dequeue());
                Assert.Equal(3, queue.Peek());
                // The stack held 1, 2, 3 and lost 3 before closing, so after reopen it pops 2 and
                // shows 1 on top.
                Assert.Equal(2, stack.Pop());
                Assert.Equal(1, stack.Peek());
                queue.Close();
                stack.Close();
            }
        }
    }
}
