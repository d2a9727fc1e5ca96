/*
 * Builds attacker-surprise effects for a House from a story node. GetConfig creates a new
 * EffectConfig named by the node's TextKey, carrying the given reason script and amount. Get
 * fetches a pooled effect by that same TextKey, so both paths refer to one config name.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    class AttackerSurpriseModifierGlobalFlagEffectNode : SimpleFlagEffectWithAmountNode<House, AttackerSurpriseModifierGlobalFlagEffect, AttackerSurpriseModifierGlobalFlagEffect.EffectConfig>
    {
        protected override AttackerSurpriseModifierGlobalFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new AttackerSurpriseModifierGlobalFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount: amount);
        }
        public override IFlagEffect Get(House house)
        {
            return AttackerSurpriseModifierGlobalFlagEffect.Get(Game, TextKey, house);
        }
    }
}
