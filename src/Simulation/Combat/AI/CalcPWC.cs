/*
 * Computes the probability that an attacker wins a contest from two child calculation nodes, one
 * giving attacker strength and one giving defender strength, by passing their values to
 * CombatDom.CalcProbWinContest.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.AI;

internal class CalcPWC : CalculationNode {
    private ICalculationNode AttackerStrengthCalc;
    private ICalculationNode DefenderStrengthCalc;
    private CombatDom CombatDom;

    /// <summary>
    /// Both children go to the base constructor as this node's children, and the game is used only
    /// to look up CombatDom. The asserts reject a null child before any field is set.
    /// </summary>
    public CalcPWC(Game game, ICalculationNode attackerStrengthCalc, ICalculationNode defenderStrengthCalc) : base(
        attackerStrengthCalc, defenderStrengthCalc
    ) {
        Error.Assert(attackerStrengthCalc != null, "'attackStrengthCalc' cannot be null");
        Error.Assert(defenderStrengthCalc != null, "'defendStrengthCalc' cannot be null");
        AttackerStrengthCalc = attackerStrengthCalc;
        DefenderStrengthCalc = defenderStrengthCalc;
        CombatDom = game.Domains.Get<CombatDom>();
    }

    /// <summary>
    /// The attacker is evaluated before the defender, and both use the same context. CombatDom
    /// turns the pair into a win probability.
    /// </summary>
    public override float GetValue(Dictionary<string, object> context) {
        float attackStrength = AttackerStrengthCalc.GetValue(context);
        float defendStrength = DefenderStrengthCalc.GetValue(context);
        return CombatDom.CalcProbWinContest(attackStrength, defendStrength);
    }
}
