/*
 * Merges several buffered index accessors into one. Callers Add accessors, then Merge creates a
 * new index in the given directory. For every field name and key found in any added accessor,
 * Merge appends the combined document info lists from all accessors. The target accessor is
 * created once in the constructor and returned by every Merge call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zendarel.Index.Accessors;
using Zendarel.Exceptions;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
	/// <summary>
	/// 缓存索引创建器。
	/// </summary>
	internal sealed class BufferedIndexMerger : IBufferedIndexMerger
	{
		private AccessorFactory _factory;
		private IBufferedIndexAccessor _accesser;
		private List<IBufferedIndexAccessor> _list;

		/// <summary>
		/// 构造一个缓存索引创建器实例。
		/// </summary>
		/// <param name="analyzer">文本分析器。</param>
		/// <param name="formatter">指定序列化实现。</param>
		public BufferedIndexMerger(Zendarel.Analysis.IAnalyzer analyzer, IFormatter formatter)
		{
			_factory = new StandardAccessorFactory();
			_accesser = _factory.CreateBufferedIndexAccesser(analyzer, formatter);
			_list = new List<IBufferedIndexAccessor>();
		}

		/// <summary>
		/// 添加一个索引存取器。
		/// </summary>
		/// <param name="accesser">给定的索引存取器。</param>
		public void Add(IBufferedIndexAccessor accesser)
		{
			_list.Add(accesser);
		}

		/// <summary>
		/// 合并索引至指定的目录中。
		/// </summary>
		/// <param name="dir">指定的目录。</param>
		public IBufferedIndexAccessor Merge(IDirectory dir)
		{
			// With no accessors added, New is not called and the target is returned as it is.
			if (_list.Count > 0)
			{
				_accesser.New(dir);

				foreach (var field_name in GetFieldNames())
				{
					foreach (string key  in GetKeys(field_name).Keys)
					{
						try
						{
							// A failure on one key is published and skipped, so the remaining keys
							// still merge.
							List<IndexDocInfo> chain = GetInfos(field_name, key);
							_accesser.AppendData(field_name, key, chain);
						}
						catch (Exception ex)
						{
							ExceptionManager.Publish(ex);
						}
					}
				}
			}

			return _accesser;
		}

		/// <summary>
		/// 获取索引字段列表。
		/// </summary>
		private List<string> GetFieldNames()
		{
			List<string> list = new List<string>();

			foreach (var accesser in _list)
			{
				foreach (var field_name in accesser.FieldNames)
				{
					// Duplicates are dropped so each field is merged once, in order of first
					// appearance.
					if (!list.Contains(field_name)) list.Add(field_name);
				}
			}

			return list;
		}

		/// <summary>
		/// 获取所有的关键词。
		/// </summary>
		/// <param name="field_name">索引字段名称。</param>
		private IDictionary GetKeys(string field_name)
		{
			Hashtable table = new Hashtable();

			foreach (var accesser in _list)
			{
				foreach (string key in accesser.GetKeys(field_name))
				{
					// The Hashtable serves only as a set of keys; its values stay null.
					if (!table.ContainsKey(key)) table.Add(key, null);
				}
			}

			return table;
		}

		/// <summary>
		/// 返回索引数据列表。
		/// </summary>
		/// <param name="field_name">索引字段名称。</param>
		/// <param name="key">给定的关键词。</param>
		private List<IndexDocInfo> GetInfos(String field_name, String key)
		{
			List<IndexDocInfo> list = new List<IndexDocInfo>();

			foreach (var accesser in _list)
			{
				var array = accesser.SelectIndex(field_name, key);

				// Null results are skipped; entries are appended in Add order without
				// de-duplication.
				if (array != null) list.AddRange(array);
			}

			return list;
		}
	}
}
