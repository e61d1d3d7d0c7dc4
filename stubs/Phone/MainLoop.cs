// Part of the phone stand-in: the phone's one main (UI) thread. Device.BeginInvokeOnMainThread,
// Device.StartTimer, the animation ticker and the awaits of code that runs on it all come back here
// and run one at a time, as on a phone.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace PhoneStandIn
{
    public sealed class MainLoop : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<KeyValuePair<DateTime, Action>> _timers = new List<KeyValuePair<DateTime, Action>>();
        private readonly Thread _thread;
        private bool _stopped;
        private bool _running;
        private int _runs;
        private int _operations;
        private DateTime _lastRun = DateTime.UtcNow;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        // An exception that escaped an action: on a phone the app would crash. Here it is reported
        // and the loop goes on.
        public event Action<Exception> Crashed;

        public bool IsMainThread => Thread.CurrentThread == _thread;

        // How many actions have run so far.
        public int Runs
        {
            get
            {
                lock (_lock)
                {
                    return _runs;
                }
            }
        }

        // The async void methods (event handlers, commands, OnAppearing) begun on the main thread
        // that have not finished yet: the app is still at work on what the user did.
        public int Operations => Volatile.Read(ref _operations);

        public void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        public void PostAfter(TimeSpan delay, Action action)
        {
            lock (_lock)
            {
                _timers.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow + delay, action));
                Monitor.PulseAll(_lock);
            }
        }

        // Runs the function on the main thread and waits for it; its exception comes back here.
        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
            {
                return function();
            }
            T result = default;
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
                    done.Set();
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
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        // Waits until nothing has run on the main thread for the settle time (timers that are due
        // later do not count), or until the longest wait has passed.
        public void WaitIdle(TimeSpan settle, TimeSpan longest)
        {
            var end = DateTime.UtcNow + longest;
            lock (_lock)
            {
                while (!_stopped)
                {
                    var now = DateTime.UtcNow;
                    var quietUntil = _lastRun + settle;
                    if (_queue.Count == 0 && !_running && !HasDueTimer(now) && now >= quietUntil)
                    {
                        return;
                    }
                    if (now >= end)
                    {
                        return;
                    }
                    var wait = (quietUntil > now ? quietUntil : now.AddMilliseconds(10)) - now;
                    Monitor.Wait(_lock, wait < end - now ? wait : end - now);
                }
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _stopped = true;
                Monitor.PulseAll(_lock);
            }
        }

        private bool HasDueTimer(DateTime now)
        {
            return _timers.Exists(t => t.Key <= now);
        }

        private void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_stopped)
                        {
                            return;
                        }
                        var now = DateTime.UtcNow;
                        // Due timers join the queue in the order they fell due.
                        var due = _timers.FindAll(t => t.Key <= now);
                        due.Sort((a, b) => a.Key.CompareTo(b.Key));
                        foreach (var timer in due)
                        {
                            _timers.Remove(timer);
                            _queue.Enqueue(timer.Value);
                        }
                        if (_queue.Count > 0)
                        {
                            next = _queue.Dequeue();
                            _running = true;
                            break;
                        }
                        var wait = TimeSpan.FromSeconds(1);
                        foreach (var timer in _timers)
                        {
                            if (timer.Key - now < wait)
                            {
                                wait = timer.Key - now;
                            }
                        }
                        Monitor.Wait(_lock, wait);
                    }
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                lock (_lock)
                {
                    _running = false;
                    _lastRun = DateTime.UtcNow;
                    _runs++;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        // Sends the continuations of awaits made on the main thread back to it.
        private class MainContext : SynchronizationContext
        {
            private readonly MainLoop _loop;

            public MainContext(MainLoop loop)
            {
                _loop = loop;
            }

            public override void Post(SendOrPostCallback callback, object state)
            {
                _loop.Post(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                _loop.Invoke(() => callback(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _loop._operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _loop._operations);
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
