using System;
using System.IO;
using System.Text;

namespace Zendarel.IO
{
	/// <summary>
	/// 文本文件。
	/// </summary>
	public class TextFile : IDisposable
	{
		private StreamWriter writer = null;
		private StreamReader reader = null;
		private FileStream _out_ = null;
		private FileStream _in_ = null;

		/// <summary>
		/// 获取文件名。
		/// </summary>
		public String FileName
		{
			get;
			private set;
		}

		/// <summary>
		/// 构造一个实例。
		/// </summary>
		/// <param name="filename">文件名。</param>
		/// <param name="encoding">编码方式。</param>
		/// <param name="mode">文件打开模式。</param>
		public TextFile(String filename, Encoding encoding, FileMode mode)
		{
			this.FileName = filename;

			// FileShare.Read lets the reader below open the same file; seeking to the end makes
			// writes append whatever the mode.
			_out_ = new FileStream(filename, mode, FileAccess.Write, FileShare.Read);
			_out_.Seek(0, SeekOrigin.End);

			// ReadWrite sharing is required because the writer already holds write access.
			_in_ = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			writer = new StreamWriter(_out_, encoding);
			reader = new StreamReader(_in_, encoding);
		}

		/// <summary>
		/// 关闭文本文件。
		/// </summary>
		public void Close()
		{
			writer.Close();
			reader.Close();
		}

		/// <summary>
		/// 读取下一行。
		/// </summary>
		public String Read()
		{
			return reader.ReadLine();
		}

		/// <summary>
		/// 找到具有特定关键词的行。
		/// </summary>
		/// <param name="keyword">关键词。</param>
		/// <param name="comparisonType">比较类型。</param>
		public String FindNext(String keyword, StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase)
		{
			String strline = null;

			// Scanning stops at end of file, and consumed lines are not revisited by later calls.
			while ((strline = Read()) != null)
			{
				if (strline.IndexOf(keyword, comparisonType) != -1)
				{
					return strline;
				}
			}

			return null;
		}

		/// <summary>
		/// 写入一行。
		/// </summary>
		/// <param name="value">要写入的内容。</param>
		public void Write(String value)
		{
			writer.WriteLine(value);
		}

		/// <summary>
		/// 释放资源。
		/// </summary>
		public void Dispose()
		{
			this.Close();
		}
	}
}
