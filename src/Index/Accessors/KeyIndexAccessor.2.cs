/*
 * Keeps an in-memory set of index keywords for one directory, either started empty by New or
 * loaded by Open from a UTF-8 text stream, one keyword per line, and written back by Flush. Each
 * keyword is held three ways: a Hashtable used as a membership set, a list for prefix search, and
 * a list of reversed strings so that a suffix search becomes a prefix search. Add only appends and
 * marks the lists unsorted, while Delete and every Select sort both lists first. Most members lock
 * the instance, and New or Open must run before any other call because the collections start out
 * null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Zendarel.Helpers;
using Zendarel.IO;
using eIOTCwgtN7fvJXNYMS;

namespace Zendarel.Index.Accessors
{
	internal sealed class KeyIndexAccessor : IKeyIndexAccessor
	{
		//- 构造函数

		internal KeyIndexAccessor()
		{
			isSorted = false;
			isModified = false;
		}

		//- 公共函数

		public void New(IDirectory dir)
		{
			lock (this)
			{
				directory = dir;
				keywordSet = new Hashtable();
				keywords = new List<string>();
				reversedKeywords = new List<string>();
				isModified = true;
			}
		}

		public void Open(IDirectory dir)
		{
			lock (this)
			{
				directory = dir;
				keywordSet = new Hashtable();
				keywords = new List<string>();
				reversedKeywords = new List<string>();

				using (var stream = directory.Open(emYpxP33xAq8jO8oJ1.eopWKtZX1(51490)))
					using (var reader = new StreamReader(stream, Encoding.UTF8))
					{
						string keyword;
						// Peek returns -1 at the end of the stream, so reading stops there; a
						// repeated line is kept only once because of the set check below.
						while (reader.Peek() > 0)
						{
							keyword = reader.ReadLine();
							if (!keywordSet.Contains(keyword))
							{
								keywords.Add(keyword);
								reversedKeywords.Add(Helpers.StringHelper.ReverseString(keyword));
								keywordSet.Add(keyword, null);
							}
						}
					}

				// Both lists are sorted once after loading so that binary searches can run on
				// them.
				keywords.Sort();
				reversedKeywords.Sort();
			}
		}

		public void Add(string keyword)
		{
			lock (this)
			{
				if (!keywordSet.Contains(keyword))
				{
					keywords.Add(keyword);
					reversedKeywords.Add(Helpers.StringHelper.ReverseString(keyword));
					keywordSet.Add(keyword, null);
					// Appending breaks the sort order, so sorting is put off until the next
					// Delete, Select or Flush.
					isSorted = false;
					isModified = true;
				}
			}
		}

		public void Add(params string[] keywords)
		{
			lock (this)
			{
				// The lock is reentrant, so each inner Add takes it again, and the whole batch
				// runs as one step for other threads.
				foreach (var keyword in keywords)
					Add(keyword);
			}
		}

		public void Add(ICollection<string> keywords)
		{
			lock (this)
			{
				foreach (var keyword in keywords)
					Add(keyword);
			}
		}

		public void Delete(string keyword)
		{
			lock (this)
			{
				if (keywordSet.Contains(keyword))
				{
					// BinarySearch needs sorted lists, and the set check above means the keyword
					// is present, so the index found is not negative.
					if (!isSorted)
					{
						keywords.Sort();
						reversedKeywords.Sort();
						isSorted = true;
					}

					int index;
					index = keywords.BinarySearch(keyword);
					keywords.RemoveAt(index);

					// The reversed list holds reversed strings, so the search key must be reversed
					// too.
					index = reversedKeywords.BinarySearch(Helpers.StringHelper.ReverseString(keyword));
					reversedKeywords.RemoveAt(index);

					keywordSet.Remove(keyword);
					isModified = true;
				}
			}
		}

		public List<string> SelectPrefix(string prefix)
		{
			lock (this)
			{
				if (!isSorted)
				{
					keywords.Sort();
					reversedKeywords.Sort();
					isSorted = true;
				}

				var startIndex = Helpers.BinarySearchHelper.GetItemIndex(keywords, prefix);
				var result = new List<string>();

				// The scan stops at the first keyword without the prefix, treating all matches as
				// one run that begins at the start index.
				for (var i = startIndex; i < keywords.Count; i++)
					if (keywords[i].StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
						result.Add(keywords[i]);
					else
						break;

				return result;
			}
		}

		public List<string> SelectPostfix(string postfix)
		{
			lock (this)
			{
				if (!isSorted)
				{
					keywords.Sort();
					reversedKeywords.Sort();
					isSorted = true;
				}

				// Example: the postfix "ing" becomes "gni"; the reversed keyword "gnis" starts
				// with it and is turned back into "sing" for the result.
				postfix = Helpers.StringHelper.ReverseString(postfix);
				var startIndex = Helpers.BinarySearchHelper.GetItemIndex(reversedKeywords, postfix);
				var result = new List<string>();

				for (var i = startIndex; i < reversedKeywords.Count; i++)
					if (reversedKeywords[i].StartsWith(postfix, StringComparison.CurrentCultureIgnoreCase))
						result.Add(Helpers.StringHelper.ReverseString(reversedKeywords[i]));
					else
						break;

				return result;
			}
		}

		public List<string> SelectWildcard(string wildcard)
		{
			lock (this)
			{
				if (!isSorted)
				{
					keywords.Sort();
					reversedKeywords.Sort();
					isSorted = true;
				}

				List<string> result = new List<string>();

				// This is a plain case-insensitive substring test over every keyword, and no
				// wildcard characters are interpreted.
				foreach (var keyword in keywords)
					if (keyword.IndexOf(wildcard, StringComparison.CurrentCultureIgnoreCase) != -1)
						result.Add(keyword);

				return result;
			}
		}

		public List<string> SelectRegex(string pattern, RegexOptions options)
		{
			lock (this)
			{
				if (!isSorted)
				{
					keywords.Sort();
					reversedKeywords.Sort();
					isSorted = true;
				}

				var regex = new Regex(pattern, options);
				var result = new List<string>();

				foreach (var keyword in keywords)
				{
					var match = regex.Match(keyword);
					// Only whole-keyword matches count: the pattern "ab" finds "ab" inside "abc",
					// which differs from the keyword, so "abc" is left out.
					if (match.Success && match.Value == keyword)
						result.Add(keyword);
				}

				return result;
			}
		}

		public List<string> SelectRegex(string pattern)
		{
			lock (this)
			{
				return SelectRegex(pattern, RegexOptions.Compiled);
			}
		}

		public void Flush()
		{
			lock (this)
			{
				if (isModified)
				{
					// Only the forward list is sorted here, so the file is written in sorted
					// order.
					if (!isSorted)
						keywords.Sort();

					using (var stream = directory.New(emYpxP33xAq8jO8oJ1.eopWKtZX1(51516), true))
						using (var writer = new StreamWriter(stream, Encoding.UTF8))
							foreach (var keyword in keywords)
								writer.WriteLine(keyword);

					directory.Flush();
					isModified = false;
				}
			}
		}

		public void Close()
		{
			lock (this)
			{
				// Flush runs first so that unsaved changes reach the directory before the
				// collections are emptied.
				Flush();
				keywordSet.Clear();
				keywords.Clear();
				reversedKeywords.Clear();
			}
		}

		public void Analyse()
		{
			lock (this)
			{
				ConsoleHelper.WriteTitle(emYpxP33xAq8jO8oJ1.eopWKtZX1(51542));
				ConsoleHelper.WriteKeyValue(emYpxP33xAq8jO8oJ1.eopWKtZX1(51578), KeyCount);
				ConsoleHelper.WriteLine();
			}
		}

		//- 公共属性

		public IIndexAccessor OwnerIndexAccessor
		{
			get
			{
				return ownerIndexAccessor;
			}
			set
			{
				ownerIndexAccessor = value;
			}
		}

		public IDirectory Directory
		{
			get
			{
				lock (this)
				{
					return directory;
				}
			}
		}

		public int KeyCount
		{
			get
			{
				lock (this)
				{
					return keywordSet.Count;
				}
			}
		}

		public string this[int index]
		{
			get
			{
				lock (this)
				{
					// The order follows the list, which may be unsorted after Add until a later
					// call sorts it.
					return keywords[index];
				}
			}
		}

		public List<string> GetKeywords()
		{
			lock (this)
			{
				// A copy is returned, so callers can change it without touching the index.
				var result = new List<string>(keywords);
				return result;
			}
		}

		//- 文件名

		private const string FileName = "keys.keyidx";

		//- 成员变量

		// 子文件夹
		private IDirectory directory;
		// 是否已排序
		private bool isSorted;
		// 词汇以快速访问的结构
		private IDictionary keywordSet;
		// 词汇
		private List<string> keywords;
		// 倒排词汇
		private List<string> reversedKeywords;
		// 是否已修改
		private bool isModified;
		private IIndexAccessor ownerIndexAccessor;
	}
}
