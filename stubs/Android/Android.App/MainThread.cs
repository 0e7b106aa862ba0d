// Stand-in for Android's main thread (its main Looper; not served here): one thread that runs the launched activity,
// every posted action and every await continuation inside them, one at a time, in the order they were posted.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.App
{
    public sealed class MainThread : SynchronizationContext
    {
        internal static readonly MainThread Instance = new MainThread();

        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int pending;

        MainThread()
        {
            // Runs as a background thread, so it never holds the process open, whereas Android's
            // main thread lives as long as the app process.
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                    try { callback(state); } finally { OperationCompleted(); }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>Nothing is queued or running, and no async void handler started on this thread is still going.</summary>
        public bool Idle => Volatile.Read(ref pending) == 0;

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref pending);
        public override void OperationCompleted() => Interlocked.Decrement(ref pending);

        public override void Post(SendOrPostCallback d, object state)
        {
            OperationStarted();
            queue.Add((d, state));
        }

        // Runs d on the main thread and waits for it; what it throws is thrown to the caller.
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == thread)
            {
                d(state);
                return;
            }
            ExceptionDispatchInfo thrown = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { thrown = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            thrown?.Throw();
        }
    }
}
