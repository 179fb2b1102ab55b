/*
 * Cuts each token from the inner stream into every overlapping substring of windowSize characters.
 * The pieces are queued and handed out one per Next call. For example, keyword "abcd" at start 5
 * with window 2 gives "ab"@5, "bc"@6 and "cd"@7. A keyword shorter than the window yields no
 * pieces.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.Analysis.TokenStreams
{
	/// <summary>
	/// 滑动窗口记号流
	/// </summary>
	public class TextWindowTokenStream : ITokenStream, IDisposable
	{
		private ITokenStream innerStream;
		private int windowSize;

		private Queue<Token> tokenQueue;
		private Token token;

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="stream">输入的记号流</param>
		/// <param name="windowSize">滑动窗口的大小</param>
		public TextWindowTokenStream(ITokenStream stream, int windowSize)
		{
			this.innerStream = stream;
			this.windowSize = windowSize;

			tokenQueue = new Queue<Token>();
		}

		#region ITokenStream 成员

		/// <summary>
		/// 下一记号
		/// </summary>
		/// <returns>如果存在下一记录则返回True，否则返回False</returns>
		public bool Next()
		{
			if (tokenQueue.Count > 0)
			{
				token = tokenQueue.Dequeue();
				return true;
			}
			else
			{
				while (innerStream.Next())
				{
					// The bound is length minus window, inclusive: length 4 with window 2 runs i =
					// 0, 1, 2.
					for (int i = 0; i <= innerStream.Current.Keyword.Length - windowSize; i++)
					{
						Token t = new Token(innerStream.Current.Keyword.Substring(i, windowSize), innerStream.Current.Start + i, windowSize);
						tokenQueue.Enqueue(t);
					}
					// The recursive call dequeues the first new piece. If the token gave no
					// pieces, it pulls the next inner token instead.
					return Next();
				}
			}

			return false;
		}

		/// <summary>
		/// 当前的记号
		/// </summary>
		public Token Current
		{
			get { return token; }
		}

		/// <summary>
		/// 关闭流
		/// </summary>
		public void Close()
		{
			innerStream.Close();
			token = null;
			tokenQueue.Clear();
		}

		#endregion

		#region IDisposable 成员

		/// <summary>
		/// 释放
		/// </summary>
		public void Dispose()
		{
			Close();

			innerStream.Dispose();
			token = null;
			tokenQueue = null;

			innerStream = null;
		}

		#endregion
	}
}
