/*
 * Wraps a 16-byte block header held in a byte array: byte 0 is the used flag, bytes 1 to 8 the
 * block size and bytes 9 to 12 the used length. Each setter marks the header modified, so a caller
 * can write out GetBytes and then call ResetModifyFlag.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zendarel.SpaceManagement {
    internal sealed class BoundTagBlockHead : ISpaceBlockHead {

        internal const int HeadSize = 16;

        private byte[] head;

        private bool modify;

        private bool disposed;

        internal bool Modified {
            get { return this.modify; }
        }

        public bool Used {
            get { return (head[0] == 0x01); }
            set { head[0] = (value ? (byte)1 : (byte)0); this.modify = true; }
        }

        public long BlockSize {
            get { return BitConverter.ToInt64(head, 1); }
            set { BitConverter.GetBytes(value).CopyTo(head, 1); this.modify = true; }
        }

        public int Capacity {
            // Space left for data after the header: a 64-byte block gives a capacity of 48.
            get { return (int)(this.BlockSize - (long)HeadSize); }
        }

        public int Size {
            get { return BitConverter.ToInt32(head, 9); }
            set { BitConverter.GetBytes(value).CopyTo(head, 9); this.modify = true; }
        }

        public bool Disposed {
            get {
                return this.disposed;
            }
            // Only an in-memory flag, not stored in the header bytes, so it does not set the
            // modified flag.
            set {
                this.disposed = value;
            }
        }

        /// <summary>
        /// 构造新创建的块
        /// </summary>
        internal BoundTagBlockHead() {
            this.head = null;
            this.modify = false;
            this.disposed = false;
            // Bytes not written here stay zero, so BlockSize is 0 until a caller sets it.
            head = new byte[HeadSize];
            head[0] = 0; //未使用的块
            BitConverter.GetBytes((int)0).CopyTo(head, 9); //已用长度：0
        }

        /// <summary>
        /// 构造从文件中读入的块
        /// </summary>
        internal BoundTagBlockHead(byte[] head) {
            this.head = null;
            this.modify = false;
            this.disposed = false;
            // The array is kept as given, not copied, so changes here show in the caller's buffer.
            this.head = head;
        }

        internal byte[] GetBytes() {
            // Returns the live array, not a copy.
            return this.head;
        }

        internal void ResetModifyFlag() {
            this.modify = false;
        }

    }

}
