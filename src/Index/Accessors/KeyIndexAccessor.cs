/*
 * Holds the set of index keywords in memory, loaded from and saved to a UTF-8 file in an
 * IDirectory with one word per line, and answers prefix, suffix, substring and whole-word regex
 * queries. Three structures are kept in step: a hashtable for membership and count, a list of the
 * words and a list of their reversed forms. Sorting is lazy: Add clears the sorted flag, and each
 * query re-sorts both lists before searching. New or Open must run first because they create the
 * collections. Flush rewrites the file only after a change, and Close flushes and then empties
 * everything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using Zendarel.Helpers;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
	/// <summary>
	/// 索引文件的访问器，用于索引文件的创建、追加和查询操作。
	/// </summary>
	internal sealed class KeyIndexAccessor : IKeyIndexAccessor
	{
		#region 私有字段

		private const string KeyIndexFileName = "keys.keyidx";	// 关键词索引文件名
		private IDirectory directory;							// 要操作的Directory
		/// <summary>
		/// Open sorts both lists without setting this flag, so the first query after Open sorts
		/// them again.
		/// </summary>
		private bool sorted;									// 关键词列表是否已排序
		/// <summary>
		/// Keys are the keywords and every value is null; it serves only for duplicate checks and
		/// KeyCount.
		/// </summary>
		private IDictionary words;								// 存储现存的关键词
		private List<string> sortedWords;						// 存储排序后的索引关键词列表
		/// <summary>
		/// Each entry is a keyword spelled backwards, so "walking" is stored as "gniklaw" and a
		/// suffix search becomes a prefix search.
		/// </summary>
		private List<string> reverseSortedWords;				// 反转排序后的索引关键词列表
		/// <summary>
		/// Set by New, Add and Delete, and cleared only by a completed Flush.
		/// </summary>
		private bool changed;									// 索引结构是否改变
		private IIndexAccessor ownerIndexAccessor;				// 创建该类的IIndexAccessor实现类的实例

		#endregion 私有字段

		#region 构造器和析构器的定义

		/// <summary>
		/// 构造函数。
		/// </summary>
		internal KeyIndexAccessor()
		{
			this.sorted = false;
			this.changed = false;
		}

		#endregion 构造器和析构器的定义



		#region 属性成员的定义

		/// <summary>
		/// 创建该类的IIndexAccessor实现类的实例。
		/// </summary>
		public IIndexAccessor OwnerIndexAccessor
		{
			get { return this.ownerIndexAccessor; }
			set { this.ownerIndexAccessor = value; }
		}

		/// <summary>
		/// 要操作的Directory。
		/// </summary>
		public IDirectory Directory
		{
			get
			{
				lock(this)
				{
					return this.directory;
				}
			}
		}

		/// <summary>
		/// 关键词的数量。
		/// </summary>
		public int KeyCount
		{
			get
			{
				lock(this)
				{
					return this.words.Count;
				}
			}
		}

		/// <summary>
		/// 获取指定位置的关键词。
		/// </summary>
		/// <param name="index">位置</param>
		public string this[int index]
		{
			get
			{
				lock(this)
				{
					// Positions are alphabetical only after a query, Delete or Flush has sorted
					// the list; words added since then sit at the end in insertion order.
					return this.sortedWords[index];
				}
			}
		}

		#endregion 属性成员的定义



		#region 方法成员的定义

		#region Public Methods

		/// <summary>
		/// 建立新的IDirectory。
		/// </summary>
		/// <param name="dir">IDirectory</param>
		public void New(IDirectory dir)
		{
			lock(this)
			{
				this.directory = dir;
				this.words = new Hashtable();
                this.sortedWords = new List<string>();
                this.reverseSortedWords = new List<string>();

				// Marking a new index as changed makes the next Flush write the file even if no
				// word was ever added.
				this.changed = true;
			}
		}

		/// <summary>
		/// 打开已经存在的IDirectory。
		/// </summary>
		/// <param name="dir">IDirectory</param>
		public void Open(IDirectory dir)
		{
			lock(this)
			{
				this.directory = dir;
                this.words = new Hashtable();
                this.sortedWords = new List<string>();
                this.reverseSortedWords = new List<string>();

				// 将单词列表读入内存
				using(Stream stream = this.directory.Open(KeyIndexFileName))
				{
					using(StreamReader reader = new StreamReader(stream, Encoding.UTF8))
					{
						string word = null;
						while(reader.Peek() > 0)
						{
							word = reader.ReadLine();
							// Duplicate lines are skipped, so each word appears exactly once in
							// all three structures.
							if(!words.Contains(word))
							{
	                            sortedWords.Add(word);
	                            reverseSortedWords.Add(StringHelper.ReverseString(word));
	                            words.Add(word, null);
							}
						}
					}
				}

                sortedWords.Sort();
                reverseSortedWords.Sort();
			}
		}

		/// <summary>
		/// 向关键词索引添加一个关键词。
		/// </summary>
		/// <param name="keyword">要添加的关键词</param>
		public void Add(string keyword)
		{
			lock(this)
			{
				// A duplicate keyword leaves both flags untouched; a new one is appended unsorted
				// to both lists.
				if(!words.Contains(keyword))
				{
                    sortedWords.Add(keyword);
                    reverseSortedWords.Add(StringHelper.ReverseString(keyword));
                    words.Add(keyword, null);

					this.sorted = false;
					this.changed = true;
				}
			}
		}


		/// <summary>
		/// 向关键词索引添加多个关键词。
		/// </summary>
		/// <param name="keywords">要添加的关键词</param>
		public void Add(params string[] keywords)
		{
			lock(this)
			{
				// The monitor is re-entrant, so each nested Add takes the same lock and the whole
				// batch appears atomic to other threads.
				foreach(string keyword in keywords)
				{
					Add(keyword);
				}
			}
		}


		/// <summary>
		/// 向关键词索引添加多个关键词。
		/// </summary>
		/// <param name="keywords">要添加的关键词</param>
		public void Add(ICollection<string> keywords)
		{
			lock(this)
			{
				foreach(string keyword in keywords)
				{
					Add(keyword);
				}
			}
		}


		/// <summary>
		/// 从关键词索引里删除一个关键词。
		/// </summary>
		/// <param name="keyword">要删除的关键词</param>
		public void Delete(string keyword)
		{
			lock(this)
			{
				if(words.Contains(keyword))
				{
					// 先排序
					if(!sorted)
					{
                        sortedWords.Sort();
                        reverseSortedWords.Sort();
                        sorted = true;
					}

					// 索引
					int index = 0;

					// The membership check guarantees the word is in both lists, and the lists
					// were just sorted with the same default comparer, so BinarySearch returns a
					// valid index here.
					index = sortedWords.BinarySearch(keyword);
                    sortedWords.RemoveAt(index);

                    // The reversed form sits at a different position in its own list, so it needs
                    // a separate search.
                    index = reverseSortedWords.BinarySearch(StringHelper.ReverseString(keyword));
                    reverseSortedWords.RemoveAt(index);
					
					// 移除
					words.Remove(keyword);
					
					this.changed = true;
				}
			}
		}

		/// <summary>
		/// 按照前缀索引查询匹配的关键词列表。
		/// </summary>
		/// <param name="prefix">前缀</param>
		/// <returns>匹配的关键词列表</returns>
		public List<string> SelectPrefix(string prefix)
		{
			lock(this)
			{
			// 先排序
			if(!sorted)
			{
				sortedWords.Sort();
                reverseSortedWords.Sort();
				sorted = true;
			}

			// Matches are expected to form one contiguous run from this index. For example, with
			// "car", "cart" and "cat" and the prefix "car", the scan yields "car" and "cart" and
			// then stops at "cat".
			int index = BinarySearchHelper.GetItemIndex(sortedWords, prefix);

            List<string> results = new List<string>();
			for(int i = index; i < sortedWords.Count; i++)
			{
				if(sortedWords[i].StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
				{
                    results.Add(sortedWords[i]);
				}
				else
				{
					break;
				}
			}

			return results;
			}
		}

		/// <summary>
		/// 按照后缀索引查询匹配的关键词列表。
		/// </summary>
		/// <param name="postfix">后缀</param>
		/// <returns>匹配的关键词列表</returns>
		public List<string> SelectPostfix(string postfix)
		{
			lock(this)
			{
				// 先排序
				if(!sorted)
				{
					sortedWords.Sort();
                    reverseSortedWords.Sort();
					sorted = true;
                }

                // A suffix such as "ing" becomes "gni" and is matched as a prefix of the reversed
                // words. Each hit is reversed back, so the results follow the order of the
                // reversed spellings.
                postfix = StringHelper.ReverseString(postfix);
                int index = BinarySearchHelper.GetItemIndex(reverseSortedWords, postfix);

                List<string> results = new List<string>();
                for (int i = index; i < reverseSortedWords.Count; i++)
                {
                    if (reverseSortedWords[i].StartsWith(postfix, StringComparison.CurrentCultureIgnoreCase))
                    {
                        results.Add(StringHelper.ReverseString(reverseSortedWords[i]));
                    }
                    else
                    {
                        break;
                    }
                }
                return results;
			}
		}

		/// <summary>
		/// 查询包含指定字符串的关键词列表。
		/// </summary>
		/// <param name="wildcard">要包含的字符串</param>
		/// <returns>匹配的关键词列表</returns>
		public List<string> SelectWildcard(string wildcard)
		{
			lock(this)
			{
				// 先排序
				if(!sorted)
				{
					sortedWords.Sort();
	                reverseSortedWords.Sort();
					sorted = true;
	            }

	            // This is a linear scan of every word. The local list shadows the hashtable field
	            // of the same name.
	            List<string> words = new List<string>();
				foreach(string word in sortedWords)
				{
					if(word.IndexOf(wildcard, StringComparison.CurrentCultureIgnoreCase) != -1)
					{
						words.Add(word);
					}
				}
				return words;
			}
		}

		/// <summary>
		/// 按照正则表达式索引查询匹配的关键词列表。
		/// </summary>
		/// <param name="pattern">正则表达式</param>
		/// <returns>匹配的关键词列表</returns>
		public List<string> SelectRegex(string pattern, RegexOptions options)
		{
			lock(this)
			{
				// 先排序
				if(!sorted)
				{
					sortedWords.Sort();
                    reverseSortedWords.Sort();
					sorted = true;
                }

                Regex regex = new Regex(pattern, options);
                List<string> words = new List<string>();
				foreach(string word in sortedWords)
				{
					Match match = regex.Match(word);
					// The first match must cover the whole word: the pattern "ca." accepts "cat"
					// but rejects "cats", because its first match there is "cat".
					if(match.Success && match.Value == word)
					{
						words.Add(word);
					}
                }
				return words;
			}
		}

		/// <summary>
		/// 按照正则表达式索引查询匹配的关键词列表。
		/// </summary>
		/// <param name="pattern">正则表达式</param>
		/// <returns>匹配的关键词列表</returns>
		public List<string> SelectRegex(string pattern)
		{
			lock(this)
			{
				// A new Regex is built on every call, so the Compiled option pays its compilation
				// cost each time.
				return SelectRegex(pattern, RegexOptions.Compiled);
			}
		}

		/// <summary>
		/// 将改动写入关键词索引文件。（此方法结束后索引文件必须是更新的）
		/// </summary>
		public void Flush()
		{
			lock(this)
			{
				if(changed)
				{
					// 保存单词列表
					if(!sorted)
					{
						// Only the forward list is sorted here and the flag stays unchanged, so
						// the file is written in alphabetical order while the reversed list is
						// left as it is.
						sortedWords.Sort();
					}

					using(Stream stream = this.directory.New(KeyIndexFileName, true))
					{
						using(StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
						{
							foreach(string word in sortedWords)
							{
								writer.WriteLine(word);
							}
						}
					}

					this.directory.Flush();
					// The flag is cleared only after the file and the directory have both been
					// flushed; if either throws, the change stays pending.
					this.changed = false;
				}
			}
		}

		/// <summary>
		/// 关闭IndexReader。（此方法结束后索引文件必须是更新的）
		/// </summary>
		public void Close()
		{
			lock(this)
			{
				// Pending changes are written before the collections are emptied, so nothing added
				// since the last Flush is lost.
				Flush();

				this.words.Clear();
				this.sortedWords.Clear();
				this.reverseSortedWords.Clear();
			}
		}

		/// <summary>
		/// 分析关键词索引文件。
		/// </summary>
		public void Analyse()
		{
			lock(this)
			{
				ConsoleHelper.WriteTitle("Analyse Document Index");
				ConsoleHelper.WriteKeyValue("KeyCount", this.KeyCount);
				ConsoleHelper.WriteLine();
			}
		}

		/// <summary>
		/// 获取所有关键词的副本。
		/// </summary>
		/// <returns>关键词列表</returns>
		public List<string> GetKeywords()
		{
			lock(this)
			{
				// The caller gets a copy, so changing it cannot affect the index.
				return new List<string>(this.sortedWords);
			}
		}

		#endregion Public Methods

		#endregion 方法成员的定义
	}
}
