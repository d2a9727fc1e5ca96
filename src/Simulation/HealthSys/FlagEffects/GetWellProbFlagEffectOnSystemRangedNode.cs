namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;
    using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

    /// <summary>
    /// Editor node for the ranged recovery modifier, supplying amount and range from the editor.
    /// </summary>
    internal class GetWellProbFlagEffectOnSystemRangedNode : SimpleRangedFlagEffectWithAmountNode<GetWellProbFlagEffectOnSystemRanged, GetWellProbFlagEffectOnSystemRanged.EffectConfig>
    {
        public GetWellProbFlagEffectOnSystemRangedNode()
            : base(ModifierType.PercentageModifier)
        { }

        protected override GetWellProbFlagEffectOnSystemRanged.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
        {
            return new GetWellProbFlagEffectOnSystemRanged.EffectConfig(TextKey, reasonDescriptionScript, amount, range);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            // Looked up by text key, which must match the name GetConfig registers.
            return GetWellProbFlagEffectOnSystemRanged.Get(Game, TextKey, starSystem);
        }
    }
}
