/*
 * A rebellion risk factor, valid for every system, that turns positive hubris in the system's
 * sovereign into a small probability shown as complacency.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Hubris
{
    internal class HubrisRebellionFactor : IRebellionRiskFactor
    {
        public bool IsValid(StarSystem starSystem) => true;

        public float GetProbability(StarSystem starSystem)
        {
            var hubris = 0f;

            var faction = starSystem.Faction;
            if (faction != null)
            {
                var sovereign = faction;
                // A system held by a league member reads the league master's hubris. A system held
                // by the master keeps its own faction.
                if (sovereign.League?.MasterFaction != null && sovereign.League.MasterFaction != starSystem.Faction)
                {
                    sovereign = sovereign.League.MasterFaction;
                }

                var factionHubris = sovereign.Get<FactionHubris>();
                if (factionHubris != null)
                {
                    // Negative hubris is clamped to zero and the rest is divided by 50, so hubris
                    // of 0.5 gives 0.01. Systems with no faction, or whose sovereign has no hubris
                    // component, give zero.
                    hubris = Math.Max(0, factionHubris.Hubris / 50);
                }
            }

            return hubris;
        }

        public LazyText GetShownReason(StarSystem starSystem)
        {
            return LazyText.Get("Complacency");
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return LazyText.Get(
                "The nobles of empires that are larger than their neighbours tend to squabble more fiercely amongst themselves for dominance");
        }
    }
}
