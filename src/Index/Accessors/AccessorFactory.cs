using System;
using System.Runtime.Serialization;

using Zendarel.Analysis;
using Zendarel.Index.Accessors;

namespace Zendarel.Index.Accessors
{
	/// <summary>
	/// 为IndexReader和IndexWriter创建IAccessor的抽象基类。
	/// </summary>
	internal abstract class AccessorFactory
	{
		#region 构造器和析构器的定义

		/// <summary>
		/// 保护构造函数。
		/// </summary>
		protected AccessorFactory()
		{}

		#endregion 构造器和析构器的定义



		#region 方法成员的定义

		#region Public Methods

		/// <summary>
		/// 为IndexWriter建立一个IBHSIndexAccessor。
		/// </summary>
		/// <returns></returns>
		public abstract IBHSIndexAccessor CreateBHSIndexAccesser(IAnalyzer analyzer, IFormatter formatter);

		/// <summary>
		/// 为IndexWriter建立一个IBufferedIndexAccessor。
		/// </summary>
		/// <returns></returns>
		public abstract IBufferedIndexAccessor CreateBufferedIndexAccesser(IAnalyzer analyzer, IFormatter formatter);


		/// <summary>
		/// 为IndexReader建立一个IDocumentAccessor。
		/// </summary>
		/// <returns></returns>
		public abstract IDocumentAccessor CreateDocumentAccesser(IFormatter formatter);

		/// <summary>
		/// 为索引器建立一个IIndexAccessor。
		/// </summary>
		/// <returns></returns>
		public abstract IIndexAccessor CreateIndexAccesser(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter);

		/// <summary>
		/// 为IndexReader建立一个IIndexAccessor。
		/// </summary>
		/// <returns></returns>
		public abstract IIndexAccessor CreateIndexAccesser(IAnalyzer analyzer);

		/// <summary>
		/// 为IndexReader建立一个IKeyIndexAccessor。
		/// </summary>
		/// <returns></returns>
		public abstract IKeyIndexAccessor CreateKeyIndexAccesser();

		/// <summary>
		/// 为IndexWriter建立一个ISequenceAccessor。
		/// </summary>
		/// <returns></returns>
		public abstract ISequenceAccessor CreateSequenceAccesser(IFormatter formatter);

		#endregion Public Methods

		#endregion 方法成员的定义
	}
}
