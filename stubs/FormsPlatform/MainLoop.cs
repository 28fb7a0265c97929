// Stand-in of the phone's Xamarin.Forms platform: the UI ("main") thread. One thread runs every posted action in
// order, with a SynchronizationContext that posts to it, so awaits, BackgroundWorker completions and
// Device.BeginInvokeOnMainThread come back to it as on a phone. It also tells when the app is idle.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace FormsPlatform
{
    /// <summary>
    /// The UI thread and its message queue.
    /// </summary>
    public sealed class MainLoop
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        /// <summary>
        /// Actions posted and not yet finished.
        /// </summary>
        private int queued;

        /// <summary>
        /// Operations the app started through the loop's SynchronizationContext (BackgroundWorker runs, async void
        /// handlers) and animations, not yet completed.
        /// </summary>
        private int operations;

        private long lastActivity = Environment.TickCount64;

        /// <summary>
        /// An exception escaped an action on the loop (on a phone it would end the app).
        /// </summary>
        public event Action<Exception> UnhandledException;

        public MainLoop()
        {
            thread = new Thread(Pump) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsOnLoopThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            Interlocked.Increment(ref queued);
            queue.Add(action);
        }

        /// <summary>
        /// Runs the function on the loop and returns its result; an exception it throws is thrown here.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsOnLoopThread)
            {
                return function();
            }
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        public void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        public void OperationStarted() => Interlocked.Increment(ref operations);

        public void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>
        /// Waits until the app is idle: no started operation is outstanding (or the app waits for the user, e.g. an
        /// alert is on screen), the queue is empty and nothing ran on the loop for quietMs. Gives up after maxMs and
        /// returns false.
        /// </summary>
        public bool WaitIdle(Func<bool> waitsForUser, int quietMs = 150, int maxMs = 30000)
        {
            if (IsOnLoopThread)
            {
                throw new InvalidOperationException("WaitIdle would block the main loop");
            }
            long start = Environment.TickCount64;
            while (true)
            {
                bool busy = Volatile.Read(ref operations) > 0 && !waitsForUser();
                busy = busy || Volatile.Read(ref queued) > 0;
                long now = Environment.TickCount64;
                if (!busy && now - Volatile.Read(ref lastActivity) >= quietMs)
                {
                    return true;
                }
                if (now - start >= maxMs)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
        }

        private void Pump()
        {
            SynchronizationContext.SetSynchronizationContext(new LoopContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }
                finally
                {
                    Volatile.Write(ref lastActivity, Environment.TickCount64);
                    Interlocked.Decrement(ref queued);
                }
            }
        }

        private sealed class LoopContext : SynchronizationContext
        {
            private readonly MainLoop loop;

            public LoopContext(MainLoop loop)
            {
                this.loop = loop;
            }

            public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => loop.Invoke(() => d(state));

            public override void OperationStarted() => loop.OperationStarted();

            public override void OperationCompleted() => loop.OperationCompleted();

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
