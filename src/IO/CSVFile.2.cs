/*
 * Reads a CSV file line by line from its start while appending new lines at its end, using two
 * independent FileStreams on the same file: one for writing and one for reading. Read turns each
 * line into fields by splitting on every comma, and FindNext repeats Read until the first field
 * matches a prefix. Write joins its values with commas into one appended line. Reading and writing
 * positions move separately, and Close or Dispose shuts both streams.
 */
using System;
using System.IO;
using System.Text;

namespace Zendarel.IO {
    /// <summary>
    /// CSVFile 文件访问类
    /// 
    /// 这个类能辅助你顺序读取CSV数据文件，非常适合于读取较大的数据文件。
    /// 该类支持写入数据，写入的数据将追加到文件尾部。
    /// </summary>
    public class CSVFile : IDisposable {

        private StreamWriter m_Writer = null;
        private StreamReader m_Reader = null;
        private FileStream m_OutStream = null;
        private FileStream m_InStream = null;

        private string m_FileName;
        /// <summary>
        /// 获取CSV数据文件名
        /// </summary>
        public string FileName {
            get { return m_FileName; }
            private set { m_FileName = value; }
        }

        /// <summary>
        /// CSVFile构造函数
        /// </summary>
        /// <param name="filename">CSV文件名</param>
        /// <param name="encoding">CSV文件编码</param>
        /// <param name="mode">文件打开模式</param>
        public CSVFile(string filename, Encoding encoding, FileMode mode) {
            FileName = filename;

            // The write stream is opened first with the caller's mode, so it can create the file.
            // Its FileShare.Read lets the read stream below open the same file. The read stream
            // uses FileMode.Open and needs FileShare.ReadWrite because a write handle already
            // exists.
            m_OutStream = new FileStream(filename, mode, FileAccess.Write, FileShare.Read);
            // Writes are moved to the end of the file, so they append even when the mode opens an
            // existing file.
            m_OutStream.Seek(0, SeekOrigin.End);

            m_InStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
 
            m_Writer = new StreamWriter(m_OutStream, encoding);
            m_Reader = new StreamReader(m_InStream, encoding);
        }

        /// <summary>
        /// 关闭数据文件
        /// </summary>
        public void Close() {
            m_Writer.Close();
            m_Reader.Close();
        }

        /// <summary>
        /// 读取下一行的字段值序列
        /// </summary>
        /// <returns>下一行的字段值序列或者为null</returns>
        public string[] Read() {
            string line = m_Reader.ReadLine();

            // A blank line returns null, the same as end of file, so it also ends FindNext's loop.
            if (string.IsNullOrEmpty(line))
                return null;

            // For example, "a,,b" gives ["a", "", "b"].
            return line.Split(',');
        }

        /// <summary>
        /// 检索下一个满足条件的字段值序列
        /// </summary>
        /// <param name="startKeyword">字符串的开始部分字符串</param>
        /// <param name="comparisonType">匹配</param>
        /// <returns>匹配的字段值序列或者null</returns>
        public string[] FindNext(string startKeyword, StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase) {
            string[] values = null;
            while ((values = Read()) != null) {
                // Only the first field is compared with the keyword.
                if (values[0].StartsWith(startKeyword, comparisonType)) {
                    return values;
                }
            }

            return null;
        }

        /// <summary>
        /// 写入字符串
        /// </summary>
        /// <param name="values">由一个或者多个字符串构成的字符串</param>
        public void Write(params string[] values) {
            StringBuilder builder = new StringBuilder();
            foreach (string s in values) {
                builder.Append(s + ",");
            }

            // For example, Write("a", "b") builds "a,b," and writes "a,b". With no values the
            // builder is empty, and Substring(0, -1) throws ArgumentOutOfRangeException.
            m_Writer.WriteLine(builder.ToString().Substring(0, builder.Length - 1));
        }

        /// <summary>
        /// 关闭数据文件
        /// </summary>
        public void Dispose() {
            Close();
        }
    }
}
