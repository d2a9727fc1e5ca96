/*
 * Builds OR filters that pass an object when at least one child filter passes it. The concrete
 * classes cover Character, House, StarSystem and Faction. The children are held and serialized by
 * FilterCollection.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal abstract class OrFilter<T> : FilterCollection<T>, IFilter<T>
    {
        public OrFilter() { this.Name = "Are Any True (OR)"; }

        /// <summary>
        /// An empty OR is not valid. PassesFilter would return false for it.
        /// </summary>
        public override bool IsValid { get { return base.IsValid && this.NumChildren > 0; } }

        public bool PassesFilter(T obj)
        {
            // Returns true at the first passing child, so later children are skipped. With no
            // children the result is false.
            for (int i = 0; i < this.NumDynamicChildren; i++) { if ((this.GetDynamicChild(i) as IFilter<T>).PassesFilter(obj)) { return true; } }
            return false;
        }

        public override string GetDescriptionScript()
        {
            string description = "any of the following;";
            // Each child's description goes on its own line, prefixed with "--- ", under the
            // header.
            for (int i = 0; i < this.NumDynamicChildren; i++) { description += Environment.NewLine + "--- " + (this.GetDynamicChild(i) as IFilter<T>).GetDescriptionScript(); }
            return description;
        }
    }

    [UseReadableName("Are Any True For Character (OR)")]
    internal class CharacterOrFilter : OrFilter<Character> { }

    [UseReadableName("Are Any True For House (OR)")]
    internal class HouseOrFilter : OrFilter<House> { }

    [UseReadableName("Are Any True For StarSystem (OR)")]
    internal class StarSystemOrFilter : OrFilter<StarSystem> { }

    [UseReadableName("Are Any True For Faction (OR)")]
    internal class FactionOrFilter : OrFilter<Faction> { }
}
