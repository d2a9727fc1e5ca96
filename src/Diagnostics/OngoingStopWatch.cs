/*
 * Times the gaps between successive Measure calls and files each gap under the pair of markers
 * that bound it. The first gap starts from the start marker set in the constructor. The report
 * lists, for each pair, the number of measurements, the average ticks and the average
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// Measures the time spent between consecutive markers, grouped by the previous and the current marker.
    /// </summary>
    internal class OngoingStopWatch : ITelemetryReportSource
    {
        public const string StartMarker = "[START]";
        public const string NullMarker = "[NULL]";

        private string PrevMarker;
        private long PrevElapsedTicks;
        /// <summary>
        /// The bucket in Dataset for the current PrevMarker, kept in step with it so Measure needs
        /// no outer lookup per call.
        /// </summary>
        private Dictionary<string, PairData> PrevMarkerMap;
        private Stopwatch Stopwatch;

        // previous marker -> current marker -> data
        private Dictionary<string, Dictionary<string, PairData>> Dataset = new Dictionary<string, Dictionary<string, PairData>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="OngoingStopWatch"/> class and starts measuring.
        /// </summary>
        public OngoingStopWatch()
        {
            Stopwatch = new Stopwatch();
            Stopwatch.Start();

            PrevMarker = StartMarker;
            PrevMarkerMap = new Dictionary<string, PairData>();
            Dataset[PrevMarker] = PrevMarkerMap;
            PrevElapsedTicks = Stopwatch.ElapsedTicks;
        }

        /// <summary>
        /// Gets the telemetry report.
        /// </summary>
        /// <returns></returns>
        public Text.LazyText GetTelemetryReport()
        {
            var text = Text.LazyText.Get();

            foreach (var markerPair in Dataset)
            {
                foreach (var pair in markerPair.Value)
                {
                    // Every pair has at least one measurement, because entries are created only by
                    // Measure. Milliseconds are ticks times 1000 divided by Stopwatch.Frequency;
                    // for example, 20,000 ticks over 2 measurements at a frequency of 10,000,000
                    // gives 10,000.0 avg ticks and 1 avg ms.
                    text.Append(Environment.NewLine + markerPair.Key + " -> " + pair.Key + ": "
                        + pair.Value.Measurements + " measurements, "
                        + ((decimal)pair.Value.Ticks / pair.Value.Measurements).ToString("n1") + " (avg ticks), "
                        + ((decimal)pair.Value.Ticks * 1000 / ((decimal)Stopwatch.Frequency * pair.Value.Measurements)).ToString("n0") + " (avg ms)");
                }
            }

            return text;
        }

        /// <summary>
        /// Records the time elapsed since the previous marker.
        /// </summary>
        /// <param name="marker">The marker.</param>
        public void Measure(string marker)
        {
            // The time is read first so that the bookkeeping below is not charged to this gap.
            long elapsedTicks = Stopwatch.ElapsedTicks;

            if (marker == null)
            {
                marker = NullMarker;
            }

            PairData data;
            if (!PrevMarkerMap.TryGetValue(marker, out data))
            {
                data = new PairData();
                PrevMarkerMap[marker] = data;
            }

            // For markers A, B, A after the start, gaps are filed under [START]->A, A->B and B->A;
            // calling with A twice in a row files the second gap under A->A.
            data.Ticks += elapsedTicks - PrevElapsedTicks;
            data.Measurements++;

            if (marker != PrevMarker)
            {
                PrevMarker = marker;
                if (!Dataset.TryGetValue(marker, out PrevMarkerMap))
                {
                    PrevMarkerMap = new Dictionary<string, PairData>();
                    Dataset[PrevMarker] = PrevMarkerMap;
                }
            }

            // Read again after the bookkeeping, so the next gap starts here and excludes this
            // call's own dictionary work.
            PrevElapsedTicks = Stopwatch.ElapsedTicks;
        }

        private class PairData
        {
            public long Ticks;
            public int Measurements;
        }
    }
}
