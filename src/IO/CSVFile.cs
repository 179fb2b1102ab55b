/*
 * Reads and writes comma-separated lines in one file through two FileStreams on it. The
 * constructor opens a write stream positioned at the end and a read stream positioned at the
 * start, so writes append while reads walk the file from its first line. Read splits each line on
 * commas with no handling of quotes. FindNext keeps calling Read until a row's first field starts
 * with a keyword, so the two share the reader's position. Close and Dispose close both streams.
 */
using System;
using System.IO;
using System.Text;

namespace Zendarel.IO
{
    public class CSVFile : IDisposable
    {
        private StreamWriter m_StreamWriter;
        private StreamReader m_StreamReader;
        private string m_FileName;
        private FileStream m_FileStreamWriter;
        private FileStream m_FileStreamReader;
        public string FileName
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_FileName; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set { m_FileName = value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CSVFile(string filename, Encoding encoding, FileMode mode)
        {
            m_StreamWriter = null;
            m_StreamReader = null;
            m_FileStreamWriter = null;
            m_FileStreamReader = null;
            FileName = filename;
            // The write handle is opened first with FileShare.Read, which lets the read handle on
            // the next lines open the same file; that read handle must allow ReadWrite sharing to
            // coexist with the writer.
            m_FileStreamWriter = new FileStream(filename, mode, FileAccess.Write, FileShare.Read); // lock file WRITE access
            // Moving to the end makes every Write append after existing content, even when the
            // mode opens an existing file at offset 0.
            m_FileStreamWriter.Seek(0, SeekOrigin.End);
            m_FileStreamReader = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            m_StreamWriter = new StreamWriter(m_FileStreamWriter, encoding);
            m_StreamReader = new StreamReader(m_FileStreamReader, encoding);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
            m_StreamWriter.Close();
            m_StreamReader.Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] Read()
        {
            string ss = m_StreamReader.ReadLine();
            // A blank line is treated the same as end of file, so Read and FindNext stop at the
            // first empty line.
            if (string.IsNullOrEmpty(ss))
            {
                return null;
            }

            // There is no quoting, so a line such as a,"b,c" gives three fields, and a line
            // without commas gives a one-element array.
            return ss.Split(',');
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] FindNext(string startKeyword,StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase)
        {
            string[] ss = null;
            while ((ss = Read()) != null)
            {
                // Only the first field is tested, and by default without regard to case, so "id"
                // matches a row starting "ID42".
                if (ss[0].StartsWith(startKeyword, comparisonType))
                {
                    return ss;
                }
            }

            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Write(params string[] values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string v in values)
            {
                sb.Append(v + ",");
            }

            // Drops the trailing comma added by the loop. With no values, sb.Length is 0, so
            // Substring gets a length of -1 and throws ArgumentOutOfRangeException.
            m_StreamWriter.WriteLine(sb.ToString().Substring(0, sb.Length - 1));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            this.Close();
        }
    }
}
