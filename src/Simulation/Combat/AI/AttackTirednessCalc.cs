/*
 * Gives a 0 to 1 score that falls as a house's normalized time since its last call to arms grows.
 * For example, 0.25 gives 0.75, and 1.5 is clamped to 1, which gives 0.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.AI;

internal class AttackTirednessCalc : CalculationNode {
    /// <summary>
    /// Context key used to find the house whose combat record is read.
    /// </summary>
    private readonly string HouseMKey;

    public AttackTirednessCalc(Game game, string houseMKey) : base(game) { HouseMKey = houseMKey; }

    public override float GetValue(Dictionary<string, object> context) {
        House house = context.GetHouse(HouseMKey);

        // Min caps the normalized time at 1, so any time at or past the normalized limit gives 0.
        return 1 - Math.Min(1, house.Get<HouseCombat>().TimeSinceLastCallToArmsNormalized());
    }
}
