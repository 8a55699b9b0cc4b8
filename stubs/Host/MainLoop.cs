// Stand-in for the phone's main (UI) thread: a queue of work run on the thread that drives the app.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ME.Host
{
    /// <summary>
    /// The app's main thread. Awaits in the app come back here; async void methods (the app's event
    /// handlers) are counted while they run, which tells when the app has nothing left to do.
    /// </summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;
        Thread thread;

        /// <summary>Runs after each piece of work, so that the platform catches up with the app.</summary>
        public Action AfterWork { get; set; }

        /// <summary>Work that threw: on a phone, a crash.</summary>
        public Action<Exception> Crashed { get; set; }

        public int Operations => Volatile.Read(ref operations);

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs action on this thread as the main thread, then the work it causes until isIdle holds
        /// with nothing queued, or until the time-out. False on a time-out.
        /// </summary>
        public bool Run(Action action, Func<bool> isIdle, TimeSpan timeout)
        {
            SynchronizationContext previous = Current;
            SetSynchronizationContext(this);
            thread = Thread.CurrentThread;
            try
            {
                Execute(_ => action(), null);
                DateTime deadline = DateTime.UtcNow + timeout;
                while (DateTime.UtcNow < deadline)
                {
                    // Idle only when it holds before and after a short quiet spell.
                    bool idle = isIdle();
                    if (queue.TryTake(out var work, idle ? 50 : 20))
                        Execute(work.Callback, work.State);
                    else if (idle && isIdle())
                        return true;
                }
                return false;
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        void Execute(SendOrPostCallback callback, object state)
        {
            try
            {
                callback(state);
                AfterWork?.Invoke();
            }
            catch (Exception e)
            {
                Crashed?.Invoke(e);
            }
        }
    }
}
