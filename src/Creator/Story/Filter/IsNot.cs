/*
 * Negates a single child filter: an object passes when the child rejects it. The concrete classes
 * fix the type to Character, House, StarSystem, Faction or League.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal class IsNot<T> : LimitedFilterCollection<T>, IFilter<T>
    {
        /// <summary>
        /// The base collection is limited to one child.
        /// </summary>
        public IsNot() : base(1) { this.Name = "Is Not"; }

        /// <summary>
        /// Valid only when exactly one child filter is present, which PassesFilter and
        /// GetDescriptionScript both rely on.
        /// </summary>
        public override bool IsValid { get { return base.IsValid && this.NumDynamicChildren == 1; } }

        public bool PassesFilter(T obj)
        {
            // The result is simply the inverse of the first child's result.
            return !(this.GetDynamicChild(0) as IFilter<T>).PassesFilter(obj);
        }

        public override string GetDescriptionScript()
        {
            return "not " + (this.GetDynamicChild(0) as IFilter<T>).GetDescriptionScript();
        }
    }

    internal class CharacterIsNot : IsNot<Character> { }

    internal class HouseIsNot : IsNot<House> { }

    internal class StarSystemIsNot : IsNot<StarSystem> { }

    internal class FactionIsNot : IsNot<Faction> { }

    internal class LeagueIsNot : IsNot<League> { }
}
