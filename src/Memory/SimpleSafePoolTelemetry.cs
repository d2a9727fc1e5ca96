/*
 * Keeps a process-wide list of pool statistics and formats them as a text report for the
 * diagnostics system. Pools add themselves with RegisterPool, which locks the list.
 * GetTelemetryReport writes one block per registered pool with its counts.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Memory
{
    class SimpleSafePoolTelemetry : ITelemetryReportSource
    {
        private static List<ISimpleSafePoolStats> PoolList = new List<ISimpleSafePoolStats>();

        public static void RegisterPool(ISimpleSafePoolStats pool)
        {
            lock(PoolList)
            {
                PoolList.Add(pool);
            }
        }

        public static void UnregisterPool(ISimpleSafePoolStats pool)
        {
            lock(PoolList)
            {
                PoolList.Remove(pool);
            }
        }

        public LazyText GetTelemetryReport()
        {
            var result = LazyText.Get("Contained in Global Object Pool:" + Environment.NewLine);
            foreach(var pool in PoolList)
            {
                // The Stats objects that DisposablePooledObject registers are nested in Pool<T>,
                // so their first generic argument is the pooled type T. Its full name heads each
                // block.
                result.Append(Environment.NewLine 
                    + "Pool for " + pool.GetType().GetGenericArguments()[0].FullName + ":" + Environment.NewLine
                    + "  Num Gets: " + pool.NumGet + Environment.NewLine
                    + "  Num Releases: " + pool.NumRelease + Environment.NewLine
                    + "  Num Created: " + pool.NumCreated + Environment.NewLine
                    + "  Num Discarded: " + pool.NumDiscarded + Environment.NewLine
                    + "  Num In Pool: " + pool.Count);
            }
            return result;
        }
    }
}
