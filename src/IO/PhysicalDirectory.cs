/*
 * Implements IDirectory over a folder on disk held as a DirectoryInfo. Every name-based member
 * builds a full path by joining the folder's full name, a backslash and the given name, then
 * passes it to System.IO. Its only state is that DirectoryInfo. The listing members therefore
 * query the disk again on every call, and each returned Stream belongs to the caller. Files are
 * opened read-write with FileShare.None. New creates missing parent folders, and the OpenOrNew
 * members choose between opening and creating by checking existence first.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;

namespace Zendarel.IO
{
    /// <summary>
    /// 物理ファイルを管理します。
    /// </summary>
    public class PhysicalDirectory : IDirectory
    {
        /// <summary>
        /// The wrapped folder. It is never replaced after construction, and its FullName is the
        /// base of every path built here.
        /// </summary>
        private DirectoryInfo _info;

        /// <summary>
        /// 物理ディレクトリ
        /// </summary>
        /// <param name="path"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PhysicalDirectory(string path)
        {
            // The folder does not have to exist. DirectoryInfo does not create it, so listing
            // members would then throw DirectoryNotFoundException.
            _info = new DirectoryInfo(path);
        }
        /// <summary>
        /// .NETのストリームクラスを使用する物理ディレクトリ
        /// </summary>
        /// <param name="info"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PhysicalDirectory(DirectoryInfo info)
        {
            // The given DirectoryInfo is stored as is. NewDirectory uses this constructor for the
            // subfolder it creates.
            _info = info;
        }

        /// <summary>
        /// このストリームをラップするのに使用するパスを取得します。
        /// </summary>
        public string Path { [MethodImpl(MethodImplOptions.NoInlining)]
        get { return _info.FullName; } }

        /// <summary>
        /// このストリームが保持するファイルのファイル名を取得します。
        /// </summary>
        public string[] FileNames
        {
            // Each read enumerates the disk again and returns bare file names without paths, taken
            // from the top level only.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var list = new List<string>();
                // GetFiles lists only files; subfolders appear in DirectoryNames instead.
                foreach (FileInfo fi in _info.GetFiles())
                    list.Add(fi.Name);
                return list.ToArray();
            }
        }

        /// <summary>
        /// このストリームが保持するファイルの数を取得します。
        /// </summary>
        public int FileCount { [MethodImpl(MethodImplOptions.NoInlining)]
        get { return FileNames.Length; } }

        /// <summary>
        /// このストリームが保持するディレクトリの数を取得します。
        /// </summary>
        public int DirectoryCount { [MethodImpl(MethodImplOptions.NoInlining)]
        get { return DirectoryNames.Length; } }

        /// <summary>
        /// このストリームが保持するディレクトリのディレクトリ名を取得します。
        /// </summary>
        public string[] DirectoryNames
        {
            // Like FileNames, this lists top-level subfolders only and returns bare names.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var list = new List<string>();
                foreach (DirectoryInfo di in _info.GetDirectories())
                    list.Add(di.Name);
                return list.ToArray();
            }
        }

        /// <summary>
        /// このストリームが保持するファイルからファイル名を検索します。
        /// </summary>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] SearchFiles(string searchPattern)
        {
            var list = new List<string>();
            // searchPattern takes the * and ? wildcards and matches files in this folder only, not
            // in subfolders.
            foreach (FileInfo fi in _info.GetFiles(searchPattern))
                list.Add(fi.Name);
            return list.ToArray();
        }

        /// <summary>
        /// このストリームが保持するディレクトリからディレクトリ名を検索します。
        /// </summary>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] SearchDirectories(string searchPattern)
        {
            var list = new List<string>();
            // Matches subfolder names in this folder only, using the same wildcard rules as
            // SearchFiles.
            foreach (DirectoryInfo di in _info.GetDirectories(searchPattern))
                list.Add(di.Name);
            return list.ToArray();
        }

        /// <summary>
        /// このストリーム上に新しいファイルストリームを生成します。
        /// </summary>
        /// <param name="filename">ファイルストリームが保持するファイル名</param>
        /// <returns>生成されたファイルストリーム</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream New(string filename)
        {
            // Defaults to overwrite true, so an existing file of that name is emptied.
            return New(filename, true);
        }

        /// <summary>
        /// このストリーム上に新しいファイルストリームを生成します。
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream New(string filename, bool overwrite)
        {
            // filename may contain subfolders. For example, "seg\\a.dat" makes fi.Directory the
            // "seg" folder, which is created below if it is missing.
            string path = _info.FullName + "\\" + filename;
            FileInfo fi = new FileInfo(path);
            if (!fi.Directory.Exists)
                fi.Directory.Create();
            if (overwrite)
                return new FileStream(path, FileMode.Create);
            return new FileStream(path, FileMode.CreateNew);
        }

        /// <summary>
        /// このストリーム上に新しいディレクトリストリームを生成します。
        /// </summary>
        /// <param name="dirname"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDirectory NewDirectory(string dirname)
        {
            // CreateSubdirectory also creates missing intermediate folders and succeeds if the
            // folder already exists.
            DirectoryInfo di = _info.CreateSubdirectory(dirname);
            return new PhysicalDirectory(di);
        }

        /// <summary>
        /// このストリームが保持するファイルストリームを開きます。
        /// </summary>
        /// <param name="filename">ストリームをオープンするファイル名</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream Open(string filename)
        {
            // Uses a default buffer of 32768 bytes.
            return Open(filename, 32768);
        }

        /// <summary>
        /// このストリームが保持するファイルストリームを開きます。
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream Open(string filename, int bufferSize)
        {
            string path = _info.FullName + "\\" + filename;
            // FileMode.Open throws FileNotFoundException if the file is missing. FileShare.None
            // makes any other open of the same file, including a second Open here, fail until this
            // stream is disposed.
            return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None, bufferSize);
        }

        /// <summary>
        /// このストリームが保持するディレクトリストリームを開きます。
        /// </summary>
        /// <param name="dirname"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDirectory OpenDirectory(string dirname)
        {
            string path = _info.FullName + "\\" + dirname;
            // No existence check is made here; a missing folder only fails when it is later used.
            return new PhysicalDirectory(path);
        }

        /// <summary>
        /// このストリームが保持するファイルストリームを開きます。
        /// ファイルが存在しない場合は、新規作成されます。
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream OpenOrNew(string filename)
        {
            return OpenOrNew(filename, 32768);
        }

        /// <summary>
        /// このストリームが保持するファイルストリームを開きます。
        /// ファイルが存在しない場合は、新規作成されます。
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="bufferSize"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream OpenOrNew(string filename, int bufferSize)
        {
            string path = _info.FullName + "\\" + filename;
            // bufferSize is used only when the file already exists. The create branch calls New,
            // which overwrites and uses FileStream's default buffer.
            if (System.IO.File.Exists(path))
                return Open(filename, bufferSize);
            return New(filename);
        }

        /// <summary>
        /// このストリームが保持するディレクトリストリームを開きます。
        /// ディレクトリが存在しない場合は、新規作成されます。
        /// </summary>
        /// <param name="dirname"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDirectory OpenOrNewDirectory(string dirname)
        {
            string path = _info.FullName + "\\" + dirname;
            // Opening an existing folder wraps it without touching the disk; otherwise it is
            // created first.
            if (System.IO.Directory.Exists(path))
                return OpenDirectory(dirname);
            return NewDirectory(dirname);
        }

        /// <summary>
        /// このストリームが保持する物理ファイルを削除します。
        /// </summary>
        /// <param name="filename"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(string filename)
        {
            string path = _info.FullName + "\\" + filename;
            // File.Delete does not throw when the file is already absent.
            System.IO.File.Delete(path);
        }

        /// <summary>
        /// このストリームが保持する物理ディレクトリを削除します。
        /// ディレクトリが見つからない場合は例外が発生します。
        /// </summary>
        /// <param name="dirname"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteDirectory(string dirname)
        {
            string path = _info.FullName + "\\" + dirname;
            // The recursive flag removes all files and subfolders too. A missing folder throws
            // DirectoryNotFoundException.
            System.IO.Directory.Delete(path, true);
        }

        /// <summary>
        /// このストリームが保持する物理ファイルの存在を確認します。
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Exists(string filename)
        {
            string path = _info.FullName + "\\" + filename;
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// このストリームが保持する物理ディレクトリの存在を確認します。
        /// </summary>
        /// <param name="dirname"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExistsDirectory(string dirname)
        {
            string path = _info.FullName + "\\" + dirname;
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// Nothing is buffered at this level; each returned stream is flushed by its own owner.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
        }

        /// <summary>
        /// No handles are held here, so there is nothing to release; streams handed out must be
        /// disposed by the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDirectory Clone()
        {
            return null;
        }

    }

}
