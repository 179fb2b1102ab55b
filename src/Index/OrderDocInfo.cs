/*
 * A serializable pair of a document id and an integer index, both freely settable.
 */
using System;

namespace Zendarel.Index
{
	[Serializable]
	public class OrderDocInfo
	{
		int id;
		int index;

		public int DocId
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				index = value;
			}
		}
	}
}
