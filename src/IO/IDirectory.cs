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
        string[] DirectoryNames { get; }

        string[] SearchDirectories(string searchPattern);

        Stream New(string filename);
        Stream New(string filename, bool overwrite);
        IDirectory NewDirectory(string dirname);

        Stream Open(string filename);
        Stream Open(string filename, int bufferSize);
        IDirectory OpenDirectory(string dirname);

        void DeleteDirectory(string dirname);
        bool Exists(string filename);
        bool ExistsDirectory(string dirname);

        void Flush();
        void Close();
    }
}
