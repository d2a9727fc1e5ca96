/*
 * Filters that pass an object only when it is one of the objects given by an "Other" list link, by
 * reference. The concrete classes fix the type to Character, House, StarSystem, Faction or League.
 * PassesFilter fills a scratch list from the link, scans it, then clears it.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal class IsSameCharacterAs : IsSameFilter<Character> { }

    internal class IsSameHouseAs : IsSameFilter<House> { }

    internal class IsSameStarSystemAs : IsSameFilter<StarSystem> { }

    internal class IsSameFactionAs : IsSameFilter<Faction> { }

    internal class IsSameLeagueAs : IsSameFilter<League> { }

    internal abstract class IsSameFilter<T> : ComplexFilter<T> 
        where T : class
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("IsSameFilter");
        /// <summary>
        /// This flag is false, so the per-item debug message in PassesFilter is not written unless
        /// the flag is changed, whatever the log level.
        /// </summary>
        private static readonly bool IsTraceDebugEnabled = false;

        private ListLink<T> OtherLink;

        public IsSameFilter() : base()
        {
            this.AddFixedChild(this.OtherLink = new ListLink<T>("Other"));
        }

        public override bool PassesFilter(T obj)
        {
            // OtherList is filled from the link here and cleared after the scan.
            this.OtherLink.Get(this.OtherList);
            bool result = false;
            for (int i = 0; i < this.OtherList.Count; i++)
            {
                if (IsSameFilter<T>.IsTraceDebugEnabled && IsSameFilter<T>.Log.IsDebugEnabled) { Log.Debug("Testing equivalence between {" + obj + "} and {" + this.OtherList[i] + "}"); }
                // Because T is a class, == is reference equality. An empty list means nothing
                // passes.
                if (obj == this.OtherList[i]) { result = true; break; }
            }
            this.OtherList.Clear();
            return result;
        }

        /// <summary>
        /// Initialized at construction, so it exists before PassesFilter first runs even though it
        /// is declared below it.
        /// </summary>
        private List<T> OtherList = new List<T>();

        public override string GetDescriptionScript() 
        { 
            // Returns only a space plus the link's description, with no "not" prefix, unlike
            // IsNotSameFilter.
            return " " + this.OtherLink.GetDescriptionScript(); 
        }
    }
}
