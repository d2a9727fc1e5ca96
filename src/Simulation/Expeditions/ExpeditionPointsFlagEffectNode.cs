/*
 * Creator node that turns an authored amount into an ExpeditionPointsFlagEffect on a star system.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Expeditions
{
    internal class ExpeditionPointsFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, ExpeditionPointsFlagEffect, ExpeditionPointsFlagEffect.EffectConfig>
    {
        public ExpeditionPointsFlagEffectNode() : base(ModifierType.SimpleModifier)
        {
        }

        /// <summary>
        /// Names the config after TextKey. Get looks up the effect by that same TextKey, so both
        /// methods must keep using one name.
        /// </summary>
        protected override ExpeditionPointsFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new ExpeditionPointsFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            return ExpeditionPointsFlagEffect.Get(Game, TextKey, starSystem);
        }
    }
}
