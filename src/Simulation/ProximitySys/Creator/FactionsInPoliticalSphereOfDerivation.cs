/*
 * For a given faction, adds the factions held in its FactionPoliticalProximity component as the
 * derived set, and supplies help text and a script prefix for describing that set. Nothing is
 * derived when the faction is null or has no such component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Creator
{
    class FactionsInPoliticalSphereOfDerivation : Derivation<Faction, Faction>
    {
        public FactionsInPoliticalSphereOfDerivation()
        {
            HelpInfo =
@"These are;
    - The factions that are physically nearby to this faction
    - The master factions of the leagues that are physically nearby to this faction

And, if this faction is the master faction of a league;
    - The factions that are physically nearby to the league
    - The master factions of the leagues that are physically nearby to the league

Most political actions that a leader can take are restricted to at least these factions.";
        }

        protected override void Derive(Faction faction)
        {
            if (faction != null)
            {
                // The component may be absent, so the lookup result is tested before its
                // NearbyFactions list is read.
                var factionPoliticalProximity = faction.Get<FactionPoliticalProximity>();
                if (factionPoliticalProximity != null)
                {
                    AddDerived(factionPoliticalProximity.NearbyFactions);
                }
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            // The trailing space lets the described object's text follow directly, as in "the
            // factions in the political sphere of " plus the faction.
            return "the factions in the political sphere of ";
        }
    }
}
