/*
 * Keeps one search index over an IDirectory by coordinating five sub-accessors: a document store,
 * a sequence (sort-field) index, a BHS index, a buffered index and a keyword index. New or Open
 * must run first, because they create the sub-accessors that every other member uses. Add writes a
 * document into the document, buffered and sequence stores, refreshes the keyword index, and every
 * DumpDocs additions calls Dump, which moves buffered keys with at least DumpSize entries into the
 * BHS index. Deletes are soft: ids sit in a sorted list that query methods filter against, Flush
 * saves that list to deletes.idx, and Optimize removes those documents from the stores. Most
 * public members lock on the instance and set a dirty flag that Flush checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Zendarel.Analysis;
using Zendarel.Documents;
using Zendarel.Helpers;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
	/// <summary>
	/// Instances compare by their document accessors (see CompareTo), so a set of index accessors
	/// can be sorted.
	/// </summary>
	internal sealed class IndexAccessor : IIndexAccessor, IComparable
	{
		/// <summary>
		/// Holds one deleted document id per line in UTF-8, written by Flush in the list's
		/// ascending order and read back by Open.
		/// </summary>
		private const string _IDX_DELETES_FILE=@"deletes.idx";
		/// <summary>
		/// Holds two lines, DumpSize then DumpDocs, written by Flush and read by Open when the file
		/// exists.
		/// </summary>
		private const string _DUMP_INI_FILE=@"dump.ini";

		/// <summary>
		/// Set to a StandardAccessorFactory in the constructor; _CreateAccesers builds all five
		/// sub-accessors through it.
		/// </summary>
		private AccessorFactory _Factory;

		private IDocumentAccessor _DocumentAccessor;
		private ISequenceAccessor _SequenceAccessor;
		private IBHSIndexAccessor _BHSIndexAccessor;
		private IBufferedIndexAccessor _BufferedIndexAccessor;
		private IKeyIndexAccessor _KeywordAccessor;
		private IDirectory _Directory;
		/// <summary>
		/// Threshold used by Dump: a buffered key whose entry count is at or above this value moves
		/// to the BHS index.
		/// </summary>
		private int _DumpSize;
		/// <summary>
		/// Add calls Dump once _MergedDocs reaches this many additions.
		/// </summary>
		private int _DumpDocs;
		private IAnalyzer _Analyzer;
		private IFormatter _DocFormatter;
		private IFormatter _DocIdxFormatter;
		private IFormatter _DocSeqFormatter;
		/// <summary>
		/// Must stay in ascending order, because Delete inserts at a binary-search position and
		/// every deleted-id check uses List.BinarySearch.
		/// </summary>
		private List<int> _Deletes;
		/// <summary>
		/// Set by every change; Flush writes and flushes only while it is true and clears it
		/// afterwards.
		/// </summary>
		private bool _Dirty;
		/// <summary>
		/// Counts Adds since the last automatic dump; only Add resets it, so Flush and Open leave
		/// it as it is.
		/// </summary>
		private int _MergedDocs;
		
		public IDocumentAccessor DocAccesser
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _DocumentAccessor;}
		}

		public ISequenceAccessor SeqAccesser
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _SequenceAccessor;}
		}
		
		public IBHSIndexAccessor BHSIdxAccesser
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _BHSIndexAccessor;}
		}

		public IBufferedIndexAccessor BufIdxAccesser
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _BufferedIndexAccessor;}
		}

		public IKeyIndexAccessor KeyAccesser
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _KeywordAccessor;}
		}

		/// <summary>
		/// Setting the value marks the index dirty so the next Flush rewrites dump.ini.
		/// </summary>
		public int DumpSize
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock (this)
				{
					return _DumpSize;
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				lock (this)
				{
					_DumpSize=value;
					_Dirty=true;
				}
			}
		}

		public int DumpDocs
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				lock (this)
				{
					return _DumpDocs;
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				lock (this)
				{
					_DumpDocs=value;
					_Dirty=true;
				}
			}
		}

		public IDirectory Directory
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _Directory;}
		}

		public int DocCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _DocumentAccessor.DocCount;}
		}

		/// <summary>
		/// Width of the id range, e.g. New(dir, 100, 200) gives 200-100=100, and New(dir) gives
		/// Int32.MaxValue.
		/// </summary>
		public int Capacity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _DocumentAccessor.MaxDocId-_DocumentAccessor.MinDocId;}
		}

		public int Seed
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _DocumentAccessor.Seed;}
		}

		public int MinDocId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _DocumentAccessor.MinDocId;}
		}

		public int MaxDocId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _DocumentAccessor.MaxDocId;}
		}

		/// <summary>
		/// Buffered field names come first, then BHS names not yet listed; e.g. buffered {a,b} and
		/// BHS {b,c} give {a,b,c}. Contains is a linear scan, and this getter takes no lock.
		/// </summary>
		public List<string> IndexFieldNames
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				//  Merge the two lists without duplicates
				List<string> fieldNames=new List<string>();
				fieldNames.AddRange(_BufferedIndexAccessor.FieldNames);
				foreach (string fieldname in _BHSIndexAccessor.FieldNames)
				{
					if (!fieldNames.Contains(fieldname))
						fieldNames.Add(fieldname);
				}
				return fieldNames;
			}
		}

		public List<string> SortFieldNames
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _SequenceAccessor.FieldNames;}
		}

		/// <summary>
		/// True once the document accessor's Seed has reached or passed MaxDocId.
		/// </summary>
		public bool IsFull
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _DocumentAccessor.Seed>=_DocumentAccessor.MaxDocId;}
		}

		/// <summary>
		/// Returns the internal list itself, not a copy, so changes made through it affect
		/// filtering and what Flush writes.
		/// </summary>
		public List<int> Deletes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get {return _Deletes;}
		}
				
		/// <summary>
		/// Only stores settings; the sub-accessors stay null until New or Open calls
		/// _CreateAccesers.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal IndexAccessor(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
			//  Ининциализация параметров объекта
			_Factory=new StandardAccessorFactory(); //by default use standard accessor factory
			_DumpSize=10; //by default dump keys with 10 entries
			_DumpDocs=100; //by default dump every 100 docs
			_MergedDocs=0;
			_Dirty=false;
			
			_Analyzer=analyzer;
			_DocFormatter=docFormatter;
			_DocIdxFormatter=indexDocInfoFormatter;
			_DocSeqFormatter=sequenceDocInfoFormatter;
        }

		/// <summary>
		/// Builds a fresh set of sub-accessors and points each one back at this instance. The BHS
		/// and buffered indexes share the analyzer and the index-info formatter, so keys are
		/// produced the same way in both.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void _CreateAccesers()
		{
			//  Создать методы аксссоров документов
			_DocumentAccessor=_Factory.CreateDocumentAccesser(_DocFormatter);
			_DocumentAccessor.OwnerIndexAccessor=this;
			//  Создать методы аксссоров последовательностей индекса- атрибута
			_SequenceAccessor=_Factory.CreateSequenceAccesser(_DocSeqFormatter);
			_SequenceAccessor.OwnerIndexAccessor=this;
			//  Создать методы аксссоров упорядоченного индекса "половина за половину
			_BHSIndexAccessor=_Factory.CreateBHSIndexAccesser(_Analyzer, _DocIdxFormatter);
			_BHSIndexAccessor.OwnerIndexAccessor=this;

			//  Создать методы аксссоров буферезированного индекса
			_BufferedIndexAccessor=_Factory.CreateBufferedIndexAccesser(_Analyzer, _DocIdxFormatter);
			_BufferedIndexAccessor.OwnerIndexAccessor=this;

			//  Создать методы аксссоров ключей;
			_KeywordAccessor=_Factory.CreateKeyIndexAccesser();
			_KeywordAccessor.OwnerIndexAccessor=this;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void New(IDirectory dir)
		{
			// Uses the full id range 0 to Int32.MaxValue.
			New(dir, 0, Int32.MaxValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void New(IDirectory dir, int minDocId)
		{
			New(dir, minDocId, Int32.MaxValue);
		}

		/// <summary>
		/// Replaces any existing sub-accessors, starts with an empty delete list and creates every
		/// store in dir. Marking the index dirty makes the first Flush write deletes.idx and
		/// dump.ini, and Open later reads deletes.idx without first checking that it exists.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void New(IDirectory dir, int minDocId, int maxDocId)
		{
			lock (this)
			{
				//  Создать аксессоры для полей
				_CreateAccesers();

				_Directory=dir;
				_Deletes=new List<int>();

				//  Создать новый индекс
				_DocumentAccessor.New(_Directory, minDocId, maxDocId);
				_SequenceAccessor.New(_Directory);
				_BHSIndexAccessor.New(_Directory);
				_BufferedIndexAccessor.New(_Directory);
				_KeywordAccessor.New(_Directory);
				
				_Dirty=true;
			}
		}

		/// <summary>
		/// Adopts sub-accessors and a delete list that already exist instead of creating them, and
		/// claims ownership of each accessor. The deletes list is used as given, so it must already
		/// be in ascending order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void New(IDirectory dir, IDocumentAccessor da, IBufferedIndexAccessor ba, IBHSIndexAccessor ia, ISequenceAccessor sa, IKeyIndexAccessor ka, List<int> deletes)
		{
			lock (this)
			{
				_Directory=dir;
				_Deletes=deletes;
				
				_DocumentAccessor=da;
				_BufferedIndexAccessor=ba;
				_BHSIndexAccessor=ia;
				_SequenceAccessor=sa;
				_KeywordAccessor=ka;

				_DocumentAccessor.OwnerIndexAccessor=this;
				_BufferedIndexAccessor.OwnerIndexAccessor=this;
				_BHSIndexAccessor.OwnerIndexAccessor=this;
				_SequenceAccessor.OwnerIndexAccessor=this;
				_KeywordAccessor.OwnerIndexAccessor=this;

				_Dirty=true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Open(IDirectory dir)
		{
			lock (this)
			{
				//  Создать аксессоры для полей
				_CreateAccesers();

				//  Открыть внешний каталог
				_Directory=dir;

				//  Загрузить IDX файл
				_Deletes=new List<int>();
				// deletes.idx is read without an existence check, unlike dump.ini below. Peek
				// returns -1 at the end of the stream, which ends the loop.
				using (Stream s=_Directory.Open(_IDX_DELETES_FILE))
				using (StreamReader reader=new StreamReader(s, Encoding.UTF8))
				{
					while (reader.Peek()>0)
						_Deletes.Add(Convert.ToInt32(reader.ReadLine()));
				}

				// When dump.ini is absent the fields keep their current values, the constructor's
				// 10 and 100 unless set since.
				if (_Directory.Exists(_DUMP_INI_FILE))
				{
					using (Stream s=_Directory.Open(_DUMP_INI_FILE))
					using (StreamReader reader=new StreamReader(s, Encoding.UTF8))
					{
						_DumpSize=Int32.Parse(reader.ReadLine());
						_DumpDocs=Int32.Parse(reader.ReadLine());
					}
				}
					
				// Open does not set _Dirty, so a Flush with no changes in between writes nothing.
				_DocumentAccessor.Open(_Directory);
				_SequenceAccessor.Open(_Directory);
				_BHSIndexAccessor.Open(_Directory);
				_BufferedIndexAccessor.Open(_Directory);
				_KeywordAccessor.Open(_Directory);
			}
		}

		/// <summary>
		/// The new document goes into the buffered index, not the BHS index; it reaches the BHS
		/// index only when Dump moves its keys.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(Document doc)
		{
			lock (this)
			{
				//  Добавить документ во все структуры данных
				_DocumentAccessor.Add(doc);
				_BufferedIndexAccessor.Add(doc);
				_SequenceAccessor.Add(doc);
				_MergedDocs++;

				//  Обновить таблицу обратного индекса
				_KeywordAccessor.Add(_BufferedIndexAccessor.AllKeys);
				_KeywordAccessor.Add(_BHSIndexAccessor.AllKeys);

				//  выполнить операцию объединения, если нужно
				if (_MergedDocs>=_DumpDocs)
				{
					Dump();
					_MergedDocs=0;
				}

				_Dirty=true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Delete(Document doc)
		{
			Delete(doc.Id);
		}

		/// <summary>
		/// Only records the id; the document stays in every store until Optimize. GetItemIndex
		/// supplies the insert position that keeps _Deletes sorted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Delete(int docId)
		{
			lock (this)
			{
				//  Вычислить индекс вставки
				int index=BinarySearchHelper.GetItemIndex(_Deletes, docId);

				//  Вставить удаленный документ в позицию
				_Deletes.Insert(index, docId);
				_Dirty=true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Undelete(Document doc)
		{
			Undelete(doc.Id);
		}
	
		/// <summary>
		/// Throws ArgumentOutOfRangeException when the id is not in the delete list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Undelete(int docId)
		{
			lock (this)
			{
				//  Выполнить двоичный поиск обратного индекса
				int index=BinarySearchHelper.Search(_Deletes, docId);

				//  Возможно удаление документа
				if (index>=0)
				{
					_Deletes.RemoveAt(index);
					_Dirty=true;
				}
				else
                    throw new ArgumentOutOfRangeException("docId");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UndeleteAll()
		{
			lock (this)
			{
				_Deletes.Clear();
				_Dirty=true;
			}
		}

		/// <summary>
		/// Removes each soft-deleted document that the document accessor still returns from the
		/// buffered, sequence, BHS and document stores. _Deletes is not cleared, so those ids stay
		/// filtered from results and are still written by Flush. The keyword index is not touched
		/// here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Optimize()
		{
			//  Для каждого удаленного документа
			lock (this)
			{
				foreach (int docId in _Deletes)
				{
					Document doc=_DocumentAccessor.SelectDoc(docId);
					if (doc!=null)
					{
						//  Удалить документ из индекса - атрибута и буффера
						_BufferedIndexAccessor.Delete(doc);
						_SequenceAccessor.Delete(doc);
						_BHSIndexAccessor.Delete(doc);
						_DocumentAccessor.Delete(doc);
						_Dirty=true;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing unless something changed since the last Flush, which includes skipping the
		/// forced Dump.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Flush()
		{
			lock (this)
			{
				if (_Dirty)
				{
					//  Принудительный дамп
					Dump();
					
					//  Сохранить DEL обратные индексы
					using (Stream s=_Directory.New(_IDX_DELETES_FILE, true))
					using (StreamWriter writer=new StreamWriter(s, Encoding.UTF8))
					{
						foreach (int docId in _Deletes)
							writer.WriteLine(docId);
					}

					//  Сохраниь настройки
					using (Stream s=_Directory.New(_DUMP_INI_FILE, true))
					using (StreamWriter writer=new StreamWriter(s, Encoding.UTF8))
					{
						// The property getters lock again; Monitor locks can be re-entered by the
						// same thread, so this call does not block.
						writer.WriteLine(DumpSize);
						writer.WriteLine(DumpDocs);
					}

					//  Очистить выходные потоки
					_BufferedIndexAccessor.Flush();
					_DocumentAccessor.Flush();
					_BHSIndexAccessor.Flush();
					_SequenceAccessor.Flush();
					_KeywordAccessor.Flush();
					_Directory.Flush();
					
					//  Очистить флаг
					_Dirty=false;
				}
			}
		}

		/// <summary>
		/// Runs Optimize before Flush so the removals are saved. Flush writes only if Optimize or
		/// earlier work set the dirty flag. The directory stays open; Close(true) also closes it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close()
		{
			//  Оптимизировать и закрыть поток
			lock (this)
			{
				//  Оптимизировать индекс
				Optimize();

				//  Сохранить все
				Flush();

				//  Закрыть аксессоры
				_DocumentAccessor.Close();
				_BufferedIndexAccessor.Close();
				_BHSIndexAccessor.Close();
				_SequenceAccessor.Close();
				_KeywordAccessor.Close();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close(bool closeDir)
		{
			//  Закрыть аксессоры
			Close();
			// Closing happens after Close() has flushed through the directory, so pending writes
			// go out first.
			if (closeDir)
				_Directory.Close();
		}

		/// <summary>
		/// Keyword lookups are passed straight to the keyword accessor and are not filtered against
		/// deletes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<string> SelectPrefixKeyword(string prefix)
		{
			lock (this)
				return _KeywordAccessor.SelectPrefix(prefix);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<string> SelectPostfixKeyword(string postfix)
		{
			lock (this)
				return _KeywordAccessor.SelectPostfix(postfix);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<string> SelectWildcardKeyword(string wildcard)
		{
			lock (this)
				return _KeywordAccessor.SelectWildcard(wildcard);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<string> SelectRegexKeyword(string pattern)
		{
			lock (this)
				return _KeywordAccessor.SelectRegex(pattern);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<string> SelectRegexKeyword(string pattern, RegexOptions options)
		{
			lock (this)
				return _KeywordAccessor.SelectRegex(pattern, options);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<string> GetKeywords()
		{
			lock (this)
				return _KeywordAccessor.GetKeywords();
		}

		#region [Select with Optimization Methods]

		/// <summary>
		/// Returns the document at position 0 without checking the delete list, so it can return a
		/// soft-deleted document; returns null when the store is empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Document SelectDoc()
		{
			lock (this)
			{
				if (_DocumentAccessor.DocCount>0)
                {
                    Document doc = _DocumentAccessor[0];
					return doc;
                }
				return null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Document SelectDoc(int docId)
		{
			lock (this)
			{
				// A negative BinarySearch result means the id is not in the sorted delete list, so
				// the document is loaded; deleted ids give null.
				if (_Deletes.BinarySearch(docId)<0)
					return _DocumentAccessor.SelectDoc(docId);
				return null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<Document> SelectDoc(int[] docIds)
		{
			lock (this)
			{
				// Fetches all requested documents first, then strips deleted ones from that same
				// list.
				System.Collections.Generic.List<Document> list=_DocumentAccessor.SelectDoc(docIds);
				return RemoveDeletedDocs(list);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Document SelectDoc(int docId, IFormatter formatter)
		{
			lock (this)
			{
				if (_Deletes.BinarySearch(docId)<0)
					return _DocumentAccessor.SelectDoc(docId, formatter);
				return null;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<SequenceDocInfo> SelectSequence(string fieldname, object value)
		{
			lock (this)
			{
				System.Collections.Generic.List<SequenceDocInfo> list=_SequenceAccessor.SelectSequence(fieldname, value);
				return RemoveDeletedDocs(list);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
		{
			lock (this)
			{
				System.Collections.Generic.List<SequenceDocInfo> list=_SequenceAccessor.SelectSequence(fieldname, min, max);
				return RemoveDeletedDocs(list);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
		{
			lock (this)
			{
				System.Collections.Generic.List<SequenceDocInfo> list=_SequenceAccessor.SelectSequence(fieldname, min, max, asc, length);
				return RemoveDeletedDocs(list);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
		{
			lock (this)
			{
				System.Collections.Generic.List<SequenceDocInfo> list=_SequenceAccessor.SelectSequence(fieldname, min, max, asc);
				return RemoveDeletedDocs(list);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
		{
			lock (this)
			{
				System.Collections.Generic.List<SequenceDocInfo> list=_SequenceAccessor.SelectSequence(fieldname, min, max, length);
				return RemoveDeletedDocs(list);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
		{
			lock (this)
			{
				System.Collections.Generic.List<SequenceDocInfo> list=_SequenceAccessor.SelectSequence(fieldname, docIds);
				return RemoveDeletedDocs(list);
			}
		}

		/// <summary>
		/// Returns null when the found entry's id is soft-deleted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SequenceDocInfo SelectSequence(string fieldname, int docId)
		{
			lock (this)
			{
				SequenceDocInfo info=_SequenceAccessor.SelectSequence(fieldname, docId);
				if (!IsDeleted(info.DocId))
					return info;
				return null;
			}
		}

		/// <summary>
		/// A key's entries can sit in the buffer, in the BHS index, or in both, depending on
		/// whether it has been dumped, so both are queried. The merged list is sorted before
		/// deleted ids are removed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
		{
			lock (this)
			{
				System.Collections.Generic.List<IndexDocInfo> list=new System.Collections.Generic.List<IndexDocInfo>();
				System.Collections.Generic.List<IndexDocInfo> a=_BufferedIndexAccessor.SelectIndex(fieldname, keyword);
				System.Collections.Generic.List<IndexDocInfo> b=_BHSIndexAccessor.SelectIndex(fieldname, keyword);

				if (a!=null) list.AddRange(a);
				if (b!=null) list.AddRange(b);

				list.Sort();

				return RemoveDeletedDocs(list);
			}
		}

		/// <summary>
		/// Takes entries from the buffer first and asks the BHS index only for the rest; e.g. with
		/// length 10, a full buffer answer of 10 returns at once, while 4 buffered entries lead to
		/// a request for 6 from BHS. Deletes are filtered after the limit is applied, so the result
		/// can be shorter than length, and unlike the other overload it is not sorted.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
		{
			lock (this)
			{
				//  Выборка всех документов из буфера
				System.Collections.Generic.List<IndexDocInfo> listA=_BufferedIndexAccessor.SelectIndex(fieldname, keyword, length);
				if (listA!=null && listA.Count==length)
					return RemoveDeletedDocs(new System.Collections.Generic.List<IndexDocInfo>(listA));

				//  Выборка всех документов из обратного индекса
				if (listA!=null)
					length-=listA.Count;
				System.Collections.Generic.List<IndexDocInfo> listB=_BHSIndexAccessor.SelectIndex(fieldname, keyword, length);

				//  Слить в списки документы и убрать удаленные
				System.Collections.Generic.List<IndexDocInfo> list=new System.Collections.Generic.List<IndexDocInfo>();
				if (listA!=null)
					list.AddRange(listA);
				if (listB!=null)
					list.AddRange(listB);

				return RemoveDeletedDocs(list);
			}
		}

		#endregion
		
		/// <summary>
		/// Dump takes no lock of its own; Add and Flush call it while already holding the instance
		/// lock. Progress goes to the console and a full garbage collection runs at the end.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dump()
		{
			ConsoleHelper.WriteTitle(@"Выполняется дамп обратного индекса и буффера...");
			foreach (string fieldname in _BufferedIndexAccessor.FieldNames)
			{
				//  Просмотреть все ключи, если размер индекса>порогового то сбросить в обратный индекс
				List<string> deleteKeys=new List<string>();
				foreach (string key in _BufferedIndexAccessor.GetKeys(fieldname))
				{
					List<IndexDocInfo> list=_BufferedIndexAccessor.SelectIndex(fieldname, key);
					// With DumpSize 10, a key with 12 buffered entries moves to the BHS index and
					// a key with 9 stays in the buffer.
					if (list.Count>=_DumpSize)
					{
						_BHSIndexAccessor.Add(fieldname, key, list);
						deleteKeys.Add(key);
					}
				}
				ConsoleHelper.WriteKeyValue(fieldname, deleteKeys.Count);
				// Keys are deleted from the buffer only after the loop over its keys ends, so the
				// buffer is not changed while those keys are being enumerated.
				foreach (string key in deleteKeys)
					_BufferedIndexAccessor.Delete(fieldname, key);
			}
			ConsoleHelper.WriteLine(@"Процедура дампа завершена");
			GC.Collect();
		}

		/// <summary>
		/// Prints summary figures, then asks each sub-accessor to print its own analysis, all under
		/// the lock so the figures describe one state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Analyse()
		{
			//  Блокировать индекс
			lock (this)
			{
				//  Дата создания, размеры и т.д
				ConsoleHelper.WriteTitle(@"Анализ файлов индекса:");
				ConsoleHelper.WriteKeyValue(@"Всего документов", DocCount);
				ConsoleHelper.WriteKeyValue(@"Всего идентификаторов", Seed);
				ConsoleHelper.WriteKeyValue(@"Файл заполнен", IsFull);
				ConsoleHelper.WriteKeyValue(@"Размер дампа", DumpSize);
				ConsoleHelper.WriteKeyValue(@"Диапазон идентификаторов", String.Format(@"[min={0}, max={1}]", MinDocId, MaxDocId));

				//  Анализ документного индекса
				_DocumentAccessor.Analyse();
					
				//  Анализ индекса-буфера
				_BufferedIndexAccessor.Analyse();
						
				//  Анализ индекса с половинным хешем
				_BHSIndexAccessor.Analyse();

				//  Анализ индекса - атрибута
				_SequenceAccessor.Analyse();
		
				//  Анализ индекса - ключей (словоря)
				_KeywordAccessor.Analyse();

				//  Пустая строка
				ConsoleHelper.WriteLine();
			}
		}

		/// <summary>
		/// Delegates ordering to the document accessors, comparing this index's document store with
		/// the other index's DocAccesser.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int CompareTo(object obj)
		{
			lock (this)
				return _DocumentAccessor.CompareTo((obj as IIndexAccessor).DocAccesser);
		}

		#region [Methods for Select Optimization]

		/// <summary>
		/// BinarySearch is valid only because _Deletes is kept in ascending order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsDeleted(int a)
		{
			lock (this)
			{
				if (_Deletes.BinarySearch(a)>=0)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Filters in place and returns the same list instance. After RemoveAt, i is decremented so
		/// the element that shifted into slot i is checked too; e.g. ids [3,5,7] with 3 and 5
		/// deleted are both removed. Each check is a binary search over the deletes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private System.Collections.Generic.List<Document> RemoveDeletedDocs(System.Collections.Generic.List<Document> list)
		{
			lock (this)
			{
				for (int i=0;i<list.Count;i++)
				{
					if (_Deletes.BinarySearch(list[i].Id)>=0)
					{
						list.RemoveAt(i);
						i--;
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Same in-place filter as the Document overload, matched on DocId.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private System.Collections.Generic.List<SequenceDocInfo> RemoveDeletedDocs(System.Collections.Generic.List<SequenceDocInfo> list)
		{
			lock (this)
			{
				for (int i=0;i<list.Count;i++)
				{
					if (_Deletes.BinarySearch(list[i].DocId)>=0)
					{
						list.RemoveAt(i);
						i--;
					}
				}
				return list;
			}
		}

		/// <summary>
		/// Same in-place filter, used by both SelectIndex overloads.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private System.Collections.Generic.List<IndexDocInfo> RemoveDeletedDocs(System.Collections.Generic.List<IndexDocInfo> list)
		{
			lock (this)
			{
				for (int i=0;i<list.Count;i++)
				{
					if (_Deletes.BinarySearch(list[i].DocId)>=0)
					{
						list.RemoveAt(i);
						i--;
					}
				}
				return list;
			}
		}

		#endregion
	}
}
