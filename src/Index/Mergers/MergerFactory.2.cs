/*
 * Builds an index merger from either a type string or a configuration section. Sequence types get
 * a SequenceMerger holding a serialization formatter, and every other type, known or not, falls
 * back to a DictionaryMerger.
 */
using System.Runtime.Serialization;
using System;
using System.Reflection;
using Zendarel.Index.Accessors;

namespace Zendarel.Index.Mergers
{
	/// <summary>
	/// 索引合并器工厂,用于根据合并器的类型生成相应的合并器
	/// </summary>
	internal static class MergerFactory
	{
		/// <summary>
		/// 根据合并器的类型生成相应的合并器
		/// </summary>
		/// <param name="type"></param>
		/// <param name="formatter"></param>
		/// <returns></returns>
		public static IMerger CreateMerger(string type, IFormatter formatter)
		{
			IMerger merger;
			switch (type)
			{
				case IndexType.Sequence:
					merger = new SequenceMerger(formatter);
					break;
				case IndexType.Dictionary:
				// Unknown or null type strings fall through to here, so the method never returns
				// null.
				default:
					merger = new DictionaryMerger();
					break;
			}
			return merger;
		}

		/// <summary>
		/// 根据合并器在XML中的配置节信息生成相应的合并器
		/// </summary>
		/// <param name="configInfo">XML配置节信息</param>
		/// <returns>合并器</returns>
		public static IMerger CreateMerger(IConfigInfo configInfo)
		{
			// These defaults apply when configInfo is null or lacks the attribute.
			string accesserType = AccessType.Standard;
			string mergerType = IndexType.Dictionary;
			if (null != configInfo)
			{
				if (configInfo.ContainsAttribute("access"))
				{
					accesserType = (string)configInfo.GetAttribute("access");
				}
				if (configInfo.ContainsAttribute("type"))
				{
					mergerType = (string)configInfo.GetAttribute("type");
				}
			}
			IMerger merger;
			switch (mergerType)
			{
				case IndexType.Sequence:
					// The formatter stays null unless access is file-based, so with standard
					// access the SequenceMerger receives null.
					IFormatter formatter = null;
					if (accesserType == AccessType.File)
					{
						if (configInfo.ContainsAttribute("format"))
						{
							string format = (string)configInfo.GetAttribute("format");
							// The format value is used as both the assembly name and the full type
							// name to create; CreateInstance yields null if that type is not
							// found.
							Assembly assembly = Assembly.Load(format);
							formatter = (IFormatter)assembly.CreateInstance(format);
						}
						else
						{
							// File access without a format attribute uses ObjectSerializer.
							formatter = new ObjectSerializer();
						}
					}
					AccessorFactory accessorFactory = AccessorFactoryHelper.CreateAccessorFactory(accesserType);
					ISequenceAccessor accesser = accessorFactory.CreateSequenceAccesser(formatter);
					merger = new SequenceMerger(formatter);
					break;
				case IndexType.Dictionary:
				default:
					merger = new DictionaryMerger();
					break;
			}
			return merger;
		}
	}
}
