/*
 * Defines a parameterless exception type and an event-args class whose settable Error property
 * carries an exception to handlers.
 */
using System;

namespace Zendarel.Exceptions
{
	public class ZendarelCollectionException : Exception
	{
		public ZendarelCollectionException()
			: base()
		{
		}
	}

	[Serializable]
	public class ExceptionEventArgs : EventArgs
	{
		public ExceptionEventArgs()
			: base()
		{
		}

		private Exception _exception;
		public Exception Error
		{
			get
			{
				return _exception;
			}
			set
			{
				_exception = value;
			}
		}
	}
}
