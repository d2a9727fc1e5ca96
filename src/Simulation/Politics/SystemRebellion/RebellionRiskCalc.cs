/*
 * Exposes a star system's rebellion probability as a calculation-tree value. The context overload
 * of GetValue finds the system in the evaluation context under a configurable key and passes it to
 * the keyed GetValue of the cached base node, and CalculateCachedValue computes the value from
 * SystemRebellionDom.GetProb.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion {
    class RebellionRiskCalc : CachedCalculationNode<StarSystem> {
        
        readonly SystemRebellionDom SystemRebellionDom;
        readonly String StarSystemMKey;

        /// <summary>
        /// The key defaults to "Actor", so a node built without one reads the context's actor as
        /// the star system.
        /// </summary>
        public RebellionRiskCalc(Game game, string starSystemMKey = "Actor")
            : base(game) {
            StarSystemMKey = starSystemMKey;
            this.SystemRebellionDom = Game.Domains.Get<SystemRebellionDom>();
        }

        public override float GetValue(Dictionary<string, object> context) {
            StarSystem starSystem = context.GetStarSystem(StarSystemMKey);
            return GetValue(starSystem);
        }

        protected override float CalculateCachedValue(StarSystem key) {
            return SystemRebellionDom.GetProb(key);
        }
    }
}
