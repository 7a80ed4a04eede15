// Stand-in: see AnalyticsItemBase; nothing is sent.
using System;

namespace Welnolia.Tormetro.Core.Analytics
{
    /// <summary>
    /// An exception record for the debug log; Describe tolerates a null exception and prints only
    /// its message, not the stack trace.
    /// </summary>
    internal class ExceptionAnalyticsItem : AnalyticsItemBase
    {
        public ExceptionAnalyticsItem(Exception exception, string where = "", bool fatal = false)
        {
            Exception = exception;
            Where = where;
            Fatal = fatal;
        }

        public Exception Exception { get; private set; }

        public string Where { get; private set; }

        public bool Fatal { get; private set; }

        protected override string Describe()
        {
            // With the defaults the fatal slot is empty, so a non-fatal error at "Save" logs as
            // "异常[Save]  msg" with a double space.
            return string.Format("异常[{0}] {1} {2}", Where, Fatal ? "致命" : "", Exception == null ? "" : Exception.Message);
        }
    }
}
