/*
 * Runs one search on a background thread and reports the outcome through events. A constructor
 * packs the query, scorer, filter, sorter and result count into a SearchInfo and prepares the
 * thread. Start launches Work, which calls the searcher and then raises SearchFinished, or raises
 * ErrorOccured on a null searcher or on any exception. Result and Error can be read once Join
 * returns. The two EventArgs classes carry the SearchInfo to handlers together with the hits or
 * the exception.
 */
using System;
using System.Threading;
using Zendarel.Documents;

namespace Zendarel.Search
{
	internal class SearcherThread
	{
		private ISearcher		_searcher = null;
		private SearchInfo		_info     = null;

		private Hits			_result	  = null;
		private Exception		_error    = null;

        private Thread          _thread   = null;

		public event EventHandler SearchFinished;
		public event EventHandler ErrorOccured;
		public Hits Result
		{
			get
			{
				return _result;
			}
		}

		public Exception Error
		{
			get
			{
				return _error;
			}
		}

		public ISearcher Searcher
		{
			get
			{
				return _searcher;
			}
		}

        /// <summary>
        /// 构造函数，指明所要执行的检索。
        /// </summary>
        /// <param name="searcher">检索器对象</param>
        /// <param name="query">检索条件</param>
        /// <param name="filter">结果过滤器</param>
        /// <param name="sorter">排序器，可选，用来对检索结果排序以得到较好的显示效果，一般为ScoreSorter。</param>
        /// <param name="resultCount">要返回的结果的数量</param>
		public SearcherThread( ISearcher searcher, Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount )
		{
			_info = new SearchInfo( query, scorer, filter, sorter, resultCount );

			_searcher = searcher;
			_result   = null;
			_error    = null;

			 _thread   = new Thread( new ThreadStart( Work ) );
			 // Background, so a search that is still running does not keep the process alive.
			 _thread.IsBackground = true;
		}

        /// <summary>
        /// 构造函数，指明所要执行的检索。
        /// </summary>
        /// <param name="searcher">检索器对象</param>
        /// <param name="query">检索条件</param>
        /// <param name="filter">结果过滤器</param>
        /// <param name="sorter">排序器，可选，用来对检索结果排序以得到较好的显示效果，一般为ScoreSorter。</param>
		public SearcherThread( ISearcher searcher, Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter )
			: this( searcher, query, scorer, filter, sorter, -1 )
		{
		}

        /// <summary>
        /// Takes a prepared SearchInfo directly instead of building one.
        /// </summary>
        public SearcherThread(ISearcher searcher, SearchInfo info)
        {
            _info = info;

            _searcher = searcher;
            _result = null;
            _error = null;

            _thread = new Thread(new ThreadStart(Work));
            _thread.IsBackground = true;
        }

        #region 控制并发计算的方法
        /// <summary>
        /// The thread is created in the constructor, so each instance can be started only once.
        /// </summary>
        public void Start()
        {
            _thread.Start();
        }

        public void Join()
        {
            _thread.Join();
        }

        public void Abort()
        {
            _thread.Abort();
        }
        #endregion

        private void Work()
        {
            try
            {
                if (_searcher != null)
                {
                    // -1 is the value the shorter constructor passes, and it selects the Search
                    // overload without a result count.
                    if (_info.ResultCount != -1)
                    {
                        _result = _searcher.Search(_info.Query,_info.Scorer,_info.Filter, _info.Sorter, _info.ResultCount);
                    }
                    else
                    {
                        _result = _searcher.Search(_info.Query,_info.Scorer,_info.Filter, _info.Sorter);
                    }
                    // Handlers run on the worker thread, after Result is set. An exception thrown
                    // by a handler is caught below and reported through ErrorOccured.
                    if (SearchFinished != null)
                    {
                        SearchFinished(this, new SearchFinishEventArgs(_info, _result));
                    }
                }
                else
                {
                    // A null searcher is reported only through the event, and Error stays null in
                    // this case.
                    if (ErrorOccured != null)
                    {
                        ErrorOccured(this, new ErrorOccurEventArgs(_info, new NullReferenceException("Seacher can't be null.")));
                    }
                }
            }
            catch (Exception e)
            {
                // Stored before the event is raised, so handlers and later callers can read it.
                _error = e;
                if (ErrorOccured != null)
                {
                    ErrorOccured(this, new ErrorOccurEventArgs(_info, e));
                }
            }
        }
	}

	/// <summary>
	/// Passed to SearchFinished handlers with the request and its hits.
	/// </summary>
	public class SearchFinishEventArgs : EventArgs
	{
		SearchInfo	_info;
		Hits		_hits;

		public SearchFinishEventArgs( SearchInfo info, Hits result )
		{	
			_info = info;
			_hits = result;
		}

		public SearchInfo SearchInfo
		{
			get
			{
				return _info;
			}
		}

		public Hits Result
		{
			get
			{
				return _hits;
			}
		}
	}

	/// <summary>
	/// Passed to ErrorOccured handlers with the request and the exception.
	/// </summary>
	public class ErrorOccurEventArgs : EventArgs
	{
		SearchInfo	_info;
		Exception	_ex;

		public ErrorOccurEventArgs( SearchInfo info, Exception error )
		{
			_info = info;
			_ex   = error;
		}

		public SearchInfo SearchInfo
		{
			get
			{
				return _info;
			}
		}

		public Exception Error
		{
			get
			{
				return _ex;
			}
		}
	}

}
