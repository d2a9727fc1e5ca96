/*
 * Gathers engine performance data and renders it as one text report. The data covers plain and
 * categorized counters, intervals measured in world ticks, and registered report sources. The
 * constructor registers two stopwatch sources and two others, and more sources can be added later.
 * GetPerformanceTelemetry prints the counters sorted by the text of their keys, then the interval
 * averages, then each source's report in registration order. Intervals are keyed by type and
 * reference and are opened with StartInterval and closed with EndInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// A class used to handle the collection of mod/engine performance statistics.
    /// </summary>
    public class TelemetryManager
    {
        /// <summary>
        /// The game in which the stats are to be collected.
        /// </summary>
        private Game Game;

        /// <summary>
        /// Both stopwatches are also registered as sources, so their data appears in the report's
        /// sub-sections.
        /// </summary>
        internal OngoingStopWatch OngoingStopwatch { get; private set; }
        internal Stopwatches Stopwatches { get; private set; }

        /// <summary>
        /// Gets the source list.
        /// </summary>
        /// <value>
        /// The source list.
        /// </value>
        public IList<ITelemetryReportSource> SourceList { get { return _SourceList.AsReadOnlyReuse(); } }

        /// <summary>
        /// The underlying list of telemetry sources.
        /// </summary>
        private XList<ITelemetryReportSource> _SourceList = new XList<ITelemetryReportSource>();

        /// <summary>
        /// The simple counter dictionary.
        /// </summary>
        private Dictionary<object, int> SimpleCounter = new Dictionary<object, int>();

        /// <summary>
        /// The counters by category
        /// </summary>
        private Dictionary<object, Dictionary<object, int>> CategorizedCounters = new Dictionary<object, Dictionary<object, int>>();

        // intervals (organized: type -> ref -> [list of intervals]) e.g., "Bombard" -> planet #23 -> [list of bombard intervals]
        private Dictionary<string, Dictionary<string, List<Interval>>> IntervalTracker = new Dictionary<string, Dictionary<string, List<Interval>>>();
        private VisibilityDom Visibility;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TelemetryManager"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        internal TelemetryManager(Game game)
        {
            Game = game;

            Visibility = Game.Domains.Get<VisibilityDom>();

            // Registration order sets the sub-section order: ongoing stopwatch, stopwatches, pool
            // telemetry, unused parameters, then any source added later.
            OngoingStopwatch = new OngoingStopWatch();
            RegisterTelemetrySource(OngoingStopwatch);

            Stopwatches = new Diagnostics.Stopwatches();
            RegisterTelemetrySource(Stopwatches);
            RegisterTelemetrySource(new SimpleSafePoolTelemetry());
            RegisterTelemetrySource(new UnusedParametersTelemetry());
        }

        /// <summary>
        /// Registers a telemetry report source. The source's GetTelemetryReport will be
        /// commited whenever the game's GetPerformanceTelemetry method is called.
        /// </summary>
        /// <param name="source">The source.</param>
        public void RegisterTelemetrySource(ITelemetryReportSource source)
        {
            _SourceList.Add(source);
        }

        /// <summary>
        /// Gets a report of all the performance related telemetry the engine managed to track.
        /// </summary>
        /// <returns></returns>
        public string GetPerformanceTelemetry()
        {
            // The header carries the game seed so a report can be matched to its game.
            string text = string.Empty + "======================================================================" + Environment.NewLine
                + "Telemetry Report (Game Seed: " + Game.Seed + ")"
                + Environment.NewLine + "======================================================================";

            // show counters first
            if (SimpleCounter.Any())
            {
                text += Environment.NewLine + "Counters (No Category)";

                // Ordering by ToString makes the output order independent of dictionary order.
                // Counts are right-aligned in six characters ahead of their key.
                foreach (var pair in SimpleCounter.OrderBy((v) => v.Key.ToString()))
                {
                    text += Environment.NewLine + " " + pair.Value.ToString().PadLeft(6) + " " + pair.Key.ToString();
                }
            }

            if (CategorizedCounters.Any())
            {
                // Each category prints as its own heading after a blank line, with its keys sorted
                // the same way.
                foreach (var dictionary in CategorizedCounters.OrderBy(v => v.Key.ToString()))
                {
                    text += Environment.NewLine;
                    text += Environment.NewLine + "Counters (" + dictionary.Key.ToString() + ")";

                    foreach (var pair in dictionary.Value.OrderBy(v => v.Key.ToString()))
                    {
                        text += Environment.NewLine + " " + pair.Value.ToString().PadLeft(6) + " " + pair.Key.ToString();
                    }
                }
            }

            // The interval output follows the counters and comes before the source sub-sections.
            text += Environment.NewLine +
                    ShowIntervalTelemetry();


            text += Environment.NewLine;

            // Each source's report is wrapped in separator lines and titled with the source's type
            // name.
            foreach (ITelemetryReportSource source in _SourceList)
            {
                text += Environment.NewLine + "======================================================================";
                text += Environment.NewLine + "Sub-Section: " + source.GetType().Name + Environment.NewLine + source.GetTelemetryReport().ToString();
                text += Environment.NewLine + "======================================================================";
            }

            // The report is built fresh on each call; reading it does not reset the counters or
            // the intervals.
            return text;
        }

        /// <summary>
        /// Increments the specified telemetry counter.
        /// </summary>
        /// <param name="key">The counter.</param>
        public void IncrementCounter(object key)
        {
            int oldValue;

            // A missing key starts at 1, so the first call for a key records one occurrence.
            if (SimpleCounter.TryGetValue(key, out oldValue))
            {
                SimpleCounter[key] = oldValue + 1;
            }
            else
            {
                SimpleCounter[key] = 1;
            }
        }

        /// <summary>
        /// Increments the specified telemetry counter category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="key">The counter.</param>
        public void IncrementCounter(object category, object key)
        {
            // A null key falls back to the uncategorized counter keyed by the category itself; for
            // example, IncrementCounter("Bombard", null) adds one to the plain "Bombard" counter.
            if (key == null)
            {
                IncrementCounter(category);
                return;
            }

            Dictionary<object, int> map;
            // Category maps are created on first use, so no registration step is needed.
            if (!CategorizedCounters.TryGetValue(category, out map))
            {
                map = new Dictionary<object, int>();
                CategorizedCounters[category] = map;
            }
            int oldValue;

            if (map.TryGetValue(key, out oldValue))
            {
                map[key] = oldValue + 1;
            }
            else
            {
                map[key] = 1;
            }
        }

        // interval telemetry

        internal void StartInterval(string intervalType, string intervalRef)
        {
            Dictionary<string, List<Interval>> dict;
            if (!IntervalTracker.TryGetValue(intervalType, out dict))
            {
                dict = new Dictionary<string, List<Interval>>();
                IntervalTracker[intervalType] = dict;
            }

            List<Interval> list;
            if (!dict.TryGetValue(intervalRef, out list))
            {
                list = new List<Interval>();
                dict[intervalRef] = list;
            }

            // Several intervals may be open at once for the same type and reference; each start
            // appends a new open interval.
            list.Add(new Interval(Game.Galaxy.CurrentTime.Tick));
        }

        internal void EndInterval(string intervalType, string intervalRef)
        {
            Dictionary<string, List<Interval>> dict;
            List<Interval> list;
            // Ending an unknown type or reference does nothing.
            if (IntervalTracker.TryGetValue(intervalType, out dict) && dict.TryGetValue(intervalRef, out list))
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Closes the earliest still-open interval in start order, so overlapping
                    // starts close first-in, first-out. For example, a start at tick 10, a start
                    // at tick 20 and an end at tick 30 close the interval that started at tick 10.
                    if (list[i].EndTick == int.MinValue)
                    {
                        // The end uses the current world tick, the same clock StartInterval stamps
                        // with.
                        list[i].EndTick = Game.Galaxy.CurrentTime.Tick;
                        break;
                    }
                }
            }
        }

        // inner class scratch book for interval tracking

        private class Interval
        {
            public readonly int StartTick;
            /// <summary>
            /// int.MinValue marks an interval as still open.
            /// </summary>
            public int EndTick;

            public Interval(int startTick, int endTick = int.MinValue)
            {
                StartTick = startTick;
                EndTick = endTick;
            }
        }

        private string ShowIntervalTelemetry()
        {
            string text = "";

            // Returns an empty string when no interval was ever started, which leaves only a blank
            // line in the report.
            if (IntervalTracker.Count > 0)
            {
                text += Environment.NewLine + "Intervals by type:";

                foreach (var typeKvp in IntervalTracker)
                {
                    // complete intervals
                    var intervalList = typeKvp.Value.Values.SelectMany(l => l).ToList();
                    // All references of a type are pooled, so each average covers every instance
                    // of that type.
                    var completeIntervalList = intervalList.Where(n => n.EndTick != int.MinValue);
                    float complete = completeIntervalList.Count();

                    // incomplete intervals
                    float incomplete = intervalList.Count - complete;

                    // output
                    if (complete > 0 || incomplete > 0)
                    {
                        // Each type line gives the average completed duration in years to two
                        // decimals, then the count of open instances when there are any.
                        text += Environment.NewLine + "\t" + typeKvp.Key + ": ";
                        
                        if (complete > 0)
                        {
                            // Durations are converted from ticks to years before averaging; open
                            // intervals are counted but never averaged.
                            text += completeIntervalList.Average((n) => TimeDom.TicksToYears(n.EndTick - n.StartTick)).ToString("n2") + " yrs (" + complete + " instances)";
                        }

                        if (incomplete > 0)
                        {
                            text += "(" + incomplete + " still open instances)";
                        }
                    }
                }
            }

            return text;
        }
    }
}
