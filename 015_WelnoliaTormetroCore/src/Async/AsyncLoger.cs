using System;

namespace Welnolia.Tormetro.Core.Async
{
    /// <summary>
    /// 异步日记记录者。
    /// </summary>
    internal class AsyncLoger
    {
        /// <summary>
        /// 异步日记纪录等级。
        /// </summary>
        public static AsyncLogLevel LogLevel { get; set; }

        /// <summary>
        /// 外部监视日记事件。
        /// </summary>
        public static event EventHandler<AsyncLogEventArgs> Log;

        /// <summary>
        /// 私有构造，预防对象被外部构造。
        /// </summary>
        private AsyncLoger()
        {
            LogLevel = AsyncLogLevel.Debug;
        }

        /// <summary>
        /// 日记记录器记录日记。
        /// </summary>
        /// <param name="sender">日记发送者。</param>
        /// <param name="logLevel">日记等级。</param>
        /// <param name="log">日记内容。</param>
        /// <param name="args">日记参数。</param>
        protected internal static void OnLog(object sender, AsyncLogLevel logLevel, string log, params object[] args)
        {
            // With no subscribers, no event args are built. LogLevel is not consulted here.
            if (Log != null)
            {
                try
                {
                    // Handlers run synchronously on the calling thread. If one throws, the rest of
                    // the invocation list is skipped and the exception is swallowed below.
                    Log(sender, new AsyncLogEventArgs(logLevel, log, args));
                }
                catch (Exception)
                {
                    //无论如何不能让执行线程出异常。
                }
            }
        }

    }

    /// <summary>
    /// 事件参数。
    /// </summary>
    internal class AsyncLogEventArgs : EventArgs
    {
        /// <summary>
        /// 日记等级。
        /// </summary>
        public AsyncLogLevel LogLevel { get; private set; }

        /// <summary>
        /// 日记内容。
        /// </summary>
        public string Log { get; private set; }

        /// <summary>
        /// 日记内容中的参数。
        /// </summary>
        public object[] Args { get; private set; }

        /// <summary>
        /// 构造事件参数。
        /// </summary>
        /// <param name="logLevel">日记等级。</param>
        /// <param name="log">日记内容。</param>
        /// <param name="args">日记内容中的参数。</param>
        public AsyncLogEventArgs(AsyncLogLevel logLevel, string log, params object[] args)
        {
            LogLevel = logLevel;
            Log = log;
            // The array is kept by reference. When OnLog gets no extra arguments, it is an empty
            // array.
            Args = args;
        }
    }
}
