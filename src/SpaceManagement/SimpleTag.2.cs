/*
 * Manages space blocks stored in one underlying stream and passes on that stream's read, seek,
 * write and length properties. Allocate creates a new SimpleTagBlock of a given size while holding
 * the stream's lock, while GetBlock wraps an existing position without locking. Releasing a block
 * only sets Used to false on its header. Clone flushes, copies the whole stream into a new memory
 * or file stream and wraps that copy in a new manager, and enumeration is handed to
 * SpaceBlockEnumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Zendarel.Helpers;

namespace Zendarel.SpaceManagement
{
    internal class SimpleTag : ISpaceManager, IEnumerable<ISpaceBlock>, IEnumerable
    {
        /// <summary>
        /// The single stream that holds the blocks; Close and Clear act on it directly, and
        /// Allocate uses it as its lock object.
        /// </summary>
        private Stream _stream;
        public bool CanRead
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                bool result = _stream.CanRead;
                return result;
            }
        }
        public bool CanSeek
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                bool result = _stream.CanSeek;
                return result;
            }
        }
        public bool CanWrite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                bool result = _stream.CanWrite;
                return result;
            }
        }
        public long StreamLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                long result = _stream.Length;
                return result;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimpleTag(Stream stream)
        {
            _stream = stream;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISpaceBlock Allocate(int size)
        {
            bool flag = default(bool);
            ISpaceBlock result;
            Stream obj = default(Stream);
            try
            {
                // Locking on the stream makes concurrent Allocate calls on this manager run one at
                // a time.
                Monitor.Enter((object)(obj = _stream), ref flag);
                result = new SimpleTagBlock(_stream, size);
            }
            finally
            {
                bool flag2 = flag;
                if (flag2)
                {
                    Monitor.Exit((object)obj);
                }
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISpaceBlock GetBlock(long position)
        {
            // Unlike Allocate, this takes no lock; the block is built from the given position in
            // the stream.
            ISpaceBlock result = new SimpleTagBlock(_stream, position);
            return result;
        }
        /// <summary>
        /// The header is cast to SimpleTagBlockHead, and the block is marked unused rather than
        /// removed from the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release(ISpaceBlock block)
        {
            ((block.Header as SimpleTagBlockHead)).Used = false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release(long position)
        {
            // A block object is built for the position first, so this release goes through the
            // same header path as a block passed in.
            ISpaceBlock block = GetBlock(position);
            Release(block);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
            _stream.Flush();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Truncates the stream to zero length, which discards every block at once.
            _stream.SetLength(0L);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            _stream.Close();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISpaceManager Clone()
        {
            // The copy lives only in memory and is tied to no file.
            MemoryStream newStream = new MemoryStream();
            ISpaceManager result = Clone(newStream);
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISpaceManager Clone(string filename)
        {
            // FileMode.Create overwrites an existing file, and FileShare.None keeps other handles
            // from opening it while the clone uses it.
            FileStream newStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            ISpaceManager result = Clone(newStream);
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISpaceManager Clone(Stream newStream)
        {
            // Flushing first lets buffered writes reach the stream before it is copied, so the
            // clone includes them.
            Flush();
            StreamHelper.CloneStream(_stream, newStream);
            ISpaceManager result = new SimpleTag(newStream);
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.Collections.Generic.IEnumerator<ISpaceBlock> GetEnumerator()
        {
            // Both enumerator methods build a new SpaceBlockEnumerator over this manager, so each
            // foreach starts from scratch.
            System.Collections.Generic.IEnumerator<ISpaceBlock> result = new SpaceBlockEnumerator(this);
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            IEnumerator result = new SpaceBlockEnumerator(this);
            return result;
        }
    }
}
