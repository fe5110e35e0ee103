/*
 * Runs onTimedout again and again on a thread-pool timer, waiting between runs as long as the last
 * Succeeded or Failed call set. The timer fires once and tick re-arms it only after onTimedout
 * returns, so runs never overlap and each wait counts from the end of the run before it. Start
 * resets the interval, the wait and the timer, and after Dispose nothing re-arms it.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Calls onTimedout every interval; after Failed the wait doubles up to backoffMaximum
    /// seconds, after Succeeded it is the interval again.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        private readonly object _lock = new object();
        private Timer _timer;
        private int _seconds;
        private int _wait;
        private int _backoffMaximum;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onTimedout;

        public SOLNOTECPolling()
        {
        }

        public int backoffMaximum { get => _backoffMaximum; set => _backoffMaximum = value; }

        public void Start(int seconds)
        {
            onConsole?.Invoke("SOLNOTECPolling.Start " + seconds);

            lock (_lock)
            {
                _seconds = seconds;
                _wait = seconds;
                _timer?.Dispose();
                _timer = new Timer(tick, null, seconds * 1000, Timeout.Infinite);
            }
        } // Start

        public void Succeeded()
        {
            onConsole?.Invoke("SOLNOTECPolling.Succeeded");

            _wait = _seconds;
        } // Succeeded

        public void Failed()
        {
            onConsole?.Invoke("SOLNOTECPolling.Failed");

            // With Start(5) and backoffMaximum 60, repeated failures wait 10, 20, 40, 60 and then
            // 60 seconds. With backoffMaximum left at zero, or set below the interval, the Max
            // keeps the wait at the interval.
            _wait = Math.Max(_seconds, Math.Min(backoffMaximum, _wait * 2));
        } // Failed

        private void tick(object state)
        {
            onConsole?.Invoke("SOLNOTECPolling.tick");

            // A tick already queued when Dispose ran finds no timer and does nothing.
            if (_timer == null)
                return;
            // An exception from onTimedout goes to onException, so the timer below is still
            // re-armed.
            try { onTimedout?.Invoke(); }
            catch (Exception ex) { onException?.Invoke("SOLNOTECPolling.tick", ex); }
            lock (_lock)
                _timer?.Change(_wait * 1000, Timeout.Infinite);
        } // tick

        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECPolling.Dispose");

            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        } // Dispose
    }
}
