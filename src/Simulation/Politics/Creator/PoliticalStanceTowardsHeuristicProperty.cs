/*
 * Story property over a pair of factions that reads the AI stance the first argument holds toward
 * the second argument. The value comes from the first faction's FactionPoliticsMap, in the
 * declared range of -1 to 1, with 0 returned when a value cannot be obtained.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
    internal class PoliticalStanceTowardsHeuristicProperty : NumericPropertyOfRelationship<Faction, Faction>
    {
        /// <summary>
        /// "Target Faction" is the name given to the related-faction link, which
        /// GetDescriptionScript appends to its text.
        /// </summary>
        public PoliticalStanceTowardsHeuristicProperty()
            : base(null, _helpInfo, -1f, 1f, "Target Faction")
        {
        }

        protected override float GetValue(Faction faction, Faction targetFaction)
        {
            // A missing faction on either side gives a neutral stance of 0.
            if (faction == null || targetFaction == null)
            {
                return 0;
            }

            // The map belongs to the first argument and is queried about the second argument, the
            // reverse of the "from" property.
            FactionPoliticsMap politicsMap = faction.Get<FactionPoliticsMap>();

            if (politicsMap == null)
            {
                return 0;
            }

            return politicsMap.GetHeuristic(targetFaction);
        }

        public override string GetDescriptionScript()
        {
            return "political stance towards " + Link.GetDescriptionScript();
        }

        private static string _helpInfo =
            @"This is a heuristic of whether this faction is trying to befriend/ally with the
target faction (1), is trying to attack/exploit it (-1), or somewhere in between.

Note that it's perfectly possible for a faction to be trying to befriend/ally an
enemy that is too powerful to oppose, or to be trying to attack/exploit a weak 
'friend' that is ripe for the taking.";
    }
}
