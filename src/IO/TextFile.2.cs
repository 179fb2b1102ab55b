using System;
using System.IO;
using System.Text;

namespace Zendarel.IO
{
    /// <summary>
    /// 文本文件模型
    /// </summary>
    public class TextFile : IDisposable
    {
        private StreamWriter mWriter;       //写流
        private StreamReader mReader;       //读流
        private FileStream mWStream;        //写文件流
        private FileStream mRStream;        //读文件流
        private string filename;            //文本文件名

        /// <summary>
        /// 文本文件名
        /// </summary>
        public string FileName
        {
            get { return filename; }
            private set { filename = value; }
        }

        /// <summary>
        /// 文本文件模型构造函数
        /// </summary>
        /// <param name="filename">文本名</param>
        /// <param name="encoding">编码器</param>
        /// <param name="mode">模型</param>
        public TextFile(string filename, Encoding encoding, FileMode mode)
        {
            mWriter = null;
            mReader = null;
            mWStream = null;
            mRStream = null;
            FileName = filename;

            // The writer is opened first, so a mode that creates the file has done so before the
            // reader opens it with FileMode.Open.
            mWStream = new FileStream(filename, mode, FileAccess.Write, FileShare.Read);
            // Writes always append at the end, even when mode opens an existing file.
            mWStream.Seek(0, SeekOrigin.End);
            // The reader must allow ReadWrite sharing because the writer already holds write
            // access. The reader starts at the beginning of the file.
            mRStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            mWriter = new StreamWriter(mWStream, encoding);
            mReader = new StreamReader(mRStream, encoding);
        }

        /// <summary>
        /// 关闭文本文件读写流
        /// </summary>
        public void Close()
        {
            // Closing the writer flushes its buffered lines. Until then, the reader may not see
            // text passed to Write.
            mWriter.Close();
            mReader.Close();
        }

        /// <summary>
        /// 读取下一行
        /// </summary>
        /// <returns>返回该行字符串信息</returns>
        public string Read()
        {
            string line = mReader.ReadLine();

            return line;
        }

        /// <summary>
        /// 查找一个含有特定关键词的使用比较方式
        /// </summary>
        /// <param name="keyword">关键词</param>
        /// <param name="comparisonType">指示搜索类型的枚举之一</param>
        /// <returns>含有关键词的字符串</returns>
        public string FindNext(string keyword, StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase)
        {
            string line = null;
            // The search stops at end of file, returning null.
            while ((line = Read()) != null)
                if (line.IndexOf(keyword, comparisonType) != -1)
                    return line;
            return null;
        }

        /// <summary>
        /// 在这个文本流中写入信息
        /// </summary>
        /// <param name="value">写入的字符串</param>
        public void Write(string value)
        {
            mWriter.WriteLine(value);
        }

        /// <summary>
        /// 释放文本文档内部的流
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
    }
}
