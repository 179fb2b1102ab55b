/*
 * Manages space blocks inside one underlying stream: each block object is built over that shared
 * stream, and the manager's read, seek and write abilities are the stream's own. Releasing a block
 * only marks its header unused, and clearing truncates the stream to zero length. Cloning flushes,
 * copies the whole stream into a new target and wraps that target in a new manager.
 */
using System.Collections.Generic;
using System.IO;
using Zendarel.Helpers;

namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// 线性空间管理器
    /// </summary>
    class SimpleTag : ISpaceManager
    {

        #region 私有成员
        private Stream MyStream;
        #endregion

        #region 构造函数
        public SimpleTag(Stream stream)
        {
            MyStream = stream;
        }
        #endregion

        #region ISpaceManager 成员

        public bool CanRead
        {
            get { return MyStream.CanRead; }
        }

        public bool CanSeek
        {
            get { return MyStream.CanSeek; }
        }

        public bool CanWrite
        {
            get { return MyStream.CanWrite; }
        }

        public long StreamLength
        {
            get { return MyStream.Length; }
        }

        /// <summary>
        /// Allocation is serialized on the stream object, while GetBlock builds a block at an
        /// existing position without locking.
        /// </summary>
        public ISpaceBlock Allocate(int size)
        {
            lock (MyStream)
            {
                return new SimpleTagBlock(MyStream, size);
            }
        }

        public ISpaceBlock GetBlock(long position)
        {
            return new SimpleTagBlock(MyStream, position);
        }

        public void Release(ISpaceBlock block)
        {
            // The cast uses as, so a header of another type leaves stbh null and the next line
            // throws NullReferenceException.
            SimpleTagBlockHead stbh = block.Header as SimpleTagBlockHead;
            stbh.Used = false;
        }

        public void Release(long position)
        {
            ISpaceBlock isb = GetBlock(position);
            Release(isb);
        }

        public void Flush()
        {
            MyStream.Flush();
        }

        public void Clear()
        {
            MyStream.SetLength(0);
        }

        public void Close()
        {
            MyStream.Close();
        }

        public ISpaceManager Clone()
        {
            MemoryStream mem = new MemoryStream();
            return Clone(mem);
        }

        public ISpaceManager Clone(string filename)
        {
            // FileMode.Create replaces any existing file; the returned manager holds the open
            // stream, and calling Close on it closes the file.
            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            return Clone(fs);
        }

        public ISpaceManager Clone(Stream newStream)
        {
            // Flushes first so buffered writes reach MyStream before it is copied.
            Flush();
            StreamHelper.CloneStream(MyStream,newStream);
            return new SimpleTag(newStream);
        }
        #endregion


        #region IEnumerable<ISpaceBlock> 成员

        public IEnumerator<ISpaceBlock> GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        #endregion

        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        #endregion
    }
}
