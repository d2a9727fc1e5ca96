namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;
    using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

    /// <summary>
    /// Editor node for the illness death modifier, a percentage defaulting to 0 and bounded to
    /// -1000 to 1000.
    /// </summary>
    internal class DieFromIllnessProbFlagEffectNode : SimpleFlagEffectWithAmountNode<Character, DieFromIllnessProbFlagEffect, DieFromIllnessProbFlagEffect.EffectConfig>
    {
        public DieFromIllnessProbFlagEffectNode()
            : base(0f, -1000f, 1000f, ModifierType.PercentageModifier)
        { }

        protected override DieFromIllnessProbFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new DieFromIllnessProbFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(Character character)
        {
            // Looks the config up by the node's text key, so GetConfig must have registered it
            // under the same key.
            return DieFromIllnessProbFlagEffect.Get(Game, TextKey, character);
        }
    }
}
