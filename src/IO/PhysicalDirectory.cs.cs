/*
 * Exposes one folder on disk through IDirectory, resolving every file and subfolder name by
 * appending it to the wrapped DirectoryInfo's full path. The listing properties query the file
 * system afresh on each access and return bare names, not paths, so counts always reflect the
 * current contents. Streams are opened directly as FileStream objects and handed to the caller,
 * who owns them and must dispose them. The object keeps no handles of its own, which is why Flush
 * and Close have nothing to do. Child folders come back as new PhysicalDirectory instances over
 * the combined path.
 */
using System.IO;
namespace Zendarel.IO
{
    public class PhysicalDirectory : Zendarel.IO.IDirectory
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PhysicalDirectory(string path) : base()
        {
            this.directory = new System.IO.DirectoryInfo(path);
        }
        private System.IO.DirectoryInfo directory;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PhysicalDirectory(System.IO.DirectoryInfo info) : base()
        {
            this.directory = info;
        }
        public string Path
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // FullName is absolute, because DirectoryInfo resolves a relative constructor path
                // against the working directory when it is built.
                return this.directory.FullName;
            }
        }
        public string[] FileNames
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                System.Collections.Generic.List<string> r = new System.Collections.Generic.List<string>();
                // GetFiles without options lists only this folder's top level, not the contents of
                // nested subfolders.
                foreach (System.IO.FileInfo file in this.directory.GetFiles())
                {
                    r.Add(file.Name);
                }
                return r.ToArray();
            }
        }
        public int FileCount
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Builds the whole name array just to count it, so each call repeats the disk
                // listing.
                return this.FileNames.Length;
            }
        }
        public int DirectoryCount
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.DirectoryNames.Length;
            }
        }
        public string[] DirectoryNames
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                System.Collections.Generic.List<string> r = new System.Collections.Generic.List<string>();
                foreach (System.IO.DirectoryInfo subdirectory in this.directory.GetDirectories())
                {
                    r.Add(subdirectory.Name);
                }
                return r.ToArray();
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] SearchFiles(string searchPattern)
        {
            System.Collections.Generic.List<string> r = new System.Collections.Generic.List<string>();
            // The pattern follows GetFiles wildcard rules, such as "*.idx". Matches are returned
            // as bare names without their folder path.
            foreach (System.IO.FileInfo file in this.directory.GetFiles(searchPattern))
            {
                r.Add(file.Name);
            }
            return r.ToArray();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] SearchDirectories(string searchPattern)
        {
            System.Collections.Generic.List<string> r = new System.Collections.Generic.List<string>();
            foreach (System.IO.DirectoryInfo subdirectory in this.directory.GetDirectories(searchPattern))
            {
                r.Add(subdirectory.Name);
            }
            return r.ToArray();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.IO.Stream New(string filename)
        {
            return this.New(filename, true);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.IO.Stream New(string filename, bool overwrite)
        {
            // This is plain concatenation, so a name like "a/b.dat" points into a nested folder,
            // which the next check creates if it is absent.
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + filename;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fullPath);
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }
            if (overwrite)
            {
                // FileMode.Create truncates an existing file to zero length. CreateNew below
                // throws IOException instead when the file already exists.
                return new System.IO.FileStream(fullPath, System.IO.FileMode.Create);
            }
            else
            {
                return new System.IO.FileStream(fullPath, System.IO.FileMode.CreateNew);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Zendarel.IO.IDirectory NewDirectory(string dirname)
        {
            // CreateSubdirectory also succeeds when the folder already exists, returning a
            // DirectoryInfo for it.
            System.IO.DirectoryInfo subdirectory = this.directory.CreateSubdirectory(dirname);
            return new Zendarel.IO.PhysicalDirectory(subdirectory);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.IO.Stream Open(string filename)
        {
            // The default buffer for opened files is 32768 bytes.
            return this.Open(filename, 32768);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.IO.Stream Open(string filename, int bufferSize)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + filename;
            // FileMode.Open throws when the file is missing. ReadWrite access with FileShare.None
            // locks the file, so a second Open of the same name fails with IOException until the
            // first stream is closed.
            return new System.IO.FileStream(fullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None, bufferSize);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Zendarel.IO.IDirectory OpenDirectory(string dirname)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + dirname;
            // There is no existence check here; a missing name yields an object whose listings
            // will throw.
            return new Zendarel.IO.PhysicalDirectory(fullPath);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.IO.Stream OpenOrNew(string filename)
        {
            return this.OpenOrNew(filename, 32768);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.IO.Stream OpenOrNew(string filename, int bufferSize)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + filename;
            System.IO.Stream r;
            // An existing file is opened in place with its contents kept. Otherwise New creates
            // it, and its truncating mode makes no difference because there is nothing to
            // truncate.
            if (System.IO.File.Exists(fullPath))
            {
                r = this.Open(filename, bufferSize);
            }
            else
            {
                r = this.New(filename);
            }
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Zendarel.IO.IDirectory OpenOrNewDirectory(string dirname)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + dirname;
            Zendarel.IO.IDirectory r;
            // An existing folder is wrapped as it is; otherwise it is created first and then
            // wrapped.
            if (System.IO.Directory.Exists(fullPath))
            {
                r = this.OpenDirectory(dirname);
            }
            else
            {
                r = this.NewDirectory(dirname);
            }
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(string filename)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + filename;
            // File.Delete does nothing when the file is absent, but it throws when the folder part
            // of the path does not exist.
            System.IO.File.Delete(fullPath);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteDirectory(string dirname)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + dirname;
            // Passing true removes all contents recursively. A missing folder throws
            // DirectoryNotFoundException.
            System.IO.Directory.Delete(fullPath, true);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Exists(string filename)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + filename;
            return System.IO.File.Exists(fullPath);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ExistsDirectory(string dirname)
        {
            string fullPath = this.directory.FullName + System.IO.Path.DirectorySeparatorChar + dirname;
            return System.IO.Directory.Exists(fullPath);
        }
        /// <summary>
        /// Nothing is buffered at the folder level; each returned stream has to be flushed by
        /// whoever holds it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Flush()
        {
        }
        /// <summary>
        /// No handles are kept here, so closing releases nothing. Streams handed out stay open
        /// until their holders dispose them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Zendarel.IO.IDirectory Clone()
        {
            return null;
        }
    }
}
