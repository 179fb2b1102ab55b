/*
 * Keeps a set of named files inside one stream through a table that maps lower-cased names to
 * lists of block positions, with space allocated and released through an ISpaceManager. The block
 * at position 0 holds, in its first 8 bytes, the position of a second block that stores the table
 * serialized with BinaryFormatter and compressed. The constructors read that table back, and Flush
 * writes a fresh copy when the table is marked modified. Public members check the name, then go
 * through CreateNewStream, OpenStream or DeleteFile, which edit the table under a lock on the
 * instance and return LogicStream objects over the shared space manager. Subdirectories are
 * ordinary entries whose names start with DIR_PREFIX and are reopened as nested LogicDirectory
 * instances over their own stream.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Formatters.Binary;

using Zendarel.SpaceManagement;
using Zendarel.Helpers;
using Zendarel.Exceptions;

namespace Zendarel.IO {
    /// <summary>
    /// This class is responsible for directory handling.
    /// </summary>
    public class LogicDirectory : IDirectory {
        
        /// <summary>
        /// This value is used in the SearchFiles methods as a filter.
        /// </summary>
        private const string SEARCH_PATTERN_SPLITER = "*";

        /// <summary>
        /// This value is the process block size.
        /// </summary>
        private const int DIR_BLOCK_SIZE = 256;

        /// <summary>
        /// This value is the default size of new file blocks.
        /// </summary>
        private const int DEFAULT_SIZE = 65536;

        /// <summary>
        /// Table of entries keyed by normalized name; edits stay in memory until Flush serializes
        /// the whole table.
        /// </summary>
        private LogicDirectoryInfo logicDirectoryInfo;
        /// <summary>
        /// The block read at position 0, or the first block allocated for an empty stream; its
        /// first 8 bytes hold the position of the table block.
        /// </summary>
        private ISpaceBlock block;
        private ISpaceManager spaceManager;
        /// <summary>
        /// Only the public constructor sets this; the instances built by Clone leave it null, so
        /// their Path reports NON_SUPPORTED_TYPE.
        /// </summary>
        private readonly Stream stream;
         
        /// <summary>
        /// Builds a BoundTag space manager over the stream and either starts an empty table or
        /// loads the stored one through the pointer in the root block.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LogicDirectory(Stream stream) {
            this.logicDirectoryInfo = null;
            this.block = null;
            this.spaceManager = null;
            this.stream = stream; 

            if (!IsCompatible(stream)) {
                throw new ArgumentException(cro_zendarel.Strings.INVALID_DATA);
            }

            stream.Seek(0, SeekOrigin.Begin);
            spaceManager = new BoundTag(stream);

            // A zero-length stream is a new directory; Modified is set so the first Flush writes
            // the table and stores its position in the root block.
            if (spaceManager.StreamLength == 0) {
                // Create a new File Directory -----

                logicDirectoryInfo = new LogicDirectoryInfo();
                logicDirectoryInfo.Modified = true;

                // Alloc initial block
                block = spaceManager.Allocate(DIR_BLOCK_SIZE);
            }
            else {
                block = spaceManager.GetBlock(0);

                // A root block of size zero has never received a table pointer, so an empty table
                // is used instead of reading one.
                if (block.Header.Size > 0) {
                    using (MemoryStream ms = new MemoryStream()) {
                        // The pointer is an Int64 in the machine's byte order, written by Flush
                        // with BitConverter.GetBytes.
                        byte[] blockData = block.GetData(0, 8);
                        long infoPos = BitConverter.ToInt64(blockData, 0);

                        blockData = spaceManager.GetBlock(infoPos).GetData();
                        // The stored bytes are compressed by Flush and must be decompressed before
                        // deserializing.
                        blockData = CompressionHelper.Decompress(blockData);
                        ms.Write(blockData, 0, blockData.Length);

                        BinaryFormatter formatter = new BinaryFormatter() { Binder = new LogicDirectoryInfoBinder() };
                        ms.Seek(0, SeekOrigin.Begin);
                        // The cast uses as, so data of another type yields a null table rather
                        // than an exception here.
                        logicDirectoryInfo = formatter.Deserialize(ms) as LogicDirectoryInfo;
                        blockData = null;
                    }
                }
                else {
                    logicDirectoryInfo = new LogicDirectoryInfo();
                }
            }
        }

        /// <summary>
        /// Used by the Clone methods; each of them calls Flush first, so a copied non-empty space
        /// already holds a table pointer in block 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal LogicDirectory(ISpaceManager spaceManager) {
            this.logicDirectoryInfo = null;
            this.block = null;
            this.spaceManager = null;

            this.spaceManager = spaceManager;

            if (spaceManager.StreamLength == 0) {
                // Create a new File Directory -----

                logicDirectoryInfo = new LogicDirectoryInfo();

                // Alloc initial block
                block = spaceManager.Allocate(DIR_BLOCK_SIZE);

            }
            else {
                block = spaceManager.GetBlock(0);
                using (MemoryStream ms = new MemoryStream()) {

                    byte[] blockData = block.GetData(0, 8);
                    long infoPos = BitConverter.ToInt64(blockData, 0);

                    blockData = spaceManager.GetBlock(infoPos).GetData();
                    blockData = CompressionHelper.Decompress(blockData);
                    ms.Write(blockData, 0, blockData.Length);

                    BinaryFormatter formatter = new BinaryFormatter() { Binder = new LogicDirectoryInfoBinder() };
                    ms.Seek(0, SeekOrigin.Begin);
                    logicDirectoryInfo = formatter.Deserialize(ms) as LogicDirectoryInfo;
                    blockData = null;

                }
            }
        }

        /// <summary>
        /// Creates a file whose first block is requested at DEFAULT_SIZE, 65536 bytes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Stream CreateNewStream(string filename, bool overwrite) {
            //Create new stream
            int blockSize = DEFAULT_SIZE;

            Stream retVal = CreateNewStream(filename, blockSize, overwrite);
            return retVal;
        }

        /// <summary>
        /// Names are lower-cased and trimmed before lookup, so "A.txt " and "a.txt" are the same
        /// entry; an existing entry is deleted when overwrite is set and otherwise raises
        /// IOException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Stream CreateNewStream(string filename, int blocksize, bool overwrite) {
            ISpaceBlock block;

            // DeleteFile and OpenStream take this same lock again, which a Monitor allows for the
            // thread that already holds it.
            lock (this) {
                filename = filename.ToLower().Trim();
                if (logicDirectoryInfo.ContainsKey(filename)) {
                    if (overwrite) {
                        DeleteFile(filename);
                    }
                    else {
                        throw new System.IO.IOException(cro_zendarel.Strings.FILE_ALREADY_EXISTS);
                    }
                }

                // Alloc first block
                block = spaceManager.Allocate(blocksize);
                            
                // Set properties into the table
                logicDirectoryInfo.Add(filename, new LogicStreamInfo());
                // The entry lists block positions; DeleteFile enumerates these positions to
                // release them.
                logicDirectoryInfo[filename].Add(block.Position);
                logicDirectoryInfo[filename].Capacity += block.Header.Capacity;
                // BlockOffset stores the running capacity after each block, the end offset of that
                // block: a first block reporting capacity 65536 gives Capacity 65536 and
                // BlockOffset [65536].
                logicDirectoryInfo[filename].BlockOffset.Add(logicDirectoryInfo[filename].Capacity);

                return OpenStream(filename);
            }
        }

        /// <summary>
        /// Releases every block position listed for the name, then removes the entry; an unknown
        /// name raises IOException and releases nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeleteFile(string name) {
            lock (this) {
                name = name.ToLower().Trim();

                // Checks if the file exists.
                if (!logicDirectoryInfo.ContainsKey(name)) {
                    throw new System.IO.IOException(cro_zendarel.Strings.NON_EXISTING_FILE);
                }

                // Release all the File Blocks
                foreach (long position in logicDirectoryInfo[name]) {
                    spaceManager.Release(position);
                }

                logicDirectoryInfo.Remove(name);
            }
        }

        /// <summary>
        /// Passes the table's own LogicStreamInfo entry, not a new one, together with the shared
        /// space manager, so every stream opened on a name works on the same entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Stream OpenStream(string filename) {
            LogicStreamInfo info;

            lock (this) {
                filename = filename.ToLower();

                info = null;
                if (!logicDirectoryInfo.ContainsKey(filename)) {
                    throw new System.IO.IOException(cro_zendarel.Strings.NON_EXISTING_FILE);
                }
                info = logicDirectoryInfo[filename];

                // Create the new stream over the information structure.
                Stream stream = new LogicStream(filename, spaceManager, info);
                return stream;
            }
        }

        /// <summary>
        /// A null stream is neither a FileStream nor a MemoryStream, so it falls through to
        /// NON_SUPPORTED_TYPE.
        /// </summary>
        public string Path {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                if (stream is FileStream) {
                    return (stream as FileStream).Name;
                }
                else if (stream is MemoryStream) {
                    return cro_zendarel.Strings.MEM_DIR;
                }
                else {
                    return cro_zendarel.Strings.NON_SUPPORTED_TYPE;
                }
            }
        }

        /// <summary>
        /// Takes a snapshot of the keys under the lock and drops the ones starting with DIR_PREFIX;
        /// later edits do not change a returned array.
        /// </summary>
        public string[] FileNames {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                List<string> list;

                lock (this) {
                    list = new List<string>(logicDirectoryInfo.Keys);
                    list = list.FindAll(delegate(string name) {
                        return !name.StartsWith(cro_zendarel.Strings.DIR_PREFIX);
                    });
                    return list.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds the full FileNames array on each call just to count it.
        /// </summary>
        public int FileCount {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                int c = FileNames.Length;
                return c;
            }
        }

        public int DirectoryCount {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                int c = DirectoryNames.Length;
                return c;
            }
        }

        /// <summary>
        /// Names come back as stored, with DIR_PREFIX still in front.
        /// </summary>
        public string[] DirectoryNames {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                List<string> list;

                lock (this) {
                    list = new List<string>(logicDirectoryInfo.Keys);
                    list = list.FindAll(delegate(string name) {
                        return name.StartsWith(cro_zendarel.Strings.DIR_PREFIX);
                    });
                    return list.ToArray();
                }
            }
        }

        /// <summary>
        /// Each "*" becomes "\w*" and every other character keeps its regex meaning; the match is
        /// not anchored and ignores case, so "a*.txt" becomes "a\w*.txt" and matches "xa1.txt",
        /// since the dot matches any character and the match may start anywhere.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] SearchFiles(string searchPattern) {
            lock (this) {
                List<string> list = new List<string>();
                Regex regex = new Regex(searchPattern.Replace(SEARCH_PATTERN_SPLITER, @"\w*"), RegexOptions.IgnoreCase | RegexOptions.Compiled);

                // FileNames takes the same lock again, which is allowed for the thread already
                // holding it.
                foreach (string name in FileNames) {
                    if (regex.Match(name).Success) {
                        list.Add(name);
                    }
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Patterns are tested against the stored names, which include DIR_PREFIX, with the same
        /// "*" to "\w*" rewrite and unanchored matching as SearchFiles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] SearchDirectories(string searchPattern) {
            lock (this) {
                List<string> list = new List<string>();
                Regex regex = new Regex(searchPattern.Replace(SEARCH_PATTERN_SPLITER, @"\w*"), RegexOptions.IgnoreCase | RegexOptions.Compiled  );

                foreach (string name in DirectoryNames) {
                    if (regex.Match(name).Success) {
                        list.Add(name);
                    }
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Replaces any existing file of the same name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stream New(string filename) {
            return New(filename, true);
        }

        /// <summary>
        /// With overwrite false, an existing name raises IOException from CreateNewStream.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stream New(string filename, bool overwrite) {
            if (!IsFileNameValid(filename)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_FILE_NAME);
            }

            return CreateNewStream(filename, overwrite);
        }

        /// <summary>
        /// The entry is created with overwrite false, so an existing directory of that name raises
        /// IOException; the nested directory is built over the new entry's LogicStream.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IDirectory NewDirectory(string dirname) {
            if (!IsFileNameValid(dirname)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_DIRECTORY_NAME);
            }

            Stream stream = CreateNewStream(cro_zendarel.Strings.DIR_PREFIX + dirname, false);

            IDirectory retVal = new LogicDirectory(stream);
            return retVal;
        }

        /// <summary>
        /// Forwards a buffer size of 32768.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stream Open(string filename) {
            if (!IsFileNameValid(filename)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_FILE_NAME);
            }

            return Open(filename, 32768);
        }

        /// <summary>
        /// An unknown name raises IOException from OpenStream.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stream Open(string filename, int bufferSize) {
            if (!IsFileNameValid(filename)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_FILE_NAME);
            }

            return OpenStream(filename);
        }

        /// <summary>
        /// The prefixed name goes through Open, which checks it with IsFileNameValid again before
        /// OpenStream looks it up.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IDirectory OpenDirectory(string dirname) {
            if (!IsFileNameValid(dirname)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_DIRECTORY_NAME);
            }
            Stream stream = this.Open(cro_zendarel.Strings.DIR_PREFIX + dirname);

            return new LogicDirectory(stream);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stream OpenOrNew(string filename) {
            if (!IsFileNameValid(filename)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_FILE_NAME);
            }

            return OpenOrNew(filename, 32768);
        }

        /// <summary>
        /// Existing files are opened; otherwise New creates one, which takes the overwrite path
        /// only for an existing name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Stream OpenOrNew(string filename, int bufferSize) {
            if (!IsFileNameValid(filename)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_FILE_NAME);
            }

            if (this.Exists(filename)) {
                return Open(filename, bufferSize);
            }
            else {
                return New(filename);
            }
        }

        /// <summary>
        /// The existence check uses the prefixed, lower-cased and trimmed name, the same key
        /// NewDirectory creates.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IDirectory OpenOrNewDirectory(string dirname) {
            if (ExistsDirectory(dirname)) {
                IDirectory retVal = OpenDirectory(dirname);
                return retVal;
            }
            else {
                IDirectory retVal = NewDirectory(dirname);
                return retVal;
            }
        }

        /// <summary>
        /// Frees the file's blocks through the space manager and drops its entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(string filename) {
            if (!IsFileNameValid(filename)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_FILE_NAME);
            }

            DeleteFile(filename);
        }

        /// <summary>
        /// Removes the directory entry and releases the blocks of its stream, along with any
        /// content it holds in them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteDirectory(string dirname) {
            DeleteFile(cro_zendarel.Strings.DIR_PREFIX + dirname);
        }

        /// <summary>
        /// Uses the same lower-case and trim normalization as CreateNewStream and DeleteFile.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Exists(string filename) {
            bool retVal;

            if (!IsFileNameValid(filename)) {
                throw new ZendarelIOException(cro_zendarel.Strings.INV_FILE_NAME);
            }

            lock (this) {
                retVal = logicDirectoryInfo.ContainsKey(filename.ToLower().Trim());
            }

            return retVal;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ExistsDirectory(string dirname) {
            bool retVal;
            lock (this) {
                // Only dirname is normalized; DIR_PREFIX is prepended as it stands.
                retVal = logicDirectoryInfo.ContainsKey(cro_zendarel.Strings.DIR_PREFIX + dirname.ToLower().Trim());
            }

            return retVal;
        }

        /// <summary>
        /// Writes a new table copy only when Modified is set, but flushes the space manager on
        /// every call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Flush() {
            lock (this) {
                if (logicDirectoryInfo.Modified) {
                    // Modified is cleared before the write, so a failure further down leaves the
                    // flag false.
                    logicDirectoryInfo.Modified = false;
                    // Serialize the info structure into raw data
                    byte[] infoStreamBytes = null;

                    using (MemoryStream ms = new MemoryStream()) {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(ms, logicDirectoryInfo);
                        infoStreamBytes = ms.ToArray();
                    }

                    // Compress the serialized data
                    infoStreamBytes = CompressionHelper.Compress(infoStreamBytes);

                    byte[] blockData = null;

                    // A root block of size zero holds no pointer yet, so there is no old table
                    // block to release.
                    if (block.Header.Size > 0) {
                        blockData = block.GetData(0, 8);
                        long infoPos = BitConverter.ToInt64(blockData, 0);

                        // A pointer of 0 would name the root block itself, which is read with
                        // GetBlock(0), so only positive positions are released.
                        if (infoPos > 0) {
                            spaceManager.Release(infoPos);
                        }
                    }

                    // The old table block is released before this allocation, and the new block is
                    // sized to the compressed bytes: 1000 compressed bytes request a block of
                    // 1000.
                    ISpaceBlock infoBlock = spaceManager.Allocate(infoStreamBytes.Length);

                    infoBlock.SetData(infoStreamBytes);
                    infoStreamBytes = null;
                    blockData = BitConverter.GetBytes(infoBlock.Position);
                    // The new position is written as 8 bytes at offset 0 of the root block, where
                    // both constructors read it.
                    block.SetData(blockData, 0);

                    // The table block is flushed before the root block that points to it.
                    infoBlock.Flush();
                    block.Flush();
                }
                spaceManager.Flush();
            }
        }

        /// <summary>
        /// Flush runs first so the table and its pointer are written before the space manager
        /// closes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close() {
            lock (this) {
                Flush();
                spaceManager.Close();
            }
        }

        /// <summary>
        /// Flushing first makes the copied space hold the current table and pointer, which the
        /// internal constructor then reads back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IDirectory Clone() {
            lock (this) {
                Flush();
                ISpaceManager cloneSM = spaceManager.Clone();

                return new LogicDirectory(cloneSM);
            }
        }

        /// <summary>
        /// Same as Clone, with the space manager's copy made into the named file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IDirectory Clone(string filename) {
            lock (this) {
                Flush();
                ISpaceManager cloneSM = spaceManager.Clone(filename);

                return new LogicDirectory(cloneSM);
            }
        }

        /// <summary>
        /// Same as Clone, with the space manager's copy written to the given stream.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IDirectory Clone(Stream newStream) {
            lock (this) {
                Flush();
                ISpaceManager cloneSM = spaceManager.Clone(newStream);

                return new LogicDirectory(cloneSM);
            }
        }

        /// <summary>
        /// The name must be one or more word characters, dots, hyphens or "|" (inside the brackets
        /// "|" is a literal), followed by a last character that is not "/"; "a" fails for being one
        /// character, "ab" and "a.b" pass, "a/" fails.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsFileNameValid(string filename) {
            bool retVal = Regex.Match(filename, @"^[\w|\.|\-]+[^\/]$").Success;
            return retVal;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsCompatible(Stream nstream) {
            bool retVal = true;
            return retVal;
        }
    } // end class LogicDirectory
} // end namespace Zendarel.IO
