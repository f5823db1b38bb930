// The stand-in device's side of the Android platform: the one UI thread (a looper) with its SynchronizationContext and Rx scheduler.
using System;
using System.Collections.Concurrent;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace StandIn
{
    public static class Looper
    {
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static Thread _thread;
        static int _pending;
        static int _asyncVoids;
        static long _lastDone;

        public static SynchronizationContext Context { get; } = new LooperContext();
        public static IScheduler Scheduler { get; } = new SynchronizationContextScheduler(Context);
        public static bool OnThread => Thread.CurrentThread == _thread;

        public static void Start()
        {
            if (_thread != null) return;
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                // An exception from a posted action is recorded as a crash and the loop goes on,
                // where an unhandled exception on Android's main thread ends the app.
                try { action(); }
                catch (Exception e) { Host.Crash(e); }
                finally
                {
                    Interlocked.Exchange(ref _lastDone, Environment.TickCount64);
                    Interlocked.Decrement(ref _pending);
                }
            }
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            Queue.Add(action);
        }

        public static void RunOrPost(Action action)
        {
            if (OnThread) action();
            else Post(action);
        }

        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> func)
        {
            if (OnThread) return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
            return result;
        }

        public static bool Settle(int quietMs = 300, int timeoutMs = 10000)
        {
            var end = Environment.TickCount64 + timeoutMs;
            while (Environment.TickCount64 < end)
            {
                bool idle = Volatile.Read(ref _pending) == 0 && (Volatile.Read(ref _asyncVoids) == 0 || Host.Outside != null);
                if (idle && Environment.TickCount64 - Interlocked.Read(ref _lastDone) >= quietMs) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref _asyncVoids);
            public override void OperationCompleted() => Interlocked.Decrement(ref _asyncVoids);
        }
    }
}
