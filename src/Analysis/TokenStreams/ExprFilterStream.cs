/*
 * Wraps another token stream and drops every token whose keyword matches the FilterExpr regular
 * expression, so callers see only tokens that do not match; Current, Close and Dispose pass
 * straight through to the wrapped stream.
 */
using System;
using System.Text.RegularExpressions;

namespace Zendarel.Analysis.TokenStreams
{
	[Serializable]
	public class ExprFilterStream : ITokenStream, IDisposable
	{
		#region 构造方法
		public ExprFilterStream(ITokenStream stream)
		{
			this._stream = stream;
		}
		#endregion

		#region ITokenStream 成员
		private ITokenStream _stream = null;

		private string _filterExpr;
		/// <summary>
		/// 获取或设置当个筛选词生成属性对应的正则表达式
		/// </summary>
		public string FilterExpr
		{
			get { return _filterExpr; }
			set { _filterExpr = value; }
		}
		/// <summary>
		/// Advances the inner stream past matching tokens; FilterExpr must be set first, as
		/// Regex.Match rejects a null pattern.
		/// </summary>
		public bool Next()
		{
			while (this._stream.Next())
			{
				if (!Regex.Match(this._stream.Current.Keyword, this.FilterExpr).Success)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 从当前的分词流中获取下一个关键词
		/// </summary>
		public Token Current
		{
			get { return this._stream.Current; }
		}

		public void Close()
		{
			this._stream.Close();
		}

		public void Dispose()
		{
			this.Close();
			this._stream.Dispose();
		}
		#endregion
	}
}
