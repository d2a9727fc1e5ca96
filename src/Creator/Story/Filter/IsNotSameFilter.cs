/*
 * Filters that pass an object only when it is not one of the objects given by an "Other" list
 * link. The concrete classes fix the type to Character, House, StarSystem, Faction or League.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal class IsNotSameCharacterAs : IsNotSameFilter<Character> { }

    internal class IsNotSameHouseAs : IsNotSameFilter<House> { }

    internal class IsNotSameStarSystemAs : IsNotSameFilter<StarSystem> { }

    internal class IsNotSameFactionAs : IsNotSameFilter<Faction> { }

    internal class IsNotSameLeagueAs : IsNotSameFilter<League> { }

    internal abstract class IsNotSameFilter<T> : ComplexFilter<T>
        where T : class
    {
        private ListLink<T> OtherLink;

        /// <summary>
        /// Scratch buffer filled from the link on each test and cleared afterwards.
        /// </summary>
        private List<T> OtherList = new List<T>();

        public IsNotSameFilter() : base()
        {
            this.AddFixedChild(this.OtherLink = new ListLink<T>("Other"));
        }

        public override bool PassesFilter(T obj)
        {
            // OtherLink.Get fills OtherList.
            this.OtherLink.Get(this.OtherList);
            bool result = true;
            // Because T is constrained to class, == compares references here. An empty list lets
            // every object pass.
            for (int i = 0; i < this.OtherList.Count; i++) { if (obj == this.OtherList[i]) { result = false; break; } }
            // The list is cleared so the next call starts empty.
            this.OtherList.Clear();
            return result;
        }

        public override string GetDescriptionScript()
        {
            return "not " + this.OtherLink.GetDescriptionScript();
        }
    }
}
