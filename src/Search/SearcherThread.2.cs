/*
 * Runs one search on a background thread and reports the outcome through events. A constructor
 * stores the query, scorer, filter, sorter and result count as a SearchInfo and creates the thread
 * without starting it. Start begins Run, which calls the searcher, stores the hits in Result and
 * raises SearchFinished; any exception is stored in Error and ErrorOccured is raised instead. Both
 * events are raised on the worker thread, and Result and Error are only set once Run has got that
 * far, so read them after Join or from a handler.
 */
using System;
using System.Threading;

namespace Zendarel.Search
{
	/// <summary>
	/// サブスレッド検索を実現するクラス。
	/// </summary>
	internal class SearcherThread
	{	
		private ISearcher m_searcher;
		private SearchInfo m_info;
		private Hits m_result;
		private Exception m_error;
		private Thread m_thread;

		/// <summary>
		/// 検索終了時に呼び出されるイベント。
		/// </summary>
		public event EventHandler SearchFinished;

		/// <summary>
		/// エラー発生時に呼び出されるイベント。
		/// </summary>
		public event EventHandler ErrorOccured;

		/// <summary>
		/// 検索結果
		/// </summary>
		public Hits Result
		{
			get
			{
				return m_result;
			}
		}

		/// <summary>
		/// エラー発生時のエラー情報
		/// </summary>
		public Exception Error
		{
			get
			{
				return m_error;
			}
		}

		/// <summary>
		/// 使用するサーチャー
		/// </summary>
		public ISearcher Searcher
		{
			get
			{
				return m_searcher;
			}
		}

		/// <summary>
		/// インスタンスを初期化する。
		/// </summary>
		/// <param name="searcher">検索に使用するサーチャー。</param>
		/// <param name="query">Query。</param>
		/// <param name="scorer">IHitsScorer</param>
		/// <param name="filter">IHitsFilter</param>
		/// <param name="sorter">IHitsSorter</param>
		/// <param name="resultCount">結果件数。-1を指定した場合は上限を設けない。</param>
		public SearcherThread(ISearcher searcher, Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
		{
			m_info = new SearchInfo(query, scorer, filter, sorter, resultCount);
			m_searcher = searcher;
			m_result = null;
			m_error = null;
			m_thread = new Thread(Run);
			// As a background thread it doesn't keep the process alive while the search is still
			// running.
			m_thread.IsBackground = true;
		}

		/// <summary>
		/// インスタンスを初期化する。
		/// </summary>
		/// <param name="searcher">検索に使用するサーチャー。</param>
		/// <param name="query">Query。</param>
		/// <param name="scorer">IHitsScorer</param>
		/// <param name="filter">IHitsFilter</param>
		/// <param name="sorter">IHitsSorter</param>
		public SearcherThread(ISearcher searcher, Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
			: this(searcher, query, scorer, filter, sorter, -1)
		{
		}

		/// <summary>
		/// インスタンスを初期化する。
		/// </summary>
		/// <param name="searcher">検索に使用するサーチャー。</param>
		/// <param name="info">検索情報</param>
		public SearcherThread(ISearcher searcher, SearchInfo info)
		{
			m_info = info;
			m_searcher = searcher;
			m_result = null;
			m_error = null;
			m_thread = new Thread(Run);
			m_thread.IsBackground = true;
		}

		/// <summary>
		/// 検索スレッドを開始する。
		/// </summary>
		public void Start()
		{
			m_thread.Start();
		}

		/// <summary>
		/// 検索スレッドの終了を待つ。
		/// </summary>
		public void Join()
		{
			m_thread.Join();
		}

		/// <summary>
		/// 検索スレッドを強制終了する。
		/// </summary>
		public void Abort()
		{
			m_thread.Abort();
		}

		/// <summary>
		/// 検索スレッド
		/// </summary>
		private void Run()
		{
			try
			{
				if(m_searcher != null)
				{
					// A count of -1 means no limit, so the overload without a count is called.
					if(m_info.ResultCount != -1)
					{
						m_result = m_searcher.Search(m_info.Query, m_info.Scorer, m_info.Filter, m_info.Sorter, m_info.ResultCount);
					}
					else
					{
						m_result = m_searcher.Search(m_info.Query, m_info.Scorer, m_info.Filter, m_info.Sorter);
					}
					// The handler runs inside the try, so an exception thrown by a SearchFinished
					// handler is caught below and also reported through ErrorOccured.
					if(SearchFinished != null)
					{
						SearchFinished(this, new SearchFinishEventArgs(m_info, m_result));
					}
				}
				else
				{
					// With no searcher, the error is only passed in the event; Error stays null in
					// this case.
					if(ErrorOccured != null)
					{
						ErrorOccured(this, new ErrorOccurEventArgs(m_info, new NullReferenceException(IdString.Value(51336))));
					}
				}
			}
			catch(Exception e)
			{
				// Any exception from the search or from a handler ends up here; Result keeps
				// whatever was assigned before the throw.
				m_error = e;
				if(ErrorOccured != null)
				{
					ErrorOccured(this, new ErrorOccurEventArgs(m_info, e));
				}
			}
		}
	}

	/// <summary>
	/// SearchFinishイベントに関する情報。
	/// </summary>
	public class SearchFinishEventArgs : EventArgs
	{
		private SearchInfo m_info;
		private Hits m_result;

		/// <summary>
		/// 検索情報。
		/// </summary>
		public SearchInfo SearchInfo
		{
			get
			{
				return m_info;
			}
		}

		/// <summary>
		/// 検索結果。
		/// </summary>
		public Hits Result
		{
			get
			{
				return m_result;
			}
		}

		/// <summary>
		/// Carries the search settings and their hits to SearchFinished handlers.
		/// </summary>
		public SearchFinishEventArgs(SearchInfo info, Hits result)
			: base()
		{
			m_info = info;
			m_result = result;
		}
	}

	/// <summary>
	/// ErrorOccurイベントに関する情報。
	/// </summary>
	public class ErrorOccurEventArgs : EventArgs
	{
		private SearchInfo m_info;
		private Exception m_error;

		/// <summary>
		/// 検索情報。
		/// </summary>
		public SearchInfo SearchInfo
		{
			get
			{
				return m_info;
			}
		}

		/// <summary>
		/// 発生したエラー情報。
		/// </summary>
		public Exception Error
		{
			get
			{
				return m_error;
			}
		}

		/// <summary>
		/// Carries the search settings and the exception to ErrorOccured handlers.
		/// </summary>
		public ErrorOccurEventArgs(SearchInfo info, Exception error)
			: base()
		{
			m_info = info;
			m_error = error;
		}
	}
}
