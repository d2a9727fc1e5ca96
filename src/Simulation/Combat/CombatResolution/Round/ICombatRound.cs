/*
 * One round of combat, holding each side's starting fleet strength and its list of tactic effects.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round
{
    internal interface ICombatRound
    {
        FleetStrength AttackerStartFleetStrength { get; }
        FleetStrength DefenderStartFleetStrength { get; }

        IList<ITacticEffect> AttackerEffectList { get; }
        IList<ITacticEffect> DefenderEffectList { get; }

        /// <summary>
        /// RemoveEffect takes an index into one side's effect list, so it must lie within that
        /// list's bounds.
        /// </summary>
        void RemoveEffect(bool isAttacker, int index);

        void ApplyDamage(bool isAttacker, FleetStrength damageDealt);

        /// <summary>
        /// GetBaseRoll is Pure, so reading a side's roll does not change the round.
        /// </summary>
        [Pure]
        int GetBaseRoll(bool isAttacker);

        void Do(bool isAttacker, IPostDamageTacticEffect effect);
    }
}
