/*
 * Keeps timestamped samples in a queue along with their running sum. Samples older than the window
 * are dropped on every collect or read, and the rate is the sum divided by the window length.
 * Every access locks the queue.
 */
using System;
using System.Collections.Generic;

namespace NetworkLayer.Stats
{
    // Compteur glissant : valeurs collectées sur les dernières secondes, rendues en valeur par seconde.
    public class NWStats
    {
        private readonly TimeSpan _Window;
        private readonly Queue<KeyValuePair<DateTime, int>> _Samples = new Queue<KeyValuePair<DateTime, int>>();
        private long _Sum;

        public NWStats() : this(10)
        {
        }

        public NWStats(int WindowSeconds)
        {
            _Window = TimeSpan.FromSeconds(WindowSeconds);
        }

        public void Collect(int Value)
        {
            lock (_Samples)
            {
                _Samples.Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, Value));
                _Sum += Value;
                _Purge();
            }
        }

        public double ValuePerSecond
        {
            get
            {
                lock (_Samples)
                {
                    _Purge();
                    return _Sum / _Window.TotalSeconds;
                }
            }
        }

        private void _Purge()
        {
            // Example with the default 10 s window: samples of 30 and 20 in the last 10 s give a
            // sum of 50 and a ValuePerSecond of 5.0. Once the 30 is older than 10 s it is dequeued
            // and the rate falls to 2.0.
            DateTime limit = DateTime.UtcNow - _Window;
            while (_Samples.Count > 0 && _Samples.Peek().Key < limit)
                _Sum -= _Samples.Dequeue().Value;
        }
    }
}
