using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// A set of named stopwatches used for performance telemetry.
    /// </summary>
    internal class Stopwatches : ITelemetryReportSource
    {
        private string LastKey;
        private StopwatchData LastData;

        private readonly Dictionary<string, StopwatchData> Map = new Dictionary<string, StopwatchData>();

        /// <summary>
        /// Gets the telemetry report.
        /// </summary>
        /// <returns></returns>
        public Text.LazyText GetTelemetryReport()
        {
            var text = Text.LazyText.Get();

            foreach (var pair in Map)
            {
                // Averages divide by Measurements, which stays 0 until Stop has been called for
                // that key. A key that has only been started is averaged over one measurement.
                text.Append(Environment.NewLine + pair.Key + ": "
                    + pair.Value.Measurements + " measurements, "
                    + pair.Value.Stopwatch.ElapsedTicks + " total ticks, "
                    + pair.Value.Stopwatch.ElapsedMilliseconds + " total ms, "
                    + ((decimal)pair.Value.Stopwatch.ElapsedTicks / Math.Max(pair.Value.Measurements, 1)).ToString("n1") + " (avg ticks), "
                    + ((decimal)pair.Value.Stopwatch.ElapsedMilliseconds / Math.Max(pair.Value.Measurements, 1)).ToString("n0") + " (avg ms)");
            }

            return text;
        }

        /// <summary>
        /// Starts the stopwatch with the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Start(string key)
        {
            // Starting an already running stopwatch has no effect, so nested Start calls on the
            // same key do not stack.
            GetStopwatchData(key).Stopwatch.Start();
        }

        /// <summary>
        /// Restarts the last used stopwatch.
        /// </summary>
        public void StartLast()
        {
            if (LastData != null)
            {
                LastData.Stopwatch.Start();
            }
        }

        /// <summary>
        /// Stops the stopwatch with the specified key and counts the measurement.
        /// </summary>
        /// <param name="key">The key.</param>
        public void Stop(string key)
        {
            StopwatchData data = GetStopwatchData(key);
            data.Stopwatch.Stop();
            // Only Stop counts a measurement. PauseLast and StartLast suspend and resume the timer
            // without adding a count.
            data.Measurements = data.Measurements + 1;
        }

        /// <summary>
        /// Pauses the last used stopwatch if it is running.
        /// </summary>
        /// <returns><c>true</c> if the stopwatch was paused; otherwise, <c>false</c>.</returns>
        public bool PauseLast()
        {
            if (LastData != null && LastData.Stopwatch.IsRunning)
            {
                LastData.Stopwatch.Stop();
                return true;
            }

            return false;
        }

        private StopwatchData GetStopwatchData(string key)
        {
            // This is a one-entry cache: when the key equals the last key, LastData is reused
            // without a map lookup. TryGetValue assigns LastData directly, even on a miss.
            if (LastKey != key && !Map.TryGetValue(key, out LastData))
            {
                LastData = new StopwatchData();
                Map[key] = LastData;
            }

            LastKey = key;
            return LastData;
        }

        private class StopwatchData
        {
            public readonly Stopwatch Stopwatch;
            public int Measurements;

            public StopwatchData()
            {
                Stopwatch = new Stopwatch();
            }
        }
    }
}
