/*
 * Tracks one drawing-open request through a state machine guarded by one lock. Defer starts a
 * clock and StartRetry marks that a retry has begun. Confirm or Fail settles the outcome; once it
 * is settled, later Confirm or Fail calls change nothing. Waiters in WaitForDocument and
 * WaitForRetryReturn sleep on the same monitor. They wake on PulseAll or on a 200 ms poll that
 * rechecks the deadline and the caller's cancel predicate. Deadlines run from the most recent
 * Defer: 30 seconds before a retry starts and 60 seconds after.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Welnolia.Tormetro.Core.Entity
{
    // One cancellable drawing-open attempt; only the first outcome is kept.
    internal sealed class BatchDrawingOpen
    {
        private readonly object gate = new object();
        private Stopwatch elapsed;
        private bool started;
        private bool finished;
        private bool retryReturned;

        public readonly string PathName;
        public ThreadStart RemoveIdleHandler { private get; set; }

        public void DetachIdle()
        {
            // Reads and clears the handler before invoking it, so a second call runs nothing
            // unless a new handler was assigned; none of this is done under the lock.
            var detach = RemoveIdleHandler;
            RemoveIdleHandler = null;
            if (detach != null) detach();
        }

        public long WaitMilliseconds
        {
            get { return elapsed == null ? 0 : elapsed.ElapsedMilliseconds; }
        }

        public object Document { get; private set; }
        public string Space { get; private set; }
        public string Error { get; private set; }
        public bool Deferred { get { return elapsed != null; } }

        public BatchDrawingOpen(string path)
        {
            PathName = Path.GetFullPath(path);
        }

        public bool Matches(string path)
        {
            // Relative paths never match, even when they would resolve to PathName, and the
            // comparison ignores case.
            return !string.IsNullOrEmpty(path) && Path.IsPathRooted(path) &&
                string.Equals(PathName, Path.GetFullPath(path),
                              StringComparison.OrdinalIgnoreCase);
        }

        public void Defer()
        {
            lock (gate) elapsed = Stopwatch.StartNew();
        }

        public bool StartRetry()
        {
            lock (gate)
            {
                // Checked first so that an expired wait fails before a retry can begin; only one
                // caller ever gets true.
                CheckDeadline();
                if (finished || started) return false;
                started = true;
                return true;
            }
        }

        public bool Confirm(object document, string space)
        {
            lock (gate)
            {
                CheckDeadline();
                if (finished) return false;
                // Thrown after the deadline check but before any state changes, so the attempt
                // stays open for a later Confirm or Fail.
                if (string.IsNullOrEmpty(space)) throw new InvalidDataException("当前布局名称为空");
                Document = document;
                Space = space;
                finished = true;
                Monitor.PulseAll(gate);
                return true;
            }
        }

        public void Fail(string reason)
        {
            lock (gate)
            {
                if (finished) return;
                Error = reason;
                finished = true;
                Monitor.PulseAll(gate);
            }
        }

        private void CheckDeadline()
        {
            // Callers already hold gate, and the nested lock in Fail re-enters it. Example:
            // deferred at 0 s and started at 20 s, the attempt survives 45 s and fails at 60 s;
            // never started, it fails at 30 s. Without Defer no deadline applies.
            if (!finished && elapsed != null &&
                elapsed.ElapsedMilliseconds >= (started ? 60 * 1000 : 30 * 1000))
            {
                Fail(started ? "开图超过60秒，未打印" : "等待开图超过30秒，未打印");
            }
        }

        public void FinishRetry()
        {
            lock (gate)
            {
                retryReturned = true;
                Monitor.PulseAll(gate);
            }
        }

        // Waits until a started retry has returned or the wait is cancelled.
        public void WaitForRetryReturn(Predicate<object> cancelled)
        {
            lock (gate)
            {
                while (started && !retryReturned && !cancelled(null))
                {
                    Monitor.Wait(gate, 200);
                }
            }
        }

        public bool WaitForDocument(Predicate<object> cancelled)
        {
            lock (gate)
            {
                while (!finished)
                {
                    CheckDeadline();
                    // The predicate runs while gate is held, so it must not wait for another
                    // thread that calls into this object.
                    if (cancelled(null)) Fail("已取消开图");
                    if (!finished) Monitor.Wait(gate, 200);
                }
                // A Confirm with a null document settles the attempt but still returns false here.
                return Document != null;
            }
        }
    }
}
