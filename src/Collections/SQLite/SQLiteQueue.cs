/*
 * Keeps a queue's items in a SQLiteList file rather than in memory. Each overridden queue member
 * forwards to a QueueWrapper built on that list, while Flush, Rollback and Close go directly to
 * the list. Create first builds the file through SQLiteList.Create, closes that handle, and then
 * opens the file again through the constructor. A queue obtained from Create therefore works on
 * its own list instance, separate from the one used during creation.
 */
using System;
using System.Collections;


namespace Zendarel.Collections.SQLite
{
    /// <summary>
    /// 支持队列形式的存储
    /// </summary>
    public class SQLiteQueue : Queue
    {
        public static SQLiteQueue Create(string fileName, bool overWrite,
            bool extraPerformance)
        {
            // The list returned by creation is closed at once, because the queue opens its own
            // list on the same file in the next step.
            SQLiteList.Create(fileName, overWrite).Close();
            return new SQLiteQueue(fileName, extraPerformance);
        }

        public static SQLiteQueue Create(string fileName, bool overWrite)
        {
            // Defaults to not overwriting and no extra performance mode.
            return Create(fileName, overWrite, false);
        }

        public static SQLiteQueue Create(string fileName)
        {
            return Create(fileName, false, false);
        }

        public SQLiteQueue(string fileName, bool extraPerformance)
        {
            // The list must exist before the wrapper that is built on it, and it is also kept in
            // its own field because Flush, Rollback and Close need the list itself.
            this.slist = new SQLiteList(fileName, extraPerformance);
            this.queue = new QueueWrapper(this.slist);
        }

        public SQLiteQueue(string fileName) : this(fileName, false) { }

        public override void Clear()
        {
            this.queue.Clear();
        }

        public override bool Contains(object value)
        {

            return this.queue.Contains(value);
        }

        public override void CopyTo(Array array, int index)
        {

            this.queue.CopyTo(array, index);
        }

        public override IEnumerator GetEnumerator()
        {

            return this.queue.GetEnumerator();
        }

        public override Object[] ToArray()
        {

            return this.queue.ToArray();
        }

        public override object Dequeue()
        {

            return this.queue.Dequeue();
        }

        public override void Enqueue(object value)
        {
            this.queue.Enqueue(value);
        }

        public override int Count
        {
            get
            {
                return this.queue.Count;
            }
        }

        public override object Peek()
        {

            return this.queue.Peek();
        }

        /// <summary>
        /// Persistence calls bypass the wrapper and act on the underlying list.
        /// </summary>
        public void Flush()
        {
            this.slist.Flush();
        }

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
