/*
 * Concatenates several sequence indexes into one. Callers Add input accessors, then Merge creates
 * the output in a directory and appends, field by field, every sequence of each input.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
	/// <summary>
	/// 顺序索引合并器
	/// </summary>
	internal sealed class SequenceMerger : ISequenceMerger
	{
		private AccessorFactory	factory;
		private ISequenceAccessor output;
		private List<ISequenceAccessor> inputs;

		public SequenceMerger(IFormatter formatter)
		{
			this.factory = new StandardAccessorFactory();
			// The output always comes from the standard factory; only the formatter is passed
			// through.
			this.output = this.factory.CreateSequenceAccesser(formatter);
			this.inputs = new List<ISequenceAccessor>();
		}

		public void Add(ISequenceAccessor accesser)
		{
			this.inputs.Add(accesser);
		}

		public ISequenceAccessor Merge(IDirectory dir)
		{
			// With no inputs, New is skipped and the output is returned untouched.
			if (this.inputs.Count > 0)
			{
				this.output.New(dir);
				foreach (string fieldName in this.GetTotalFieldNames())
				{
					foreach (ISequenceAccessor index in inputs)//有几个独立的索引
					{
						// Example: inputs A and B, each with two sequences for field f, give f the
						// order A0, A1, B0, B1.
						for (int i = 0; i < index.GetSequenceCount(fieldName); i++)
						{
							output.AppendData(fieldName, index.SelectSequenceByIndex(i, fieldName));
						}
					}
				}
			}
			return this.output;
		}

		private List<string> GetTotalFieldNames()
		{
			// Names keep first-seen order across inputs, without duplicates.
			List<string> names = new List<string>();
			foreach (ISequenceAccessor input in this.inputs)
            {
				foreach (string s in input.FieldNames)
                {
					if (!names.Contains(s))
						names.Add(s);
				}
            }
			return names;
		}
	}
}
