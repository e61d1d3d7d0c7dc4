/*
 * Wraps Device.StartTimer with a stop switch: each Start's timer keeps the cancellation source
 * that is current at that moment, and Stop cancels it and puts a fresh one in its place, so a
 * later Start runs anew.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace TelteRex.Helpers
{
    /// <summary>
    /// Runs callback after each interval on the main thread, once or until stopped.
    /// </summary>
    public class MyTimer
    {
        private readonly TimeSpan _interval;
        private readonly Action _callback;
        private readonly bool _isLoop;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        public MyTimer(TimeSpan interval, Action callback, bool isLoop)
        {
            _interval = interval;
            _callback = callback;
            _isLoop = isLoop;
        }

        public void Start()
        {
            // Copied so that Stop ends this timer even though the field is replaced.
            var cancellation = _cancellation;
            Device.StartTimer(_interval, () =>
            {
                if (cancellation.IsCancellationRequested)
                    return false;

                _callback();
                // Returning false ends the repeats, so a timer that does not loop fires once.
                return _isLoop;
            });
        }

        public void Stop()
        {
            Interlocked.Exchange(ref _cancellation, new CancellationTokenSource()).Cancel();
        }
    }
}
