/*
 * Exposes the attacker surprise modifier as a creator node with a fixed star-system link child. It
 * builds the effect config from the node's text key and amount, and it creates effects on a house
 * that target the linked system.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    /// <summary>
    /// Flag Effect Node for a Creator
    /// </summary>
    class AttackerSurpriseModifierFlagEffectNode : SimpleFlagEffectWithAmountNode<House, AttackerSurpriseModifierFlagEffect, AttackerSurpriseModifierFlagEffect.EffectConfig>
    {
        private Link<StarSystem> TargetSystemLink;

        public AttackerSurpriseModifierFlagEffectNode()
        {
            // The link is registered as a fixed child and also kept in a field, so Get can read
            // the chosen system.
            AddFixedChild(TargetSystemLink = new Link<StarSystem>());
        }

        protected override AttackerSurpriseModifierFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new AttackerSurpriseModifierFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(House house)
        {
            // Uses the config-name overload with TextKey and reads the target system from the link
            // at call time.
            return AttackerSurpriseModifierFlagEffect.Get(Game, TextKey, house, TargetSystemLink.Get());
        }
    }
}
