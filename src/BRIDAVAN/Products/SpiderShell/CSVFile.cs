/*
 * Reads and writes comma-separated rows through one FileStream opened at construction, shared by a
 * UTF-8 reader and writer so both use the same file position. Write joins values with commas and
 * flushes each row; Read splits one line back into fields. Dispose only closes the stream.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace BRIDAVAN.Products.SpiderShell
{
    /// <summary>
    /// 读取和写成csv文件工具类
    /// </summary>
    public class CSVFile : IDisposable
    {
        StreamWriter sw;
        StreamReader sr;
        FileStream filestream;
        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public CSVFile(string filename)
        {
            FileName = filename;
            filestream = new FileStream(filename, FileMode.OpenOrCreate);
            sw = new StreamWriter(filestream, Encoding.UTF8);
            sr = new StreamReader(filestream, Encoding.UTF8);
        }

        public void Close()
        {
            filestream.Close();
        }

        public string[] Read()
        {
            string full = sr.ReadLine();
            if (string.IsNullOrEmpty(full))
            {
                // Null marks both the end of the file and an empty line.
                return null;
            }
            return full.Split(',');
        }

        public void Write(params string[] values)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string value in values)
            {
                sb.Append(value + ",");
            }
            // Drops the trailing comma: ("a","b") builds "a,b," and writes "a,b".
            sw.WriteLine(sb.ToString().Substring(0, sb.Length - 1));
            sw.Flush();
        }
        public void Dispose()
        {
            Close();
        }
    }
}
