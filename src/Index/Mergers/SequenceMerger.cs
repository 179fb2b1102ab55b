/*
 * Combines several sequence accessors into one new accessor created in a given directory. Sources
 * are collected with Add. Merge then builds the union of their field names and, field by field,
 * copies every sequence of each source into the target in the order the sources were added. The
 * target therefore holds each field's sequences grouped by source.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Zendarel.Exceptions;
using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
	/// <summary>
	/// 指示合并指定的访问表个体的方法。
	/// </summary>
	internal sealed class SequenceMerger : ISequenceMerger
	{
		#region 字段

		/// <summary>
		/// 访问器对象的工厂。
		/// </summary>
		private AccessorFactory _accesserFactory;

		/// <summary>
		/// 用于生成返回值的访问器对象。
		/// </summary>
		private ISequenceAccessor _accesser;

		/// <summary>
		/// 子访问器的集合。
		/// </summary>
		private List<ISequenceAccessor> _accesserList;

		#endregion 字段

		#region 构造

		/// <summary>
		/// 使用指定序列化提供器初始化 SequenceMerger 类的新实例。
		/// </summary>
		/// <param name="formatter">指定序列化提供器。</param>
		public SequenceMerger( IFormatter formatter )
		{
			_accesserFactory = new StandardAccessorFactory();
			_accesser = _accesserFactory.CreateSequenceAccesser( formatter );
			_accesserList = new List<ISequenceAccessor>();
		}

		#endregion 构造

		#region 公开接口

		/// <summary>
		/// 添加指定访问器到合并列表中。
		/// </summary>
		/// <param name="accesser">指定访问器。</param>
		public void Add( ISequenceAccessor accesser )
		{
			_accesserList.Add( accesser );
		}

		/// <summary>
		/// 按照指定的目录和序列化器合并此集合中的所有访问表访问器。
		/// </summary>
		/// <param name="dir">指定的目录。</param>
		/// <returns>一个表访问器。</returns>
		public ISequenceAccessor Merge( IDirectory dir )
		{
			// With no sources, New is not called and the accessor made in the constructor is
			// returned as it stands.
			if( _accesserList.Count > 0 )
			{
				_accesser.New( dir );
				foreach( string fieldName in FieldNames() )
				{
					foreach( ISequenceAccessor sourceAccesser in _accesserList )
					{
						// Sequences keep their index order within each source.
						for( int index = 0; index < sourceAccesser.GetSequenceCount( fieldName ); index++ )
						{
							_accesser.AppendData( fieldName, sourceAccesser.SelectSequenceByIndex( index, fieldName ) );
						}
					}
				}
			}
			return _accesser;
		}

		#endregion 公开接口
		
		#region 内部函数

		/// <summary>
		/// 取得此集合中的所有访问表字段名称。
		/// </summary>
		/// <returns>字段名称字符串数组。</returns>
		private List<string> FieldNames()
		{
			List<string> names = new List<string>();
			foreach( ISequenceAccessor accesser in _accesserList )
			{
				foreach( string name in accesser.FieldNames )
				{
					// Names keep the order of first appearance, so a field shared by several
					// sources is listed once, at the position given by the earliest source that
					// has it.
					if( !names.Contains( name ) )
					{
						names.Add( name );
					}
				}
			}
			return names;
		}

		#endregion 内部函数
    }
}
