namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;
    using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

    /// <summary>
    /// Editor node for the system recovery modifier, a percentage defaulting to 0 within -1000 to
    /// 1000.
    /// </summary>
    internal class GetWellProbFlagEffectOnSystemNode : SimpleFlagEffectWithAmountNode<StarSystem, GetWellProbFlagEffectOnSystem, GetWellProbFlagEffectOnSystem.EffectConfig>
    {
        public GetWellProbFlagEffectOnSystemNode()
            : base(0f, -1000f, 1000f, ModifierType.PercentageModifier)
        { }

        protected override GetWellProbFlagEffectOnSystem.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new GetWellProbFlagEffectOnSystem.EffectConfig(TextKey, reasonDescriptionScript, amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            // Fetched by text key, which must match the name used in GetConfig.
            return GetWellProbFlagEffectOnSystem.Get(Game, TextKey, starSystem);
        }
    }
}
