// Stands in for the phone's Xamarin.Forms platform: the main (UI) thread's message loop and its
// SynchronizationContext, as Android's Looper gives it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ValsaTo.Host
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback cb, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int asyncVoidInFlight;
        int delayedInFlight;
        /// <summary>Timers are held here while armed, so the collector does not drop them.</summary>
        internal readonly ConcurrentDictionary<Timer, byte> Timers = new ConcurrentDictionary<Timer, byte>();

        public int ThreadId { get; private set; }
        public bool IsUiThread => Environment.CurrentManagedThreadId == ThreadId;

        /// <summary>Exceptions that escaped a posted callback (an async void handler, a timer): a crash on a phone.</summary>
        public event Action<Exception> Error;

        public void Attach()
        {
            ThreadId = Environment.CurrentManagedThreadId;
            SetSynchronizationContext(this);
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public void Post(Action a) => queue.Add((_ => a(), null));

        /// <summary>Posts after a delay; Settle waits for it.</summary>
        public void PostDelayed(int ms, Action a)
        {
            Interlocked.Increment(ref delayedInFlight);
            Timer timer = null;
            timer = new Timer(_ =>
            {
                Timers.TryRemove(timer, out var __);
                timer.Dispose();
                Post(() => { Interlocked.Decrement(ref delayedInFlight); a(); });
            });
            Timers[timer] = 0;
            timer.Change(ms, Timeout.Infinite);
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception ex = null;
                Post(_ => { try { d(state); } catch (Exception e) { ex = e; } finally { done.Set(); } }, null);
                done.Wait();
                if (ex != null) throw ex;
            }
        }

        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Interlocked.Increment(ref asyncVoidInFlight);
        public override void OperationCompleted() => Interlocked.Decrement(ref asyncVoidInFlight);

        /// <summary>Runs at most one queued callback, waiting up to ms for it.</summary>
        public bool RunOne(int ms)
        {
            if (!queue.TryTake(out var item, ms)) return false;
            try { item.cb(item.state); }
            catch (Exception e) { Error?.Invoke(e); }
            return true;
        }

        public void PumpFor(int ms)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
                RunOne((int)Math.Max(1, ms - sw.ElapsedMilliseconds));
        }

        /// <summary>
        /// Pumps until the queue has been quiet for 30 ms and no async void handler or delayed post
        /// is pending (unless blocked() says the app waits for the user), at most capMs.
        /// </summary>
        public void Settle(Func<bool> blocked, int capMs = 5000)
        {
            var sw = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < capMs)
            {
                if (RunOne(5)) { quiet.Restart(); continue; }
                if (quiet.ElapsedMilliseconds < 30) continue;
                if ((asyncVoidInFlight <= 0 && delayedInFlight <= 0) || blocked()) return;
            }
        }
    }
}
