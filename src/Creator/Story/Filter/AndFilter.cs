/*
 * Builds AND filters that pass an object only when every child filter passes it. The concrete
 * classes fix the object type to Character, House, StarSystem, Faction or League. The children are
 * held and serialized by FilterCollection.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal abstract class AndFilter<T> : FilterCollection<T>, IFilter<T>
    {
        public AndFilter() { this.Name = "Are All True (AND)"; }

        /// <summary>
        /// An empty AND is not valid, even though PassesFilter would return true for it.
        /// </summary>
        public override bool IsValid { get { return base.IsValid && this.NumChildren > 0; } }

        public bool PassesFilter(T obj)
        {
            // Stops at the first failing child, so later children are not evaluated. Unlike
            // FilterCollection.PassesFilters, a null obj is passed on to the children.
            for (int i = 0; i < this.NumDynamicChildren; i++) { if (!(this.GetDynamicChild(i) as IFilter<T>).PassesFilter(obj)) { return false; } }
            return true;
        }

        public override string GetDescriptionScript()
        {
            string description = "all of the following;";
            // Each child's description goes on its own line, prefixed with "--- ", under the
            // header.
            for (int i = 0; i < this.NumDynamicChildren; i++) { description += Environment.NewLine + "--- " + (this.GetDynamicChild(i) as IFilter<T>).GetDescriptionScript(); }
            return description;
        }
    }

    [UseReadableName("Are All True For Character (AND)")]
    internal class CharacterAndFilter : AndFilter<Character> { }

    [UseReadableName("Are All True For House (AND)")]
    internal class HouseAndFilter : AndFilter<House> { }

    [UseReadableName("Are All True For StarSystem (AND)")]
    internal class StarSystemAndFilter : AndFilter<StarSystem> { }

    [UseReadableName("Are All True For Faction (AND)")]
    internal class FactionAndFilter : AndFilter<Faction> { }

    [UseReadableName("Are All True For League (AND)")]
    internal class LeagueAndFilter : AndFilter<League> { }
}
