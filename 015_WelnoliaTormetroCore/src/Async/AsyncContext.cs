/*
 * Holds the state of one asynchronous run of a delegate: the Action to run, an Exception the
 * runner may record, alive and completed flags, and a stop request that the running code can poll
 * through NeedStop after NotifyStop. Setting completion and registering the callback both lock
 * Synchronize. Whichever of the two happens second hands the callback and Exception to the
 * AsyncManager's CallView: the IsCompleted setter does it if the callback was registered first,
 * and AsynWaitCompleted does it if the run had already finished. Exception must be assigned before
 * IsCompleted is set, because the callback receives it at that moment.
 */
using System;

namespace Welnolia.Tormetro.Core.Async
{
    /// <summary>
    /// 异步上下文，记录异步线程执行状态。
    /// </summary>
    internal class AsyncContext
    {
        #region Fields
        /// <summary>
        /// 异步线程执行完毕后回调方法。
        /// </summary>
        private Action<Exception> _completedCallBack;
        /// <summary>
        /// 线程是否通知停止。因为线程执行是异步执行的，外部的调用随时可能会通知线程停止运行。
        /// </summary>
        private bool _needStop;
		#endregion

        #region Properties
        /// <summary>
        /// 线程关联的的方法。
        /// </summary>
        protected internal readonly Delegate Action;
        /// <summary>
        /// 异步结束时需要传给IAsyncResult参数。
        /// </summary>
        protected internal IAsyncResult AsyncResult;
        /// <summary>
        /// 异步线程保存锁的状态.
        /// </summary>
        protected internal readonly object Synchronize = new object();
        #endregion

        /// <summary>
        /// 构造一个异步上下文。
        /// </summary>
        /// <param name="action">异步执行的方法。</param>
        /// <param name="asyncManager">异步管理器。供异步结束时回调。</param>
        public AsyncContext(Delegate action, AsyncManager asyncManager)
        {
            Action = action;
            // The manager is used here only to route the completion callback through CallView.
            _asyncManager = asyncManager;
        }

        /// <summary>
        /// 异步异常。当异步是因为异常引发异常时记录在这里。
        /// </summary>
        public Exception Exception { get; set; }

        private readonly AsyncManager _asyncManager;
        private bool _isAlive;
        private bool _isCompleted;

        /// <summary>
        /// 异步线程执行状态。是否已经开始还没有结束。
        /// </summary>
        public bool IsAlive
        {
            // The getter reads without the lock, and only the setter synchronizes on Synchronize.
            get { return _isAlive; }
            internal set
            {
                lock (Synchronize)
                {
                    _isAlive = value;
                }
            }
        }

        /// <summary>
        /// 异步线程执行状态。是否已经结束。
        /// </summary>
        public bool IsCompleted
        {
            get { return _isCompleted; }
            internal set
            {
                lock (Synchronize)
                {
                    //如果该线程已经结束，那么重复的通知他结束运行，是忽略的。
                    if (_isCompleted)
                    {
                        return;
                    }
                    //异步执行完毕，IsCompleted设置为true。
                    _isCompleted = value;
                    //回调线程执行完毕后的方法。
                    if (_completedCallBack != null)
                    {
                        // This runs while the lock is held and passes whatever Exception holds at
                        // this point. A callback registered after completion is handled by
                        // AsynWaitCompleted instead.
                        _asyncManager.CallView(_completedCallBack, Exception);
                    }
                }
            }
        }

        /// <summary>
        /// 异步线程是否通知立刻停止。
        /// 因为线程的执行是异步执行的，一个线程可能在另外执行线程时通知自己停止运行。
        /// </summary>
        public bool NeedStop
        {
            get { return _needStop; }
        }

        /// <summary>
        /// 通知该异步执行线程立刻停止运行。
        /// </summary>
        public void NotifyStop()
        {
            // This only raises the flag. The running delegate has to check NeedStop itself, and
            // nothing here clears the flag again.
            _needStop = true;
        }

        /// <summary>
        /// 异步等待，并且向异步线程注册异步结束。
        /// </summary>
        /// <param name="callBack">当异步线程执行完毕后的回调方法。</param>
        public void AsynWaitCompleted(Action<Exception> callBack)
        {
            // Taking the same lock as the IsCompleted setter keeps completion from slipping in
            // between storing the callback and checking IsCompleted, so the callback is not
            // missed.
            lock (Synchronize)
            {
                //向异步线程注册回调方法，当异步线程结束时回调注册的方法。
                _completedCallBack = callBack;

                //当注册回调方法的时候异步线程已经结束，那么立刻回调注册的方法。
                if (IsCompleted)
                {
                    if (_completedCallBack != null)
                    {
                        // Each call made after completion invokes the callback just given, so
                        // registering twice after the run ends calls back twice.
                        _asyncManager.CallView(_completedCallBack, Exception);
                    }
                }
            }
        }
    }
}
