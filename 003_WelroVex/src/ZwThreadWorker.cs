/*
 * Wraps one Thread set to single-threaded apartment and starts it with either the stored parameter
 * or one passed to Start. IsWorking reads ThreadState flags. Abort stops a running thread, joins
 * it and drops it, while Wait joins with a timeout. A .NET thread can be started only once, so
 * each worker serves a single run.
 */
using System.Threading;
using System;

namespace WelroVex
{
    public class ZwThreadWorker
    {
        #region 字段
        private Thread m_workThread = null;
        private object m_threadParam = null;
        #endregion

        #region 构造与析构
        public ZwThreadWorker(ParameterizedThreadStart entry)
        {
            m_workThread = new Thread(entry);
            // Apartment state must be set before the thread starts, and setting it in the
            // constructor guarantees that.
            m_workThread.SetApartmentState(ApartmentState.STA);
        }

        /// <param name="param">工作线程执行过程中所需的参数</param>
        public ZwThreadWorker(ParameterizedThreadStart entry, object param)
        {
            m_workThread = new Thread(entry);
            m_workThread.SetApartmentState(ApartmentState.STA);
            m_threadParam = param;
        }
        #endregion

        #region 成员
        public object Parameter
        {
            get
            {
                return m_threadParam;
            }
        }
        public void Start()
        {
            m_workThread.Start(m_threadParam);
        }
        /// <summary>
        /// 重载函数
        /// </summary>
        public void Start(object param)
        {
            m_workThread.Start(param);
        }
        /// <summary>
        /// 重载函数,  <see cref="Start()"/>
        /// </summary>
        public static ZwThreadWorker Start(ParameterizedThreadStart entry, object param)
        {
            // Creates the worker, starts it with param, and returns it already running.
            ZwThreadWorker worker = new ZwThreadWorker(entry, param);
            worker.Start();
            return worker;
        }
        public bool IsWorking()
        {
            // Unstarted, Aborted or Stopped means not working. Other states still count as
            // working: a thread blocked in Join is in WaitSleepJoin, and one being aborted is in
            // AbortRequested.
            return (null != m_workThread)
                    && (!m_workThread.ThreadState.HasFlag(ThreadState.Unstarted))
                    && (!m_workThread.ThreadState.HasFlag(ThreadState.Aborted))
                    && (!m_workThread.ThreadState.HasFlag(ThreadState.Stopped));
        }
        /// <summary>
        /// 终止工作线程，若已请求终止则等待其结束
        /// </summary>
        public void Abort()
        {
            if (this.IsWorking())
            {
                // If an abort is already pending, this waits with no timeout for the thread to
                // finish instead of aborting again. In that branch the thread and parameter fields
                // are kept.
                if (!m_workThread.ThreadState.HasFlag(ThreadState.AbortRequested))
                {
                    m_workThread.Abort();
                    m_workThread.Join();
                    m_workThread = null;
                    m_threadParam = null;
                }
                else
                {
                    Wait(Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// 等待工作者线程退出
        /// </summary>
        public bool Wait(TimeSpan timeOut)
        {
            // Returns true if the thread ended within timeOut and false otherwise.
            return m_workThread.Join(timeOut);
        }

        public ThreadState ThreadState
        {
            get
            {
                return m_workThread.ThreadState;
            }
        }
        #endregion
    }
}
