using System;
using System.Collections;


namespace Zendarel.Collections.SQLite
{
    /// <summary>
    /// 支持队列形式的存储
    /// </summary>
    public class SQLiteQueue : Queue
    {
        /// <summary>
        /// Creates the database file (overwriting it only when overWrite is set), closes it, then
        /// reopens it as a queue.
        /// </summary>
        public static SQLiteQueue Create(string fileName, bool overWrite,
            bool extraPerformance)
        {
            SQLiteList.Create(fileName, overWrite).Close();
            return new SQLiteQueue(fileName, extraPerformance);
        }

        public static SQLiteQueue Create(string fileName, bool overWrite)
        {
            return Create(fileName, overWrite, false);
        }

        public static SQLiteQueue Create(string fileName)
        {
            return Create(fileName, false, false);
        }

        /// <summary>
        /// Queue operations go to the wrapper over the SQLite list, not to the base Queue's
        /// storage.
        /// </summary>
        public SQLiteQueue(string fileName, bool extraPerformance)
        {
            this.slist = new SQLiteList(fileName, extraPerformance);
            this.queue = new QueueWrapper(this.slist);
        }

        public SQLiteQueue(string fileName) : this(fileName, false) { }

        /// <summary>
        /// These members hide Queue's with new rather than overriding them. A caller holding a
        /// plain Queue reference reaches the base's own empty storage, not the database.
        /// </summary>
        public new void Clear()
        {
            this.queue.Clear();
        }

        public new bool Contains(object value)
        {

            return this.queue.Contains(value);
        }

        public new void CopyTo(Array array, int index)
        {

            this.queue.CopyTo(array, index);
        }

        public new IEnumerator GetEnumerator()
        {

            return this.queue.GetEnumerator();
        }

        public new Object[] ToArray()
        {

            return this.queue.ToArray();
        }

        public new object Dequeue()
        {

            return this.queue.Dequeue();
        }

        public new void Enqueue(object value)
        {
            this.queue.Enqueue(value);
        }

        public new int Count
        {
            get
            {
                return this.queue.Count;
            }
        }

        public new object Peek()
        {

            return this.queue.Peek();
        }

        public void Flush()
        {
            this.slist.Flush();
        }

        /// <summary>
        /// Goes straight to the SQLite list, together with Flush and Close.
        /// </summary>
        public void Rollback()
        {
            this.slist.Rollback();
        }

        public void Close()
        {
            this.slist.Close();
        }

        private Queue queue;
        private SQLiteList slist;
    }
}
