/*
 * Calculation-tree node that scores 1 when a star system is nearby to a faction and 0 otherwise.
 * It reads both from the context under the keys given at construction, and GetName builds a
 * readable label from the same two context entries.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.AI
{
    internal class IsNearbySystemCalc : CalculationNode
    {
        private readonly string ActorMKey;
        private readonly string StarSystemMKey;

        public IsNearbySystemCalc(string actorMKey, string starSystemMKey)
            : base()
        {
            ActorMKey = actorMKey;
            StarSystemMKey = starSystemMKey;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            var faction = context.GetFaction(ActorMKey);
            var starSystem = context.GetStarSystem(StarSystemMKey);
            return LazyText.Get("Is ", starSystem, " nearby to ", faction);
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            var faction = context.GetFaction(ActorMKey);
            var starSystem = context.GetStarSystem(StarSystemMKey);
            // A master faction is answered by its league's LeagueProximity, and any other faction
            // by its own FactionProximity; both are queried through IProximityChecker.IsNearbyTo.
            IProximityChecker destination = !faction.IsMasterFaction()
                ? (IProximityChecker)faction.Get<FactionProximity>()
                : (IProximityChecker)faction.League.Get<Components.LeagueProximity>();

            if (destination.IsNearbyTo(starSystem))
            {
                return 1f;
            }
            return 0f;
        }
    }
}
