/*
 * A tactic effect that may adjust damage dealt to a vessel type, taking the base damage and
 * updating damage through its ref parameter.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
    internal interface IDamageModifyingTacticEffect : ITacticEffect, ITextAppendable
    {
        [Pure]
        bool Modifier(bool isAllySide, Vessel vesselType, FleetStrength baseDamage, ref FleetStrength damage);
    }
}
