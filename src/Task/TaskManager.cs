/*
 * Runs a pool of worker threads that drain a shared queue of work items, with the per-item work
 * supplied by a subclass through ProcWorkItem. Start hands control to a starter thread that
 * launches the workers and then waits on their completion events. Whenever a worker finishes while
 * items are still queued, the starter starts a replacement. The run ends when every worker has
 * finished with the queue empty, or after Stop is signalled. Callers feed the queue with
 * SetWorkItem, and the queue, status and item count share the lock on the instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
namespace Zendarel.Task
{
    public abstract class TaskManager<TWorkItem> where TWorkItem: class
    {
        /// <summary>
        /// A worker leaves after this many empty polls in a row; with one-second sleeps between
        /// them, an idle worker lasts about four seconds.
        /// </summary>
        private const int workitemMaxCheckTime = 5;
        public event EventHandler StatusChanged;
        public event ThreadEventHandler ThreadStarted;
        public event ThreadEventHandler ThreadStopped;
        protected Queue<TWorkItem> m_WorkItemQueue;
        private ManualResetEvent m_SuspendEvent;
        private ManualResetEvent m_StopEvent;
        private TaskManagerStatus m_Status;
        private List<Thread> m_ActiveThreads;
        /// <summary>
        /// Returning false makes the worker fetch the next item at once without checking for stop
        /// or suspend. An exception is written to the console, and the worker goes on.
        /// </summary>
        public abstract bool ProcWorkItem(TWorkItem item);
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
        private void OnStatusChanged(TaskManagerStatus status)
        {
            lock (this)
            {
                m_Status = status;
                // Handlers run while the instance lock is held, so another thread locking the same
                // instance waits until they return.
                if (StatusChanged != null)
                {
                    StatusChanged(this, new EventArgs());
                }
            }
        }
        public List<Thread> ActiveThreads
        {
            get
            {
                // Returned without a lock; the starter and worker threads change this list while
                // locking on the list object itself.
                return m_ActiveThreads;
            }
        }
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
        public TaskManager() 
        {
            StatusChanged = null;
            ThreadStarted = null;
            ThreadStopped = null;
            m_WorkItemQueue = null;
            m_SuspendEvent = null;
            m_StopEvent = null;
            m_Status = TaskManagerStatus.Unstart;
            m_ActiveThreads = null;

            m_WorkItemQueue = new Queue<TWorkItem>();
            m_SuspendEvent = new ManualResetEvent(false);
            m_StopEvent = new ManualResetEvent(false);
            m_ActiveThreads = new List<Thread>();
        }
        /// <summary> 
        /// 开始
        /// </summary> 
        /// <param name="maxThreadCount">使用的最大线程数量</param>
        public virtual void Start(int maxThreadCount)
        {
            // Clearing the stop event lets a manager that was stopped earlier run again; as a
            // manual-reset event it would otherwise stay signalled.
            m_StopEvent.Reset();

            Thread startThread = new Thread(new ParameterizedThreadStart(StarterThreadMethod));
            startThread.Start(maxThreadCount);

            OnStatusChanged(TaskManagerStatus.StartPending);
        }
        public virtual void Stop()
        {
            m_StopEvent.Set();

            OnStatusChanged(TaskManagerStatus.StopPending);
        }
        private void StarterThreadMethod(object maxThreadCount)
        {
            List<AutoResetEvent> threadFinished = new List<AutoResetEvent>();
            // Starts exactly maxThreadCount workers, each paired with its own AutoResetEvent that
            // it sets when it exits.
            while (threadFinished.Count < (int)maxThreadCount)
            {
                AutoResetEvent e = new AutoResetEvent(false);
                Thread t = new Thread(new ParameterizedThreadStart(ProcThreadMethod));
                t.Start(e);
                threadFinished.Add(e);

                lock (m_ActiveThreads)
                {
                    m_ActiveThreads.Add(t);
                }
            }

            while(true)
            {
                OnStatusChanged(TaskManagerStatus.Running);

                // Stop is checked for 100 ms on each pass; once it is seen, the starter waits for
                // every remaining worker to finish before reporting Stopped.
                if (m_StopEvent.WaitOne(100, true))
                {
                    WaitHandle.WaitAll(threadFinished.ToArray());
                    break;
                }
                // Blocks until some worker exits and drops that worker's event. A replacement is
                // started only if items remain, so with an empty queue the pool shrinks until no
                // events are left and the loop ends.
                int nIndex = WaitHandle.WaitAny(threadFinished.ToArray());
                threadFinished.RemoveAt(nIndex);
                if (this.WorkItemCount > 0)
                {
                    AutoResetEvent handle = new AutoResetEvent(false);
                    Thread thread = new Thread(new ParameterizedThreadStart(ProcThreadMethod));
                    thread.Start(handle);
                    threadFinished.Add(handle);
                    lock (m_ActiveThreads)
                    {
                        m_ActiveThreads.Add(thread);
                    }
                }
                else if(threadFinished.Count == 0)
                {
                    break;
                }
            }

            OnStatusChanged(TaskManagerStatus.Stopped);
        }
        private void ProcThreadMethod(object info)
        {
            if (ThreadStarted != null)
            {
                ThreadEventArgs e = new ThreadEventArgs(Thread.CurrentThread);
                this.ThreadStarted(this, e);
            }

            // Counts down on each empty poll and is reset whenever an item is taken, so only
            // consecutive misses count. Example: with the queue empty the counter goes 4, 3, 2, 1
            // with a sleep after each, then reaches 0 and the worker exits.
            int workitemCheckTime = workitemMaxCheckTime;
            AutoResetEvent handle = info as AutoResetEvent;

            while(true)
            {
                TWorkItem item = GetWorkItem();
                if(item != null)
                {
                    workitemCheckTime = workitemMaxCheckTime;
                    try
                    {
                        if (!ProcWorkItem(item))
                        {
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
						System.Console.WriteLine(e);
                    }
                }
                else if(--workitemCheckTime <= 0)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(1000);
                }

                // Because the stop event stays set, every worker sees it here after its current
                // item and leaves.
                if (m_StopEvent.WaitOne(100, true))
                {
                    break;
                }

                // While the suspend event is signalled, the worker sleeps in one-second steps and
                // takes no new items.
                while (m_SuspendEvent.WaitOne(100, true))
                {
                    Thread.Sleep(1000);
                }
            }

            // The completion event is set first, so the starter can react while this thread is
            // still removing itself and raising ThreadStopped.
            handle.Set();
            lock (m_ActiveThreads)
            {
                m_ActiveThreads.Remove(Thread.CurrentThread);
            }

            if (this.ThreadStopped != null)
            {
                ThreadEventArgs e = new ThreadEventArgs(Thread.CurrentThread);
                this.ThreadStopped(this, e);
            }
        }
        /// <summary> 
        /// 取得一个工作项
        /// </summary> 
        /// <returns>如果为空则表示没有工作项</returns>
        public TWorkItem GetWorkItem()
        {
            lock(this)
            {
                // An empty queue gives null, which the class constraint allows; a null item queued
                // through SetWorkItem is therefore treated by workers as an empty poll.
                if(m_WorkItemQueue.Count>0)
                {
                    return m_WorkItemQueue.Dequeue();
                }
                return default(TWorkItem);
            }
        }
        /// <summary> 
        /// 设置一个工作项
        /// </summary> 
        /// <param name="item">工作项</param>
        public void SetWorkItem(TWorkItem item)
        {
            lock(this)
            {
                m_WorkItemQueue.Enqueue(item);
            }
        }
        /// <summary> 
        /// 清除工作项
        /// </summary> 
        public void ClearWorkItem()
        {
            lock(this)
            {
                m_WorkItemQueue.Clear();
            }
        }
    }
}
