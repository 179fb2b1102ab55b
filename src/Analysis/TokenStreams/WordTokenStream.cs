/*
 * Splits each token from a source stream into dictionary words by maximal matching and hands them
 * out one at a time. Next picks one of three fill routines by process type. Each fill routine
 * empties a shared queue of pending words first. Only when the queue is empty does it read the
 * next source token, cut it into words and queue them left to right. Forward and backward modes
 * match within windows of WordMaxLength characters, while the both mode matches the whole token in
 * each direction and keeps the split with fewer words.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zendarel.Exceptions;

namespace Zendarel.Analysis.TokenStreams
{
	/// <summary>
	/// Word Token Stream.
	/// </summary>
	[Serializable]
	public class WordTokenStream : ITokenStream, IDisposable
	{
		private WordProcessType _type;
		private ITokenStream _source;
		/// <summary>
		/// Words still to be handed out from the current source token; the source advances only
		/// once this is empty, so _source.Current stays the token these words came from.
		/// </summary>
		private Queue<WordInfo> _words = new Queue<WordInfo>();
		private WordInfo _current;
		private Token _token = null;
		private IDictionary _dict;
		private IWordPreprocessor _preproc;
		private int _wordMaxLength;

		/// <summary>
		/// Dict
		/// </summary>
		public IDictionary Dict
		{
			get { return _dict; }
			set { _dict = value; }
		}

		/// <summary>
		/// Preprocessor
		/// </summary>
		public IWordPreprocessor Preproc
		{
			get { return _preproc; }
			set { _preproc = value; }
		}

		/// <summary>
		/// Get the word max length
		/// </summary>
		public int WordMaxLength
		{
			get { return _wordMaxLength; }
			set { _wordMaxLength = value; }
		}

		/// <summary>
		/// Create word token stream.
		/// </summary>
		/// <param name="stream">Token stream.</param>
		/// <param name="type">Process type</param>
		public WordTokenStream(ITokenStream stream, WordProcessType type)
		{
			_source = stream;
			_type = type;
			_wordMaxLength = 10;
		}

		/// <summary>
		/// Gets next token.
		/// </summary>
		/// <returns></returns>
		public bool Next()
		{
			switch (_type)
			{
				case WordProcessType.Forward:
					bool result = GetTokenForForward();
					if (result)
					{
						// The text position is the source token's start plus the word's offset
						// inside that token, so a word at offset 3 in a token starting at 40 gets
						// 43.
						_token = new Token(_current.Keyword, _source.Current.Start + _current.Start, _current.Keyword.Length);
					}
					return result;
				case WordProcessType.Backward:
					result = GetTokenForBackward();
					if (result)
					{
						_token = new Token(_current.Keyword, _source.Current.Start + _current.Start, _current.Keyword.Length);
					}
					return result;
				case WordProcessType.Both:
					result = GetTokenForBoth();
					if (result)
					{
						_token = new Token(_current.Keyword, _source.Current.Start + _current.Start, _current.Keyword.Length);
					}
					return result;
				default:
					throw new ZendarelWordProcessException("ProcessType is not defined");
			}
		}

		/// <summary>
		/// Gets next token with forword-maximal-matching.
		/// </summary>
		/// <returns></returns>
		private bool GetTokenForForward()
		{
			if (_words.Count > 0)
			{
				_current = _words.Dequeue();
				return true;
			}
			else
			{
				// Acts as an if because the body always returns, so one source token is read per
				// call; an empty keyword queues nothing and the recursive call moves on to the
				// next token.
				while (_source.Next())
				{
					string keyword = _source.Current.Keyword;
					// Each window is matched on its own, so no word crosses a window edge; for a
					// keyword of length 23 and WordMaxLength 10 the windows start at 0, 10 and 20,
					// the last one 3 characters long.
					for (int start = 0; start < keyword.Length; start += this.WordMaxLength)
					{
						// Get the substring
						string subString = keyword.Substring(start, keyword.Length - start <= this.WordMaxLength ? keyword.Length - start : this.WordMaxLength);
						WordInfo[] words = FromString(subString, start);
						foreach (WordInfo word in words)
						{
							_words.Enqueue(word);
						}
					}
					return GetTokenForForward();
				}
				return false;
			}
		}

		/// <summary>
		/// Gets next token with backward-maximal-matching
		/// </summary>
		/// <returns></returns>
		private bool GetTokenForBackward()
		{
			if (_words.Count > 0)
			{
				_current = _words.Dequeue();
				return true;
			}
			else
			{
				while (_source.Next())
				{
					string keyword = _source.Current.Keyword;

					Stack<WordInfo> words = new Stack<WordInfo>();
					// Windows are taken from the end: for length 23 and WordMaxLength 10 they
					// cover 13 to 23, 3 to 13 and 0 to 3, so the short window is the leftmost.
					for (int start = keyword.Length; start > 0; start -= this.WordMaxLength)
					{
						int backStart = start - this.WordMaxLength < 0 ? 0 : start - this.WordMaxLength;
						// Get the substring
						string subString = keyword.Substring(backStart, start - backStart);
						// start is the window's end position in the keyword, so the words get
						// offsets relative to the whole keyword.
						WordInfo[] windowWords = FromStringForBackward(subString, start);
						foreach (WordInfo word in windowWords)
						{
							words.Push(word);
						}
					}

					// Words were pushed right to left, window by window, so popping the stack
					// queues them left to right.
					while (words.Count > 0)
					{
						_words.Enqueue(words.Pop());
					}
					return GetTokenForBackward();
				}
				return false;
			}
		}

		/// <summary>
		/// Gets next token with forword-maximal-matching and backward-maximal-matching
		/// </summary>
		/// <returns></returns>
		private bool GetTokenForBoth()
		{
			if (_words.Count > 0)
			{
				_current = _words.Dequeue();
				return true;
			}
			else
			{
				while (_source.Next())
				{
					string keyword = _source.Current.Keyword;

					WordInfo[] forwards = FromString(keyword, 0);
					WordInfo[] backs = FromStringForBackward(keyword, keyword.Length);

					// The split with fewer words wins, and a tie keeps the forward split.
					if (forwards.Length <= backs.Length)
					{
						foreach (WordInfo word in forwards)
						{
							_words.Enqueue(word);
						}
					}
					else
					{
						// The backward split lists words right to left, so it is queued in
						// reverse.
						for (int i = backs.Length - 1; i >= 0; i--)
						{
							_words.Enqueue(backs[i]);
						}
					}

					return GetTokenForBoth();
				}
				return false;
			}
		}

		/// <summary>
		/// Gets words from specified string.
		/// forword-maximal-matching
		/// </summary>
		/// <param name="s"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		private WordInfo[] FromString(string s, int offset)
		{
			List<WordInfo> result = new List<WordInfo>();
			string word = "";
			// Tries prefixes from longest to shortest; a one-character prefix is always accepted,
			// so a word is recorded whenever s is not empty.
			for (int i = s.Length; i > 0; i--)
			{
				word = s.Substring(0, i);
				// The dictionary is probed with the lowercased word, while the stored keyword
				// keeps its original case and the preprocessor sees the word unchanged.
				if (Dict.Contains(word.ToLower()))
				{
					WordInfo temp;
					temp.Keyword = word;
					temp.Start = offset;
					result.Add(temp);
					break;
				}
				else if (word.Length == 1)
				{
					WordInfo temp;
					temp.Keyword = word;
					temp.Start = offset;
					result.Add(temp);
					break;
				}
				else if (Preproc != null && Preproc.IsKeyword(word))
				{
					WordInfo temp;
					temp.Keyword = word;
					temp.Start = offset;
					result.Add(temp);
					break;
				}
			}
			if (s.Length > 0)
			{
				// Recurses on the rest after the matched word with the offset advanced by its
				// length; an empty s ends the recursion with no words.
				result.AddRange(FromString(s.Substring(word.Length), offset + word.Length));
			}
			return result.ToArray();
		}

		/// <summary>
		/// Gets words from specified string.
		/// backward-maximal-matching
		/// </summary>
		/// <param name="s"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		private WordInfo[] FromStringForBackward(string s, int offset)
		{
			List<WordInfo> result = new List<WordInfo>();
			string word = "";
			// Mirrors FromString by trying suffixes from longest to shortest; offset marks the end
			// of s, so each word starts at offset minus its length.
			for (int i = 0; i < s.Length; i++)
			{
				word = s.Substring(i);
				if (Dict.Contains(word.ToLower()))
				{
					WordInfo temp;
					temp.Keyword = word;
					temp.Start = offset - word.Length;
					result.Add(temp);
					break;
				}
				else if (word.Length == 1)
				{
					WordInfo temp;
					temp.Keyword = word;
					temp.Start = offset - word.Length;
					result.Add(temp);
					break;
				}
				else if (Preproc != null && Preproc.IsKeyword(word))
				{
					WordInfo temp;
					temp.Keyword = word;
					temp.Start = offset - word.Length;
					result.Add(temp);
					break;
				}
			}
			if (s.Length > 0)
			{
				// Recurses on what lies before the matched suffix, so the result lists words from
				// right to left.
				result.AddRange(FromStringForBackward(s.Substring(0, s.Length - word.Length), offset - word.Length));
			}
			return result.ToArray();
		}

		/// <summary>
		/// Gets current token
		/// </summary>
		public Token Current
		{
			get { return _token; }
		}

		/// <summary>
		/// Closes stream.
		/// </summary>
		public void Close()
		{
			_source.Close();
			// Drops any words still pending from the current source token.
			_words.Clear();
		}

		/// <summary>
		/// IDisposable
		/// </summary>
		public void Dispose()
		{
			Close();
			_source = null;
			_words = null;
			_token = null;
		}
	}
}
