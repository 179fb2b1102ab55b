using System.IO;

namespace Zendarel.IO
{
    /// <summary>
    /// Named files and sub-directories, kept inside one stream (LogicDirectory) or in a disk
    /// folder (PhysicalDirectory).
    /// </summary>
    public interface IDirectory
    {
        string Path { get; }
        string[] FileNames { get; }
        int FileCount { get; }
        int DirectoryCount { get; }
        string[] DirectoryNames { get; }

        string[] SearchFiles(string searchPattern);
        string[] SearchDirectories(string searchPattern);

        Stream New(string filename);
        Stream New(string filename, bool overwrite);
        IDirectory NewDirectory(string dirname);

        Stream Open(string filename);
        Stream Open(string filename, int bufferSize);
        IDirectory OpenDirectory(string dirname);

        Stream OpenOrNew(string filename);
        Stream OpenOrNew(string filename, int bufferSize);
        IDirectory OpenOrNewDirectory(string dirname);

        void Delete(string filename);
        void DeleteDirectory(string dirname);
        bool Exists(string filename);
        bool ExistsDirectory(string dirname);

        void Flush();
        void Close();
        IDirectory Clone();
    }
}
