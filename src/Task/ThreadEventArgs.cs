/*
 * Event arguments carrying one Thread, which is fixed at construction and read back through the
 * Thread property.
 */
using System;
using System.Threading;

namespace Zendarel.Task
{
	/// <summary>
	/// 线程事件参数
	/// </summary>
	public class ThreadEventArgs : EventArgs
	{
		private readonly Thread m_Thread;

		public ThreadEventArgs(Thread thread)
		{
			m_Thread = thread;
		}

		public Thread Thread
		{
			get { return m_Thread; }
		}
	}
}
