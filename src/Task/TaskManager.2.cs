/*
 * Runs a producer/consumer pool in which callers fill a shared queue through SetWorkItem and
 * worker threads drain it through the abstract ProcWorkItem. Start launches a supervisor thread
 * running OnStart, which creates the workers and gives each an AutoResetEvent that it sets when it
 * exits. The supervisor starts a replacement for a finished worker while items remain and no stop
 * is signalled, and sets the status to Stopped once the workers are gone. The queue and status are
 * guarded by lock(this), and the thread list by locking the list itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Zendarel.Task
{
	/// <summary>
	/// 任务管理器抽象类，所有的任务都应该根据抽象类重新定义管理器。
	/// 该模型是多个生产者，多个消费者的生产消费模型，
	/// 通过WorkItem队列将生产者和消费者联系起来。
	/// </summary>
	/// <typeparam name="TWorkItem">描述工作项具体类型的泛型</typeparam>
	public abstract class TaskManager<TWorkItem> where TWorkItem: class
	{
		/// <summary>
		/// Only consecutive empty polls count, so a worker ends on its fifth empty poll in a row,
		/// after four one-second sleeps.
		/// </summary>
		private const int MaxRetryTimes = 5;



		/// <summary>
		/// 状态改变事件。
		/// </summary>
		public event EventHandler StatusChanged;

		/// <summary>
		/// 线程启动事件.
		/// </summary>
		public event ThreadEventHandler ThreadStarted;
		/// <summary>
		/// 线程停止事件。
		/// </summary>
		public event ThreadEventHandler ThreadStopped;

		//WorkItem队列
		protected Queue<TWorkItem> m_WorkItemQueue;

		//控制管理器所有线程进入(停止工作(暂停))状态
		ManualResetEvent m_EventPause;
		//控制管理器所有线程退出应用
		ManualResetEvent m_EventStoped;

		//管理器状态
		private TaskManagerStatus m_Status;

		//活动的工作者线程列表
		private List<Thread> m_Threads;

		/// <summary>
		/// 状态属性
		/// </summary>
		public TaskManagerStatus Status
		{
			get
			{
				lock (this)
				{
					return m_Status;
				}
			}
		}

		/// <summary>
		/// 状态设置
		/// </summary>
		/// <param name="value"></param>
		private void SetStatus(TaskManagerStatus value)
		{
			// StatusChanged fires only on a real change, and it is raised while lock(this) is
			// held, so handlers run inside that lock.
			lock (this)
			{
				if (m_Status == value) return;
				m_Status = value;
				// 通知状态改变
				if (StatusChanged != null)
					StatusChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// 工作者线程列表.
		/// </summary>
		public List<Thread> ActiveThreads
		{

			get
			{
				// The live list is returned; workers add and remove entries under lock(m_Threads).
				return m_Threads;
			}
		}

		/// <summary>
		/// 缓存任务个数.
		/// </summary>
		public int WorkItemCount
		{
			get
			{
				lock (this)
				{
					return m_WorkItemQueue.Count;
				}
			}
		}

		#region 业务逻辑抽象方法(实现对TWorkItem workitem具体变量的处理)

		/// <summary>
		/// Returning false jumps straight to the next item and skips that pass's stop and pause
		/// checks.
		/// </summary>
		public abstract bool ProcWorkItem(TWorkItem item);

		#endregion

		//构造函数
		public TaskManager()
		{
			StatusChanged = null;
			ThreadStarted = null;
			ThreadStopped = null;
			m_WorkItemQueue = null;
			m_EventPause = null;
			m_EventStoped = null;
			m_Status = TaskManagerStatus.Unstart;
			m_Threads = null;

			m_WorkItemQueue = new Queue<TWorkItem>();
			m_EventPause = new ManualResetEvent(false);
			m_EventStoped = new ManualResetEvent(false);
			m_Threads = new List<Thread>();
		}

		/// <summary>
		/// 开始工作.
		/// </summary>
		/// <param name="maxThreadCount">最大线程数量.</param>
		public virtual void Start(int maxThreadCount)
		{
			if (maxThreadCount < 1 || maxThreadCount > 64)
				throw new ArgumentOutOfRangeException("maxThreadCount");
			// Clears a stop signal left from an earlier run so the new workers do not exit at
			// once.
			m_EventStoped.Reset();
			SetStatus(TaskManagerStatus.StartPending);  //启动线程置位开始工作状态
			// Start returns at once; the status becomes Running only after the supervisor has
			// created every worker.
			Thread thread = new Thread(new ParameterizedThreadStart(OnStart));
			thread.Start(maxThreadCount);
		}


		//停止工作
		public virtual void Stop()
		{
			// This only signals; workers see it within their next 100 ms wait, and OnStart sets
			// Stopped after waiting for them.
			SetStatus(TaskManagerStatus.StopPending);
			m_EventStoped.Set();
		}



		//启动线程触发的事件句柄是OnStart函数
		private void OnStart(object count)
		{
			//创建工作线程，并调用OnWorkerThread函数
			List<AutoResetEvent> hWorkThreads = new List<AutoResetEvent>();

			// For a count of 3, this creates three workers and three done events.
			while (hWorkThreads.Count < (int)count)
			{
				AutoResetEvent doneEvent = new AutoResetEvent(false);
				Thread thread = new Thread(new ParameterizedThreadStart(OnWorkerThread));
				thread.Start(doneEvent);
				hWorkThreads.Add(doneEvent);
				lock (m_Threads)
				{
					m_Threads.Add(thread);
				}
			}
			SetStatus(TaskManagerStatus.Running);   //线程主函数置位运行状态
			//循环直到停止事件到达
			while (true)
			{
				// The WaitAny below blocks until a worker ends, so this stop check runs once per
				// finished worker.
				if (m_EventStoped.WaitOne(100, true))
				{
					WaitHandle.WaitAll(hWorkThreads.ToArray());	//等待直到每个工作线程完成任务
					break;
				}
				// WaitAny returns the index of the worker that signalled its done event, and that
				// handle is dropped. A replacement worker starts only while items remain queued and
				// Stop has not been asked.
				// WaitAny and WaitAll accept at most 64 handles, so maxThreadCount must not exceed
				// 64.
				int index = WaitHandle.WaitAny(hWorkThreads.ToArray());
				hWorkThreads.RemoveAt(index);
				if (WorkItemCount > 0 && !m_EventStoped.WaitOne(0, true))
				{
					AutoResetEvent doneEvent = new AutoResetEvent(false);
					Thread thread = new Thread(new ParameterizedThreadStart(OnWorkerThread));
					thread.Start(doneEvent);
					hWorkThreads.Add(doneEvent);
					lock (m_Threads)
					{
						m_Threads.Add(thread);
					}
				}
				else
				{
					// With the queue empty or a stop signalled, the supervisor stays while workers
					// remain and leaves after the last one.
					if (hWorkThreads.Count == 0)
						break;
				}
			}
			SetStatus(TaskManagerStatus.Stopped);
		}

		//工作线程由OnStart函数创建，每个工作线程都会消费数据项(通过函数ProcWorkItem(workitem))
		private void OnWorkerThread(object arg)
		{
			if (ThreadStarted != null)
			{
				ThreadEventArgs eventArg = new ThreadEventArgs(Thread.CurrentThread);
				ThreadStarted(this, eventArg);
			}
			int emptyCount = MaxRetryTimes;
			AutoResetEvent doneEvent = arg as AutoResetEvent;
			while (true)
			{
				TWorkItem workItem = GetWorkItem();
				if (workItem != null)
				{
					emptyCount = MaxRetryTimes;
					try
					{
						if (ProcWorkItem(workItem) == false)
							continue;
					}
					catch (Exception ex)
					{
						// The exception is printed and the worker carries on with its stop and
						// pause checks.
						Console.WriteLine(ex);
					}
				}
				else
				{
					if (--emptyCount <= 0)
						break;
					Thread.Sleep(1000);
				}
				if (m_EventStoped.WaitOne(100, true))
					break;
				// While the pause event is signalled, the worker sleeps here and does not check
				// for stop.
				while (m_EventPause.WaitOne(100, true))
				{
					Thread.Sleep(1000);
				}
			}
			// The supervisor can react to this signal before the thread leaves m_Threads and
			// ThreadStopped fires.
			doneEvent.Set();
			lock (m_Threads)
			{
				m_Threads.Remove(Thread.CurrentThread);
			}
			if (ThreadStopped != null)
			{
				ThreadEventArgs eventArg = new ThreadEventArgs(Thread.CurrentThread);
				ThreadStopped(this, eventArg);
			}
		}

		//用于取出生产数据项的函数
		public TWorkItem GetWorkItem()
		{
			lock (this)
			{
				// 如果有数据项，则取出
				if (m_WorkItemQueue.Count > 0)
					return m_WorkItemQueue.Dequeue();
				// An empty queue yields null, which is why TWorkItem is constrained to reference
				// types.
				return null;
			}
		}

		//用于放入生产数据项的函数
		public void SetWorkItem(TWorkItem item)
		{
			lock (this)
			{
				// A null item is accepted, but a worker reads it back as an empty poll.
				m_WorkItemQueue.Enqueue(item);
			}
		}

		//清除生产数据项
		public void ClearWorkItem()
		{
			lock (this)
			{
				m_WorkItemQueue.Clear();
			}
		}



	}

	/// <summary>
	/// The handler runs on the worker thread itself, and the event args carry that thread.
	/// </summary>
	public delegate void ThreadEventHandler(object sender, ThreadEventArgs e);
}
