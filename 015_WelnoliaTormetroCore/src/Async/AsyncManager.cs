using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Delegates = System;

namespace Welnolia.Tormetro.Core.Async
{
    /// <summary>
    /// 线程管理类
    /// </summary>
    internal class AsyncManager
    {
        /// <summary>
        /// Fallback handler used when a job or UI call throws. The constructor replaces a null
        /// argument with ExceptionHandler, so after construction this field is never null and the
        /// "unhandled" log branches below never run.
        /// </summary>
        private readonly Action<Exception> _exceptionHandler;

        /// <summary>
        /// UI context that receives Post and Send. The parameterless constructor, which Instance
        /// uses, leaves it null until OnAppStarted fills it from the calling thread. Any UI call
        /// made before that throws a NullReferenceException.
        /// </summary>
        private SynchronizationContext _syncContext;

        #region 单例

        /// <summary>
        /// Lazily created without a lock. If two threads read Instance at the same moment, each may
        /// build its own manager, and each of those has a separate job list.
        /// </summary>
        static AsyncManager _instance;

        SynchronizationContext SyncContext
        {
            get
            {
                return _syncContext;
            }
        }

        public static AsyncManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AsyncManager();
                    // Chooses how jobs start. When the runtime major version is below 5, delegate
                    // BeginInvoke is used. Otherwise a dedicated background thread is used,
                    // because later runtimes do not support delegate BeginInvoke.
                    _instance.isFramework = Environment.Version.Major < 5;
                }
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// 线程管理类
        /// </summary>
        public AsyncManager()
            : this(null, null as WindowsFormsSynchronizationContext)
        { }
        /// <summary>
        /// 线程管理类
        /// </summary>
        /// <param name="exceptionHandler">异步执行异常委托</param>
        public AsyncManager(Action<Exception> exceptionHandler)
            : this(exceptionHandler, SynchronizationContext.Current as WindowsFormsSynchronizationContext) { }

        /// <summary>
        /// 线程管理类
        /// </summary>
        /// <param name="exceptionHandler">异步执行异常委托</param>
        /// <param name="syncContext">UI线程同步上下文</param>
        public AsyncManager(Action<Exception> exceptionHandler, WindowsFormsSynchronizationContext syncContext)
        {
            // Substitutes ExceptionHandler for a null argument, which only logs the error. Callers
            // cannot switch error handling off this way.
            _exceptionHandler = exceptionHandler == null ? ExceptionHandler : exceptionHandler;
            _syncContext = syncContext;
        }

        /// <summary>
        /// 异步调用UI线程，不等待UI线程返回
        /// </summary>
        /// <param name="method">调用方法</param>
        public void BeginInvokeUI(Delegate method)
        {
            BeginInvokeUI(method, null);
        }

