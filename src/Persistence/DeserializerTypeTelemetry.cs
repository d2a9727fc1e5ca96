using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Persistence
{
    /// <summary>
    /// Estimates how many bytes each type takes in a save file from the gaps between consecutive
    /// object block positions.
    /// </summary>
    internal class DeserializerTypeTelemetry
    {
        private readonly Dictionary<Type, TypeTelemetry> Telemetry = new Dictionary<Type, TypeTelemetry>();
        private Type LastReadType;
        private long LastFilePos;
        /// <summary>
        /// The first call only sets the baseline. Each later call records the distance from the
        /// previous position under the type of the previous block, which fills that gap. Example:
        /// blocks at 100 and 160 record 60 bytes for the block at 100.
        /// </summary>
        public void OnReadObjectBlock(Type type, long filePos)
        {
            if (LastReadType != null)
            {
                TypeTelemetry typeTelemetry;
                if (!Telemetry.TryGetValue(LastReadType, out typeTelemetry))
                {
                    typeTelemetry = new TypeTelemetry(LastReadType);
                    Telemetry[LastReadType] = typeTelemetry;
                }

                typeTelemetry.TrackSeenInstance(filePos - LastFilePos);
            }

            LastReadType = type;
            LastFilePos = filePos;
        }
        /// <summary>
        /// Logs types in descending order of total bytes, at debug level.
        /// </summary>
        public void LogTelemetry()
        {
            List<TypeTelemetry> all = Telemetry.Values.ToList();
            all.Sort();
            foreach (TypeTelemetry telemetry in all)
                Log.Debug(telemetry.ToString());
        }
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DeserializerTypeTelemetry));

        private class TypeTelemetry : IComparable<TypeTelemetry>
        {
            private readonly Type Type;
            private long TotalBytes;
            private int NumInstances;
            public TypeTelemetry(Type type)
            {
                Type = type;
            }
            public override string ToString()
            {
                return Type.Name + ", NumInstances = " + NumInstances + ", TotalBytes = " + TotalBytes + (NumInstances == 0 
                    ? "" 
                    : (", AvgBytes = " + (float)TotalBytes / NumInstances));
            }
            /// <summary>
            /// Reversed comparison so that sorting puts the largest totals first.
            /// </summary>
            public int CompareTo(TypeTelemetry other)
            {
                // Invert the order to show the largest total bytes first
                return (int) (other.TotalBytes - TotalBytes);
            }
            public void TrackSeenInstance(long bytes)
            {
                TotalBytes += bytes;
                NumInstances++;
            }
        }
    }
}
