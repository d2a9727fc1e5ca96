/*
 * Rates how useful a tactic effect is for a side, given whether that side is an ally.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
    internal interface ITacticEffectUtility
    {
        [Pure]
        float GetUtility(bool isAlly, TacticUtilityForSide utility);
    }
}