        /// <summary>
        /// 异步调用UI线程，不等待UI线程返回
        /// </summary>
        /// <param name="method">调用方法</param>
        /// <param name="args">参数列表</param>
        public void BeginInvokeUI(Delegate method, params object[] args)
        {
            if (method == null)
            {
                // Fails before anything is queued, so a null delegate never reaches the UI thread.
                throw new Exception(("委托不能为空"));
            }
            string methodName = string.Empty;
            if (AsyncLoger.LogLevel == AsyncLogLevel.Debug)
            {
                // The method description is built only at Debug level because it walks reflection
                // and captures the caller's stack. At other levels methodName stays empty and the
                // timing log below is skipped.
                methodName = MethodToString(method.Method, args, new StackTrace());
                AsyncLoger.OnLog(this, AsyncLogLevel.Debug, "线程管理-BeginInvokeUI-Post：{0}", methodName);
            }
            // Queues the call and returns at once. The state array carries the arguments and the
            // time of queuing, so the lambda can log how long the call waited. Example: queued at
            // 10.000s and run at 10.250s logs a wait of 250 ms.
            SyncContext.Post(p =>
            {
                DateTime startTime = DateTime.Now;
                object[] objs = p as object[];
                DateTime beginTime = (DateTime)objs[1];
                try
                {
                    // DynamicInvoke wraps any exception thrown by the target in a
                    // TargetInvocationException. That is why ex.InnerException is logged, while
                    // the handler receives the wrapper ex.
                    method.DynamicInvoke(objs[0] as object[]);
                }
                catch (Exception ex)
                {
                    try
                    {
                        if (_exceptionHandler == null)
                        {
                            AsyncLoger.OnLog(this, AsyncLogLevel.Error, "线程管理-异步委托在UI线程执行时发生异常，且异常未处理", ex.InnerException);
                        }
                        else
                        {
                            AsyncLoger.OnLog(this, AsyncLogLevel.Error, "线程管理-异步委托在UI线程执行时发生异常", ex.InnerException); 
                            _exceptionHandler.Invoke(ex);
                        }
                    }
                    catch (Exception exex)
                    {
                        // Every failure path is swallowed here because an exception escaping a
                        // posted callback would surface on the UI message loop.
                        try
                        {
                            AsyncLoger.OnLog(this, AsyncLogLevel.Error, "线程管理-异步委托在UI线程执行时发生异常，处理异常时再发生异常", exex);
                        }
                        catch { }
                    }
                }
                finally
                {
                    if (AsyncLoger.LogLevel == AsyncLogLevel.Debug)
                    {
                        DateTime endTime = DateTime.Now;
                        AsyncLoger.OnLog(this, AsyncLogLevel.Debug, "线程管理-BeginInvokeUI-执行完成，等待：{0}，开始时间：{1}，结束时间：{2}，耗时：{3}，方法信息：{4}"
                            , (startTime - beginTime).TotalMilliseconds, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), endTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), (endTime - startTime).TotalMilliseconds, methodName);
                    }
                }
            }, new object[] { args, DateTime.Now });
        }

        /// <summary>
        /// 异步调用UI线程，并等待UI控件线程返回
        /// </summary>
        /// <param name="method">调用方法</param>
        /// <returns>调用方法返回结果</returns>
        public object InvokeUI(Delegate method)
        {
            return InvokeUI(method, null);
        }

        /// <summary>
        /// 异步调用UI线程，并等待UI控件线程返回
        /// </summary>
        /// <param name="method">调用方法</param>
        /// <param name="args">参数列表</param>
        /// <returns>调用方法返回结果</returns>
        public object InvokeUI(Delegate method, params object[] args)
        {
            if (method == null)
            {
                throw new Exception(("委托不能为空"));
            }
            string methodName = string.Empty;
            if (AsyncLoger.LogLevel == AsyncLogLevel.Debug)
            {
                methodName = MethodToString(method.Method, args, new StackTrace());
                AsyncLoger.OnLog(this, AsyncLogLevel.Debug, "线程管理-InvokeUI-Send：{0}", methodName);
            }
            object resualt = null;
            // Blocks the caller until the UI thread has run the delegate. Unlike BeginInvokeUI,
            // exceptions are not caught; they pass back through Send to the caller. If this is
            // called from the UI thread itself, the context runs the delegate inline.
            SyncContext.Send(p =>
            {
                DateTime startTime = DateTime.Now;
                object[] objs = p as object[];
                DateTime beginTime = (DateTime)objs[1];
                try
                {
                    // Captured through the closure. This only works because Send completes before
                    // the return below.
                    resualt = method.DynamicInvoke(objs[0] as object[]);
                }
                finally
                {
                    if (AsyncLoger.LogLevel == AsyncLogLevel.Debug)
                    {
                        DateTime endTime = DateTime.Now;
                        AsyncLoger.OnLog(this, AsyncLogLevel.Debug, "线程管理-InvokeUI-执行完成，等待：{0}，开始时间：{1}，结束时间：{2}，耗时：{3}，方法信息：{4}"
                            , (startTime - beginTime).TotalMilliseconds, startTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), endTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), (endTime - startTime).TotalMilliseconds, methodName);
                    }
                }
            }, new object[] { args, DateTime.Now });
            return resualt;
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <param name="action">UI线程执行的方法</param>
        public void CallView(Delegates.Action action)
        {
            // Every CallView overload queues a UI call without waiting. The typed argument array
            // must match the delegate signature, or DynamicInvoke fails on the UI thread and only
            // the exception handler sees it.
            BeginInvokeUI(action);
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T">方法参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数</param>
        public void CallView<T>(Action<T> action, T t1)
        {
            BeginInvokeUI(action, new object[] { t1 });
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T1">方法第1个参数类型</typeparam>
        /// <typeparam name="T2">方法第2个参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数1</param>
        /// <param name="t2">方法参数2</param>
        public void CallView<T1, T2>(Delegates.Action<T1, T2> action, T1 t1, T2 t2)
        {
            BeginInvokeUI(action, new object[] { t1, t2 });
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T1">方法第1个参数类型</typeparam>
        /// <typeparam name="T2">方法第2个参数类型</typeparam>
        /// <typeparam name="T3">方法第3个参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数1</param>
        /// <param name="t2">方法参数2</param>
        /// <param name="t3">方法参数3</param>
        public void CallView<T1, T2, T3>(Delegates.Action<T1, T2, T3> action, T1 t1, T2 t2, T3 t3)
        {
            BeginInvokeUI(action, new object[] { t1, t2, t3 });
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T1">方法第1个参数类型</typeparam>
        /// <typeparam name="T2">方法第2个参数类型</typeparam>
        /// <typeparam name="T3">方法第3个参数类型</typeparam>
        /// <typeparam name="T4">方法第4个参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数1</param>
        /// <param name="t2">方法参数2</param>
        /// <param name="t3">方法参数3</param>
        /// <param name="t4">方法参数4</param>
        public void CallView<T1, T2, T3, T4>(Delegates.Action<T1, T2, T3, T4> action, T1 t1, T2 t2, T3 t3, T4 t4)
        {
            BeginInvokeUI(action, new object[] { t1, t2, t3, t4 });
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T1">方法第1个参数类型</typeparam>
        /// <typeparam name="T2">方法第2个参数类型</typeparam>
        /// <typeparam name="T3">方法第3个参数类型</typeparam>
        /// <typeparam name="T4">方法第4个参数类型</typeparam>
        /// <typeparam name="T5">方法第5个参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数1</param>
        /// <param name="t2">方法参数2</param>
        /// <param name="t3">方法参数3</param>
        /// <param name="t4">方法参数4</param>
        /// <param name="t5">方法参数5</param>
        public void CallView<T1, T2, T3, T4, T5>(Delegates.Action<T1, T2, T3, T4, T5> action, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5)
        {
            BeginInvokeUI(action, new object[] { t1, t2, t3, t4, t5 });
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T1">方法第1个参数类型</typeparam>
        /// <typeparam name="T2">方法第2个参数类型</typeparam>
        /// <typeparam name="T3">方法第3个参数类型</typeparam>
        /// <typeparam name="T4">方法第4个参数类型</typeparam>
        /// <typeparam name="T5">方法第5个参数类型</typeparam>
        /// <typeparam name="T6">方法第6个参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数1</param>
        /// <param name="t2">方法参数2</param>
        /// <param name="t3">方法参数3</param>
        /// <param name="t4">方法参数4</param>
        /// <param name="t5">方法参数5</param>
        /// <param name="t6">方法参数6</param>
        public void CallView<T1, T2, T3, T4, T5, T6>(Delegates.Action<T1, T2, T3, T4, T5, T6> action, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6)
        {
            BeginInvokeUI(action, new object[] { t1, t2, t3, t4, t5, t6 });
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T1">方法第1个参数类型</typeparam>
        /// <typeparam name="T2">方法第2个参数类型</typeparam>
        /// <typeparam name="T3">方法第3个参数类型</typeparam>
        /// <typeparam name="T4">方法第4个参数类型</typeparam>
        /// <typeparam name="T5">方法第5个参数类型</typeparam>
        /// <typeparam name="T6">方法第6个参数类型</typeparam>
        /// <typeparam name="T7">方法第7个参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数1</param>
        /// <param name="t2">方法参数2</param>
        /// <param name="t3">方法参数3</param>
        /// <param name="t4">方法参数4</param>
        /// <param name="t5">方法参数5</param>
        /// <param name="t6">方法参数6</param>
        /// <param name="t7">方法参数7</param>
        public void CallView<T1, T2, T3, T4, T5, T6, T7>(Delegates.Action<T1, T2, T3, T4, T5, T6, T7> action, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7)
        {
            BeginInvokeUI(action, new object[] { t1, t2, t3, t4, t5, t6, t7 });
        }

        /// <summary>
        /// 异步调用UI线程
        /// </summary>
        /// <typeparam name="T1">方法第1个参数类型</typeparam>
        /// <typeparam name="T2">方法第2个参数类型</typeparam>
        /// <typeparam name="T3">方法第3个参数类型</typeparam>
        /// <typeparam name="T4">方法第4个参数类型</typeparam>
        /// <typeparam name="T5">方法第5个参数类型</typeparam>
        /// <typeparam name="T6">方法第6个参数类型</typeparam>
        /// <typeparam name="T7">方法第7个参数类型</typeparam>
        /// <typeparam name="T8">方法第8个参数类型</typeparam>
        /// <param name="action">UI线程执行的方法</param>
        /// <param name="t1">方法参数1</param>
        /// <param name="t2">方法参数2</param>
        /// <param name="t3">方法参数3</param>
        /// <param name="t4">方法参数4</param>
        /// <param name="t5">方法参数5</param>
        /// <param name="t6">方法参数6</param>
        /// <param name="t7">方法参数7</param>
        /// <param name="t8">方法参数8</param>
        public void CallView<T1, T2, T3, T4, T5, T6, T7, T8>(Delegates.Action<T1, T2, T3, T4, T5, T6, T7, T8> action, T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6, T7 t7, T8 t8)
        {
            BeginInvokeUI(action, new object[] { t1, t2, t3, t4, t5, t6, t7, t8 });
        }

        /// <summary>
        /// Contexts of jobs not yet finished. Every read and write happens under a lock on this
        /// list. Entries are removed only in OnAsyncFinish, which runs after the job completes.
        /// </summary>
        private readonly List<AsyncContext> _contextList = new List<AsyncContext>(128);

        /// <summary>
        /// Chosen from the runtime version for every manager, and set again by Instance. Delegate
        /// BeginInvoke is used only on runtimes that support it.
        /// </summary>
        private bool isFramework = Environment.Version.Major < 5;
        /// <summary>
        /// 检查当前是不是.net framework
        /// </summary>
        /// <returns>是不是.net framework</returns>
        bool isDotNetFramework()
        {
            return Environment.Version.Major <= 4;
        }

        /// <summary>
        /// Registers the context before the job starts, so IsRunning and StopInvoke see it at once.
        /// Unless something removes it, an entry stays in the list until OnAsyncFinish runs.
        /// </summary>
        AsyncContext BeginInvokeInternal(Delegate action, params object[] args)
        {
            AsyncContext context = new AsyncContext(action, this);
            lock (_contextList)
            {
                _contextList.Add(context);
            }

            if (isFramework)
            {
                Delegates.Action<Delegate, AsyncContext, object[], StackTrace> syncRun = AsyncRun;
                // The context is passed as AsyncState, so OnAsyncFinish can find which entry to
                // remove. The StackTrace captures the caller for Debug logs.
                context.AsyncResult = syncRun.BeginInvoke(action, context, args, new StackTrace(), OnAsyncFinish, context);
                return context;
            }
            else
            {
                // Stands in for the IAsyncResult a delegate BeginInvoke would give, so
                // completion ends in the same OnAsyncFinish path on both branches.
                ExAsyncResult asyncResult = new ExAsyncResult(OnAsyncFinish, context);
                context.AsyncResult = asyncResult;
                Thread thr = new Thread(delegate (object param) {
                    try
                    {
                        object[] objs = param != null ? (object[])param : null;
                        AsyncRun(action, context, objs, new StackTrace());
                    }
                    catch (Exception ex)
                    {
                        AsyncLoger.OnLog(this, AsyncLogLevel.Error, "异步执行异常", ex);
                    }                    
                    finally
                    {
                        try
                        {
                            // Completing the result fires OnAsyncFinish, which removes the
                            // context. This runs even after a failed job.
                            asyncResult.OnCompleted();
                        }
                        catch { }
                    }
                });
                // A background thread does not keep the process alive when the application exits.
                thr.IsBackground = true;
                thr.Start(args);
                return context;
            }
        }

        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <param name="action">异步调用委托</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke(Action<AsyncContext> action)
        {
            return BeginInvokeInternal(action);
        }

        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <param name="p1">异步调用委托第1个参数</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke<T1>(Delegates.Action<AsyncContext, T1> action, T1 p1)
        {
            return BeginInvokeInternal(action, p1);
        }
        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <param name="p1">异步调用委托第1个参数</param>
        /// <param name="p2">异步调用委托第2个参数</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke<T1, T2>(Delegates.Action<AsyncContext, T1, T2> action, T1 p1, T2 p2)
        {
            return BeginInvokeInternal(action, p1, p2);
        }
        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <param name="p1">异步调用委托第1个参数</param>
        /// <param name="p2">异步调用委托第2个参数</param>
        /// <param name="p3">异步调用委托第3个参数</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke<T1, T2, T3>(Delegates.Action<AsyncContext, T1, T2, T3> action, T1 p1, T2 p2, T3 p3)
        {
            return BeginInvokeInternal(action, p1, p2, p3);
        }
        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <param name="p1">异步调用委托第1个参数</param>
        /// <param name="p2">异步调用委托第2个参数</param>
        /// <param name="p3">异步调用委托第3个参数</param>
        /// <param name="p4">异步调用委托第4个参数</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke<T1, T2, T3, T4>(Delegates.Action<AsyncContext, T1, T2, T3, T4> action, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            return BeginInvokeInternal(action, p1, p2, p3, p4);
        }
        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <param name="p1">异步调用委托第1个参数</param>
        /// <param name="p2">异步调用委托第2个参数</param>
        /// <param name="p3">异步调用委托第3个参数</param>
        /// <param name="p4">异步调用委托第4个参数</param>
        /// <param name="p5">异步调用委托第5个参数</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke<T1, T2, T3, T4, T5>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5> action, T1 p1, T2 p2, T3 p3, T4 p4, T5 p5)
        {
            return BeginInvokeInternal(action, p1, p2, p3, p4, p5);
        }
        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <typeparam name="T6">异步调用委托第6个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <param name="p1">异步调用委托第1个参数</param>
        /// <param name="p2">异步调用委托第2个参数</param>
        /// <param name="p3">异步调用委托第3个参数</param>
        /// <param name="p4">异步调用委托第4个参数</param>
        /// <param name="p5">异步调用委托第5个参数</param>
        /// <param name="p6">异步调用委托第6个参数</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke<T1, T2, T3, T4, T5, T6>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5, T6> action, T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6)
        {
            return BeginInvokeInternal(action, p1, p2, p3, p4, p5, p6);
        }
        /// <summary>
        /// 异步调用并立即返回
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <typeparam name="T6">异步调用委托第6个参数类型</typeparam>
        /// <typeparam name="T7">异步调用委托第7个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <param name="p1">异步调用委托第1个参数</param>
        /// <param name="p2">异步调用委托第2个参数</param>
        /// <param name="p3">异步调用委托第3个参数</param>
        /// <param name="p4">异步调用委托第4个参数</param>
        /// <param name="p5">异步调用委托第5个参数</param>
        /// <param name="p6">异步调用委托第6个参数</param>
        /// <param name="p7">异步调用委托第7个参数</param>
        /// <returns>异步任务上下文</returns>
        public AsyncContext BeginInvoke<T1, T2, T3, T4, T5, T6, T7>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5, T6, T7> action, T1 p1, T2 p2, T3 p3, T4 p4, T5 p5, T6 p6, T7 p7)
        {
            return BeginInvokeInternal(action, p1, p2, p3, p4, p5, p6, p7);
        }

        bool IsRunningInternal(Delegate action)
        {
            AsyncContext context;
            lock (_contextList)
            {
                // Matches by delegate equality: same target object and same method. A fresh
                // delegate for the same instance method still matches. "Running" here means
                // registered and not yet finished.
                context = _contextList.Find(a => a.Action == action);
            }
            return context != null;
        }

        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning(Action<AsyncContext> action)
        {
            return IsRunningInternal(action);
        }

        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning<T1>(Delegates.Action<AsyncContext, T1> action)
        {
            return IsRunningInternal(action);
        }
        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning<T1, T2>(Delegates.Action<AsyncContext, T1, T2> action)
        {
            return IsRunningInternal(action);
        }
        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning<T1, T2, T3>(Delegates.Action<AsyncContext, T1, T2, T3> action)
        {
            return IsRunningInternal(action);
        }
        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning<T1, T2, T3, T4>(Delegates.Action<AsyncContext, T1, T2, T3, T4> action)
        {
            return IsRunningInternal(action);
        }
        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning<T1, T2, T3, T4, T5>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5> action)
        {
            return IsRunningInternal(action);
        }
        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <typeparam name="T6">异步调用委托第6个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning<T1, T2, T3, T4, T5, T6>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5, T6> action)
        {
            return IsRunningInternal(action);
        }
        /// <summary>
        /// 检查异步调用是否存在
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <typeparam name="T6">异步调用委托第6个参数类型</typeparam>
        /// <typeparam name="T7">异步调用委托第7个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        /// <returns>检查结果</returns>
        public bool IsRunning<T1, T2, T3, T4, T5, T6, T7>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5, T6, T7> action)
        {
            return IsRunningInternal(action);
        }

        void StopInvokeInternal(Delegate action)
        {
            lock (_contextList)
            {
                foreach (var context in _contextList)
                {
                    if (context.Action == action)
                    {
                        // Only signals the job. The job itself must watch its context to stop.
                        // This call does not wait.
                        context.NotifyStop();
                    }
                }
            }
        }
        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke(Action<AsyncContext> action)
        {
            StopInvokeInternal(action);
        }

        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke<T1>(Delegates.Action<AsyncContext, T1> action)
        {
            StopInvokeInternal(action);
        }
        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke<T1, T2>(Delegates.Action<AsyncContext, T1, T2> action)
        {
            StopInvokeInternal(action);
        }
        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke<T1, T2, T3>(Delegates.Action<AsyncContext, T1, T2, T3> action)
        {
            StopInvokeInternal(action);
        }
        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke<T1, T2, T3, T4>(Delegates.Action<AsyncContext, T1, T2, T3, T4> action)
        {
            StopInvokeInternal(action);
        }
        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke<T1, T2, T3, T4, T5>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5> action)
        {
            StopInvokeInternal(action);
        }
        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <typeparam name="T6">异步调用委托第6个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke<T1, T2, T3, T4, T5, T6>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5, T6> action)
        {
            StopInvokeInternal(action);
        }
        /// <summary>
        /// 异步停止异步调用
        /// </summary>
        /// <typeparam name="T1">异步调用委托第1个参数类型</typeparam>
        /// <typeparam name="T2">异步调用委托第2个参数类型</typeparam>
        /// <typeparam name="T3">异步调用委托第3个参数类型</typeparam>
        /// <typeparam name="T4">异步调用委托第4个参数类型</typeparam>
        /// <typeparam name="T5">异步调用委托第5个参数类型</typeparam>
        /// <typeparam name="T6">异步调用委托第6个参数类型</typeparam>
        /// <typeparam name="T7">异步调用委托第7个参数类型</typeparam>
        /// <param name="action">异步调用委托</param>
        public void StopInvoke<T1, T2, T3, T4, T5, T6, T7>(Delegates.Action<AsyncContext, T1, T2, T3, T4, T5, T6, T7> action)
        {
            StopInvokeInternal(action);
        }

        /// <summary>
        /// 异步停止所有异步调用
        /// </summary>
        public void StopAllInvokeAndWait()
        {
            // Copies the list under the lock, then signals and waits outside it. Waiting while
            // holding the lock would deadlock, because OnAsyncFinish needs that lock to remove
            // each finished job.
            List<AsyncContext> list = new List<AsyncContext>();
            lock (_contextList)
            {
                list.AddRange(_contextList);
            }
            foreach (var context in list)
            {
                context.NotifyStop();
            }
            foreach (var context in list)
            {
                // Waits up to 20 s per job in turn, so the total time can grow with the number of
                // jobs. On the first timeout it throws, and later jobs are not waited on. Both
                // start branches assign AsyncResult before the job runs.
                if (!context.AsyncResult.AsyncWaitHandle.WaitOne(20000))
                {
                    throw new Exception("等待线程停止超时, method=" + context.Action.Method.Name + ", class=" + context.Action.Method.ReflectedType.FullName);
                }
            }
        }


        //异步任务执行
        void AsyncRun(Delegate action, AsyncContext context, object[] args, StackTrace stackTrace)
        {
            // Prepends the context so the delegate receives it as its first parameter. Example:
            // args {a, b} becomes {context, a, b}. A null args array, as from
            // BeginInvoke(Action<AsyncContext>), throws here before the job runs.
            object[] arguments = new object[args.Length + 1];
            arguments[0] = context;
            for (int i = 1; i < arguments.Length; i++)
            {
                arguments[i] = args[i - 1];
            }
            string methodName = string.Empty;
            if (AsyncLoger.LogLevel == AsyncLogLevel.Debug)
            {
                methodName = MethodToString(action.Method, arguments, stackTrace);
            }
            Stopwatch sw = new Stopwatch();
            try
            {
                if (AsyncLoger.LogLevel == AsyncLogLevel.Debug)
                {
                    AsyncLoger.OnLog(this, AsyncLogLevel.Debug, "线程管理-异步调用开始执行：{0}", methodName);
                }
                // IsAlive is set only once the delegate is about to run, so a job that is queued
                // but not yet started shows as not alive.
                context.IsAlive = true;
                sw.Start();
                action.DynamicInvoke(arguments);
                sw.Stop();
            }
            catch (Exception ex)
            {
                try
                {
                    sw.Stop();
                    // Stores the unwrapped exception from TargetInvocationException so callers can
                    // inspect it after completion.
                    context.Exception = ex.InnerException;
                    if (_exceptionHandler == null)
                    {
                        AsyncLoger.OnLog(this, AsyncLogLevel.Error, "线程管理-异步调用发生异常，且异常未处理", ex.InnerException);
                    }
                    else
                    {
                        // The handler runs synchronously on the UI thread, so this worker waits
                        // for it. Any failure from the handler or from Send is swallowed by the
                        // empty catch.
                        InvokeUI(_exceptionHandler, ex.InnerException);
                    }
                }
                catch { }
            }
            finally
            {
                // Always marks completion, even after a failure, before the logging that follows.
                context.IsAlive = false;
                context.IsCompleted = true;
                if (AsyncLoger.LogLevel == AsyncLogLevel.Debug)
                {
                    if (context.Exception != null)
                    {
                        AsyncLoger.OnLog(this, AsyncLogLevel.Debug, "线程管理-异步调用执行失败，耗时：{0}，方法信息：{1}，错误信息：{2}", sw.ElapsedMilliseconds, methodName, context.Exception);
                    }
                    else
                    {
                        AsyncLoger.OnLog(this, AsyncLogLevel.Debug, "线程管理-异步调用执行完成，耗时：{0}，方法信息：{1}", sw.ElapsedMilliseconds, methodName);
                    }
                }
            }
        }

        /// <summary>
        /// 获取方法描述
        /// </summary>
        /// <param name="medth">方法信息</param>
        /// <param name="args">参数列表</param>
        /// <param name="stackTrace">调用堆栈</param>
        /// <returns>方法描述</returns>
        public string MethodToString(MethodInfo medth, object[] args, StackTrace stackTrace)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                //方法名
                sb.Append("方法名：" + medth);

                //参数列表
                ParameterInfo[] ps = medth.GetParameters();
                if (ps != null && ps.Length > 0)
                {
                    sb.Append("\r\n参数列表：{");
                    for (int i = 0; i < ps.Length; i++)
                    {
                        if (i > 0)
                        {
                            sb.Append(", ");
                        }
                        ParameterInfo p = ps[i];
                        // Values of parameters named password or pwd, in any letter case, are
                        // masked in the log.
                        if (p.Name.ToLower() == "password" || p.Name.ToLower() == "pwd")
                        {
                            sb.Append(p.ToString() + ":***");
                        }
                        else
                        {
                            // Assumes args lines up with the parameters by index. A shorter or
                            // null array throws, and the catch below then returns the error text
                            // instead.
                            sb.Append(p.ToString() + ":" + (args[i] ?? "null"));
                        }
                    }
                    sb.Append("}");
                }

                //调用堆栈
                sb.Append("\r\n调用堆栈：{" + stackTrace.ToString() + "}");

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Never throws, so building a log message cannot break the call it describes.
                return "MethodToString发生异常：" + ex.ToString();
            }
        }

        void OnAsyncFinish(IAsyncResult result)
        {
            lock (_contextList)
            {
                AsyncContext context = result.AsyncState as AsyncContext;
                // Removes by reference, so any duplicate entries of the same context are all
                // dropped.
                _contextList.RemoveAll(a => a == context);
            }
        }

        #region 插件接口实现

        /// <summary>
        /// 获取插件名
        /// </summary>
        public string PluginName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// 应用程序启动后调用
        /// </summary>
        public void OnAppStarted()
        {
            // Captures the context only when none is set, so this must be called on the UI thread
            // after the message loop context exists.
            if (_syncContext == null)
            { 
                _syncContext = SynchronizationContext.Current;
            }
        }

        /// <summary>
        /// 异步异常处理
        /// </summary>
        /// <param name="ex">异步异常</param>
        private void ExceptionHandler(Exception ex)
        {
            AsyncLoger.OnLog(this, AsyncLogLevel.Error, "线程管理-异步调用发生异常", ex);
        }

        /// <summary>
        /// 应用程序退出前调用
        /// </summary>
        public void OnAppDisposed()
        {
           
        }

        /// <summary>
        /// 用户登录后调用
        /// </summary>
        public void OnLogin()
        {
         
        }

        /// <summary>
        /// 用户退出前调用
        /// </summary>
        public void OnLogout()
        {
         
        }
        #endregion

        class ExAsyncResult : IAsyncResult
        {
            private readonly AsyncCallback _callback;
            private readonly IAsyncResult _innerResult;
            /// <summary>
            /// Auto-reset event. One waiter consumes the signal, so a second wait on the same
            /// result would block until it times out.
            /// </summary>
            private readonly AutoResetEvent _waitHandle = new AutoResetEvent(false);
            private readonly object _asyncState;
            private bool _isCompleted;
            private bool _completedSynchronously;

            public object AsyncState
            {
                get { return _asyncState; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return _waitHandle; }
            }

            public bool CompletedSynchronously
            {
                get { return _completedSynchronously; }
            }

            public bool IsCompleted
            {
                get { return _isCompleted; }

                private set
                {
                    // Completion is one-way. Later calls do nothing, so the callback fires at most
                    // once.
                    if (!_isCompleted)
                    {
                        _isCompleted = value;
                        if (value)
                        {
                            _waitHandle.Set();
                            if (_callback != null) _callback(this);
                        }

                    }
                }
            }

            public ExAsyncResult(AsyncCallback callback, object asyncState)
            {
                _callback = callback;
                _asyncState = asyncState;
            }

            internal void OnCompleted()
            {
                IsCompleted = true;
            }
        }
    }
}
