/*
 * An out-of-range error type based on ZendarelException, created without arguments.
 */
using System;

namespace Zendarel.Exceptions
{
	[Serializable]
	public class ZendarelOutOfRangeException : ZendarelException
	{
		public ZendarelOutOfRangeException()
		{
		}
	}
}
