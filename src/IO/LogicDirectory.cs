/*
 * Stores a tree of named files and subdirectories inside one stream, using an ISpaceManager to
 * split that stream into blocks. A LogicDirectoryInfo maps each lowercased name to a
 * LogicStreamInfo, which lists the block positions and capacity of that entry. The block at
 * position 0 holds, in its first 8 bytes, the Int64 position of another block with the compressed,
 * BinaryFormatter-serialized directory map. Constructors load the map through that pointer, and
 * Flush writes it back the same way. Subdirectories are entries whose keys carry the "\~" prefix,
 * and each one is read as a nested LogicDirectory over that entry's LogicStream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Zendarel.SpaceManagement;
using Zendarel.Exceptions;
using System.Runtime.Serialization.Formatters.Binary;
using Zendarel.Helpers;

namespace Zendarel.IO
{
    /// <summary>
    /// 逻辑目录
    /// </summary>
    public class LogicDirectory : IDirectory
    {
        #region 成员与常量
        /// <summary>
        /// Name-to-entry map for this directory, shared under lock(this) by every member that reads
        /// or changes entries.
        /// </summary>
        private LogicDirectoryInfo m_DirInfo;
        /// <summary>
        /// Header block whose first 8 bytes hold the position of the serialized map; Flush rewrites
        /// those bytes each time it saves the map.
        /// </summary>
        private ISpaceBlock m_DirInfoBlock;
        private ISpaceManager m_SpaceManager;
        private Stream m_Stream;

        /// <summary>
        /// Wildcard in search patterns, replaced by the regex ".+" before matching.
        /// </summary>
        private const string m_AllConstant = "*";
        /// <summary>
        /// Size requested for the header block when the stream is empty; only its first 8 bytes are
        /// used, for the pointer.
        /// </summary>
        private const int m_DefaultDirInitialSize = 1 * 256;
        /// <summary>
        /// Reserve of 64 KB given to each new file or subdirectory entry when no size is passed.
        /// </summary>
        private const int m_DefaultInitialSize = 64 * 1024;
        #endregion

        #region 构造函数
        /// <summary>
        /// 主构造函数
        /// </summary>
        /// <param name="stream">流</param>
        public LogicDirectory(System.IO.Stream stream)
        {

            m_DirInfo = null;
            m_DirInfoBlock = null;
            m_SpaceManager = null;

            m_Stream = stream;

            // TestStreamCredible returns true for every stream, so this check never throws as
            // written.
            if (!TestStreamCredible(stream))
                throw new ArgumentException("The stream is not credible");

            stream.Seek(0, SeekOrigin.Begin);

            m_SpaceManager = new BoundTag(stream);

            // An empty stream means a new directory: create an empty map marked Modified so the
            // first Flush writes it, and allocate the header block.
            if (m_SpaceManager.StreamLength == 0)
            {
                m_DirInfo = new LogicDirectoryInfo();
                m_DirInfo.Modified = true;
                m_DirInfoBlock = m_SpaceManager.Allocate(m_DefaultDirInitialSize);
            }
            else
            {
                // Existing stream: the header is read from position 0, the same place Flush stores
                // the pointer.
                m_DirInfoBlock = m_SpaceManager.GetBlock(0);

                // A header of size 0 holds no pointer yet, so an empty map is used instead of
                // reading one.
                if (m_DirInfoBlock.Header.Size > 0)
                {
                    using (MemoryStream _Memory = new MemoryStream())
                    {
                        // Read the 8-byte pointer, load and decompress the block it names, then
                        // deserialize the map. This reverses the order Flush uses: serialize,
                        // compress, allocate, store the pointer.
                        byte[] _Key = m_DirInfoBlock.GetData(0, 8);
                        long _Position = BitConverter.ToInt64(_Key, 0);
                        byte[] _Data = m_SpaceManager.GetBlock(_Position).GetData();
                        _Data = Zendarel.Helpers.CompressionHelper.Decompress(_Data);
                        _Memory.Write(_Data, 0, _Data.Length);

                        // The LogicDirectoryInfoBinder controls which types the formatter resolves
                        // while deserializing.
                        BinaryFormatter _BinaryFormatter = new BinaryFormatter() { Binder = new LogicDirectoryInfoBinder() };
                        _Memory.Seek(0, SeekOrigin.Begin);
                        // The "as" cast leaves m_DirInfo null if the data deserializes to some
                        // other type.
                        m_DirInfo = _BinaryFormatter.Deserialize(_Memory) as LogicDirectoryInfo;
                        _Data = null;
                    }
                }
                else
                {
                    m_DirInfo = new LogicDirectoryInfo();
                }
            }
            
        }

        /// <summary>
        /// 用于空间管理器的构造方法
        /// </summary>
        /// <param name="spaceManager"></param>
        internal LogicDirectory(ISpaceManager spaceManager)
        {
            m_DirInfo = null;
            m_DirInfoBlock = null;
            m_SpaceManager = null;
           
            // Used by Clone: the cloned space manager already wraps the copied stream, so no
            // Stream is kept and m_Stream stays null.
            m_SpaceManager = spaceManager;

            if (m_SpaceManager.StreamLength == 0)
            {
                m_DirInfo = new LogicDirectoryInfo();
                m_DirInfoBlock = m_SpaceManager.Allocate(m_DefaultDirInitialSize);
            }
            else
            {
                // Unlike the Stream constructor, this path reads the pointer without first
                // checking that the header size is above 0.
                m_DirInfoBlock = m_SpaceManager.GetBlock(0);

                using (MemoryStream _Memory = new MemoryStream())
                {
                    byte[] _Key = m_DirInfoBlock.GetData(0, 8);
                    long _Position = BitConverter.ToInt64(_Key, 0);
                    byte[] _Data = m_SpaceManager.GetBlock(_Position).GetData();
                    _Data = Zendarel.Helpers.CompressionHelper.Decompress(_Data);
                    _Memory.Write(_Data, 0, _Data.Length);

                    BinaryFormatter _BinaryFormatter = new BinaryFormatter() { Binder = new LogicDirectoryInfoBinder() };
                    _Memory.Seek(0, SeekOrigin.Begin);
                    m_DirInfo = _BinaryFormatter.Deserialize(_Memory) as LogicDirectoryInfo;
                    _Data = null;
                }
            }

        }
        #endregion

        #region 内部类方法
        //
        // 以默认保留空间大小在当前目录中创建新的流
        //
        Stream Create(string filename, bool overWrite)
        {
            // Used by NewDirectory; a subdirectory's stream starts with the same 64 KB reserve as
            // a file.
            int _ReserveSize = m_DefaultInitialSize;
            return Create(filename, _ReserveSize, overWrite);
        }

        //
        // 在当前目录中创建新的流
        //
        // Parameters:
        //   filename: 流的名字
        //   reserveSize: 保留空间大小
        // 
        // 返回值:
        //   流
        //
        // 异常:
        //  IOException 如果会非法操作
        //
        Stream Create(string filename, int reserveSize, bool overWrite)
        {
            ISpaceBlock _SpaceBlock;

            lock (this)
            {                
                // Keys are lowercased and trimmed, so "Log.TXT " and "log.txt" name the same
                // entry.
                filename = filename.ToLower().Trim();

                if (m_DirInfo.ContainsKey(filename))
                {
                    // With overWrite, the old entry's blocks are released and its key removed
                    // before the new block is allocated.
                    if (overWrite)
                        this.DeleteEntry(filename);
                    else
                        throw new IOException("Exists!");
                }

                // Allocate the first block for the entry; reserveSize is a requested size, and the
                // block header reports the real capacity.
                _SpaceBlock = m_SpaceManager.Allocate(reserveSize);

                m_DirInfo.Add(filename, new LogicStreamInfo());
                // Record the block position and its capacity. BlockOffset stores the running total
                // after each block, so for a first block of capacity 65536, Capacity becomes 65536
                // and BlockOffset becomes [65536].
                m_DirInfo[filename].Add(_SpaceBlock.Position);
                m_DirInfo[filename].Capacity = m_DirInfo[filename].Capacity + _SpaceBlock.Header.Capacity;
                m_DirInfo[filename].BlockOffset.Add(m_DirInfo[filename].Capacity);

                // OpenEntry takes the same lock again, which Monitor allows on the same thread,
                // and returns a LogicStream over the new entry.
                return this.OpenEntry(filename);
                
            }            

        }

        //
        // 删除文件流
        //
        // Parameters:
        //   filename: 名字
        //
        // 异常:
        //  IOException 如果会非法操作
        //        
        void DeleteEntry(string filename)
        {
            lock (this)
            {
                filename = filename.ToLower().Trim();

                if (!m_DirInfo.ContainsKey(filename))
                    throw new IOException("The file does not exists");

                // Every block listed for the entry goes back to the space manager before the key
                // is removed from the map.
                foreach (long _Position in m_DirInfo[filename])
                {
                    m_SpaceManager.Release(_Position);
                }

                m_DirInfo.Remove(filename);
            }
        }

        //
        // 打开文件流
        //
        // Parameters:
        //   filename: 名字
        //
        // 异常:
        //  IOException 如果会非法操作
        //
        Stream OpenEntry(string filename)
        {
            LogicStreamInfo _StreamInfo;

            lock (this)
            {
                // The name is lowercased but not trimmed here; Create passes names that are
                // already trimmed.
                filename = filename.ToLower();
                _StreamInfo = null;

                if (!m_DirInfo.ContainsKey(filename))
                    throw new IOException("The file does not exists");

                _StreamInfo = m_DirInfo[filename];

                // The LogicStream shares this LogicStreamInfo object, so changes it makes to
                // blocks and capacity are visible in m_DirInfo when it is next flushed.
                return new LogicStream(filename, m_SpaceManager, _StreamInfo);

            }

        }
        #endregion

        #region IDirectory 成员

        /// <summary>
        /// 文件路径
        /// </summary>
		public string Path
		{
            get 
            {
                // Reports the file name only for a FileStream and a fixed label for a
                // MemoryStream; any other stream, or a clone with no stream, gives "Unknown".
                if (m_Stream is FileStream)
                    return (m_Stream as FileStream).Name;
                else if (m_Stream is MemoryStream)
                    return "In Memory";

                return "Unknown";
            }
        }

        /// <summary>
        /// 获取包括当前目录的文件列表
        /// </summary>
        public string[] FileNames
        {
            get 
            {
                List<string> _FileNames;

                lock (this)
                {
                    _FileNames = new List<string>(m_DirInfo.Keys);

                    // Subdirectory keys start with "\~", and TestFileNameEffective rejects
                    // backslashes in file names, so this filter separates the two kinds of key.
                    _FileNames = _FileNames.FindAll(delegate(string f)
                    {
                        return !f.StartsWith("\\~");
                    });

                    return _FileNames.ToArray();

                }
            }
        }

        /// <summary>
        /// 获取当前目录的文件列表数量
        /// </summary>
        public int FileCount
        {
            get { return FileNames.Length; }
        }

        /// <summary>
        /// 获取包括当前目录的子目录数量
        /// </summary>
        public int DirectoryCount
        {
            get { return DirectoryNames.Length; }
        }

        /// <summary>
        /// 获取当前目录的子目录列表
        /// </summary>
        public string[] DirectoryNames
        {
            get 
            {
                List<string> _DirectoryNames;

                lock (this)
                {
                    _DirectoryNames = new List<string>(m_DirInfo.Keys);

                    _DirectoryNames = _DirectoryNames.FindAll(delegate(string f)
                    {
                        return f.StartsWith("\\~");
                    });

                    // Strip the two-character "\~" prefix, so the key "\~logs" is returned as
                    // "logs".
                    return _DirectoryNames.ConvertAll(delegate(string f) { return f.Substring(2); }).ToArray();

                }
            }
        }


        /// <summary>
        /// 根据正则表达式搜索文件名的列表
        /// </summary>
        /// <param name="searchPattern">正则表达式</param>
        /// <returns>返回文件列表，如果没有发现，则返回空数组</returns>
        public string[] SearchFiles(string searchPattern)
        {
            
            lock (this)
            {

                List<string> _Result = new List<string>();

                // Only "*" is translated, and Match is not anchored, so any substring match
                // counts. For example, "log*" becomes "log.+", which matches "mylog1" and "log2"
                // but not "log", because ".+" needs at least one character. Case is ignored, and
                // RegexOptions.Compiled builds a new compiled regex on every call.
                Regex _Regex = new Regex(searchPattern.Replace(m_AllConstant, ".+"), RegexOptions.IgnoreCase | RegexOptions.Compiled);

                // FileNames locks again inside this lock; that is allowed on the same thread.
                foreach (string f in FileNames)
                {
                    if (_Regex.Match(f).Success)
                    {
                        _Result.Add(f);
                    }
                }

                return _Result.ToArray(); ;

            }

        }

        /// <summary>
        /// 根据正则表达式搜索子目录的名的列表
        /// </summary>
        /// <param name="searchPattern">正则表达式</param>
        /// <returns>返回文件列表，如果没有发现，则返回空数组</returns>
        public string[] SearchDirectories(string searchPattern)
        {
            lock (this)
            {

                List<string> _Result = new List<string>();

                Regex _Regex = new Regex(searchPattern.Replace(m_AllConstant, ".+"), RegexOptions.IgnoreCase | RegexOptions.Compiled);

                // Matching runs against names that have already lost their "\~" prefix, so
                // patterns are written without it.
                foreach (string d in DirectoryNames)
                {
                    if (_Regex.Match(d).Success)
                    {
                        _Result.Add(d);
                    }
                }

                return _Result.ToArray(); ;

            }
        }

        /// <summary>
        /// 在当前目录中创建文件。如果文件存在将覆盖
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>流</returns>
        public Stream New(string filename)
        {
            // The one-argument New always overwrites an existing file of the same name.
            return New(filename, true);
        }

        /// <summary>
        /// 在当前目录中创建文件
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <param name="overwrite">文件已存在时，覆盖该文件时为 true；否则，为 false。 </param>
        /// <returns>流</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public Stream New(string filename, bool overwrite)
        {
            if (!TestFileNameEffective(filename))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }

            // The name is checked before the prefix rules apply, so a user file name can never
            // start with "\~".
            return Create(filename, m_DefaultInitialSize, overwrite);
        }

        /// <summary>
        /// 在当前目录中创建目录
        /// </summary>
        /// <param name="dirname">目录名</param>
        /// <returns>目录</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public IDirectory NewDirectory(string dirname)
        {
            if (!TestFileNameEffective(dirname))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            // The prefixed name must not already exist, because overWrite is false here. The
            // returned LogicDirectory sees an empty stream and starts a fresh map inside that
            // entry.
            Stream _Stream = Create("\\~" + dirname, false);
            return new LogicDirectory(_Stream);
        }

        /// <summary>
        /// 打开当前目录下的文件
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>流</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public Stream Open(string filename)
        {
            if (!TestFileNameEffective(filename))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            // Passes a 32 KB buffer size to the two-argument overload.
            return Open(filename, 32 * 1024);
        }

        /// <summary>
        /// 打开当前目录下的文件
        /// </summary>
        /// <param name="bufferSize">缓冲大小</param>
        /// <param name="filename">文件名</param>
        /// <returns>流</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public Stream Open(string filename, int bufferSize)
        {
            if (!TestFileNameEffective(filename))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            // The bufferSize argument is not passed on; OpenEntry takes only the name.
            return OpenEntry(filename);
        }

        /// <summary>
        /// 打开当前目录下的目录
        /// </summary>
        /// <param name="dirname">目录名</param>
        /// <returns>Webus目录</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public IDirectory OpenDirectory(string dirname)
        {
            if (!TestFileNameEffective(dirname))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            // The nested directory loads its own map from block 0 of the entry's stream, as in the
            // Stream constructor.
            Stream _Stream = OpenEntry("\\~" + dirname);
            return new LogicDirectory(_Stream);
        }

        /// <summary>
        /// 打开或新建一个文件
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>流</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public Stream OpenOrNew(string filename)
        {
            if (!TestFileNameEffective(filename))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            return OpenOrNew(filename, 32 * 1024);
        }

        /// <summary>
        /// 打开或新建一个文件
        /// </summary>
        /// <param name="bufferSize">缓冲大小</param>
        /// <param name="filename">文件名</param>
        /// <returns>流</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public Stream OpenOrNew(string filename, int bufferSize)
        {
            if (!TestFileNameEffective(filename))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            // Open is used when the entry exists; otherwise New creates it, overwriting by
            // default.
            if (Exists(filename))
                return Open(filename, bufferSize);
            else
                return New(filename);
        }

        /// <summary>
        /// 打开或新建一个目录
        /// </summary>
        /// <param name="dirname">目录名</param>
        /// <returns>Webus目录</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public IDirectory OpenOrNewDirectory(string dirname)
        {
            // No name check is done here; OpenDirectory and NewDirectory each make their own.
            if (ExistsDirectory(dirname))
                return OpenDirectory(dirname);
            else
                return NewDirectory(dirname);
        }

        /// <summary>
        /// 删除当前目录下的文件
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public void Delete(string filename)
        {
            if (!TestFileNameEffective(filename))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            DeleteEntry(filename);
        }

        /// <summary>
        /// 删除当前目录下的目录
        /// </summary>
        /// <param name="dirname">目录名</param>
        public void DeleteDirectory(string dirname)
        {
            // No name check is done here; deleting the prefixed entry releases the blocks of the
            // nested directory's stream.
            DeleteEntry("\\~" + dirname);
        }

        /// <summary>
        /// 判断当前目录下的文件是否存在
        /// </summary>
        /// <param name="filename">名称</param>
        /// <returns>若存在返回True，否则返回False</returns>
        /// <exception cref="ZendarelIOException">文件名非法</exception>
        public bool Exists(string filename)
        {
            if (!TestFileNameEffective(filename))
            {
                throw new Exceptions.ZendarelIOException("非法路径");
            }
            lock (this)
            {
                // Same lowercasing and trimming as Create, so a name that Create stored is found
                // here.
                return m_DirInfo.ContainsKey(filename.ToLower().Trim());
            }
        }

        /// <summary>
        /// 判断当前目录下的目录是否存在
        /// </summary>
        /// <param name="dirname">名称</param>
        /// <returns>若存在返回True，否则返回False</returns>
        public bool ExistsDirectory(string dirname)
        {
            lock (this)
            {
                return m_DirInfo.ContainsKey("\\~" + dirname.ToLower().Trim());
            }
        }

        /// <summary>
        /// 将缓冲数据强制写入物理介质
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                // Only a changed map is rewritten; the space manager is flushed either way.
                if (m_DirInfo.Modified == true)
                {
                    m_DirInfo.Modified = false;


                    byte[] _DirInfoData = null;

                    using (MemoryStream _Memory = new MemoryStream())
                    {
                        BinaryFormatter _BinaryFormatter = new BinaryFormatter();
                        _BinaryFormatter.Serialize(_Memory, m_DirInfo);
                        _DirInfoData = _Memory.ToArray();
                    }

                    _DirInfoData = Zendarel.Helpers.CompressionHelper.Compress(_DirInfoData);

                    byte[] _Key = null;


                    // Release the block named by the old pointer before allocating a new one. A
                    // header of size 0 or a stored position of 0 means there is no earlier map
                    // block to free.
                    if (m_DirInfoBlock.Header.Size > 0)
                    {

                        _Key = m_DirInfoBlock.GetData(0, 8);
                        long _Position = BitConverter.ToInt64(_Key, 0);
                        if (_Position > 0)
                            m_SpaceManager.Release(_Position);

                    }

                    // Allocate a block sized to the compressed data, then point the header's first
                    // 8 bytes at it so the constructors can find it.
                    ISpaceBlock _Block = m_SpaceManager.Allocate(_DirInfoData.Length);
                    _Block.SetData(_DirInfoData);
                    _DirInfoData = null;

                    _Key = BitConverter.GetBytes(_Block.Position);
                    m_DirInfoBlock.SetData(_Key, 0);

                    // The data block is flushed before the header that points to it, and both are
                    // flushed before the space manager.
                    _Block.Flush();
                    m_DirInfoBlock.Flush();
                }

                m_SpaceManager.Flush();
            }
        }

        /// <summary>
        /// 关闭，这个方法内部将调用 Flush 方法
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Flush first so the map is saved before the space manager is closed.
                this.Flush();
                m_SpaceManager.Close();
            }
        }

        #region --- 克隆 ---

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns>克隆 Zendarel 对象</returns>
        public Zendarel.IO.IDirectory Clone()
        {
            ISpaceManager _Stream=null;

            lock (this)
            {
                // Flushing first puts the current map into the stream before it is copied. The
                // clone then loads it through the ISpaceManager constructor.
                this.Flush();
               
                _Stream = m_SpaceManager.Clone();

                return new LogicDirectory(_Stream);
            }
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="filename">文件路径</param>
        /// <returns>克隆 Zendarel 对象</returns>
        public Zendarel.IO.IDirectory Clone(string filename)
        {
            ISpaceManager _Stream = null;

            lock (this)
            {
                this.Flush();

                // Same as Clone(), but the copy goes to the file at the given path.
                _Stream = m_SpaceManager.Clone(filename);

                return new LogicDirectory(_Stream);
            }
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <param name="newStream">文件流</param>
        /// <returns>克隆 Zendarel 对象</returns>
        public Zendarel.IO.IDirectory Clone(Stream newStream)
        {
            ISpaceManager _Stream = null;

            lock (this)
            {
                
                this.Flush();

                // Same as Clone(), but the copy is written into the given stream.
                _Stream = m_SpaceManager.Clone(newStream);

                return new LogicDirectory(_Stream);
            }
        }

        #endregion

        #endregion

        #region 内部方法

        bool TestFileNameEffective(string filename)
        {
            // Rejects names that contain any of * ? / | < > " : or a backslash. For example, "a/b"
            // is rejected and "notes.txt" is accepted, and the empty string also passes. Rejecting
            // backslashes keeps the "\~" directory prefix reserved.
            return !Regex.Match(filename, @"[\*\?\/\|\<\>""\:\\]").Success;
        }
        bool TestStreamCredible(Stream stream)
        {          
            // Accepts every stream, including null; the constructor calls it before using the
            // stream.
            return true;
        }



        #endregion
    }
}
