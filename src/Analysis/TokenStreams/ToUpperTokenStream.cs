using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Analysis.TokenStreams
{
	/// <summary>
	/// Token stream that converts the tokens of another stream to uppercase.
	/// </summary>
	[Serializable]
	public class ToUpperTokenStream: ITokenStream
	{
		/// <summary>
		/// Wrapped stream; Next, Current, Close and Dispose all delegate to it.
		/// </summary>
		ITokenStream _stream;
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public ToUpperTokenStream(ITokenStream stream)
		{
			_stream = stream;
		}
		/// <summary>
		/// Advances the underlying stream and converts the current token's keyword to uppercase.
		/// </summary>
		
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public bool Next()
		{
			// The finally block runs even when the inner Next throws, so any token left as Current
			// is still uppercased. It also runs when Next returns false.
			try
			{
				return _stream.Next();
			}
			finally
			{
				if (_stream.Current != null)
				{
					_stream.Current._keyword = _stream.Current._keyword.ToUpper();
				}
			}
		}

		/// <summary>
		/// Get the current token being worked on.
		/// </summary>
		public Token Current
		{
			[MethodImplAttribute(MethodImplOptions.NoInlining)]
			get
			{
				return _stream.Current;
			}
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void Close()
		{
			_stream.Close();
		}

		#region IDisposable Members

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// Close runs before Dispose on the wrapped stream.
			this.Close();
			_stream.Dispose();
		}

		#endregion
	}
}
