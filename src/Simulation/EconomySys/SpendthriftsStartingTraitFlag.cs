/*
 * Mirrors the BeanCounters flag with the sign reversed. A static constructor builds, once, the
 * flag config shown with the negative color and a gross-income multiplier effect with amount
 * -0.20, and Get hands out instances bound to one house.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class SpendthriftsStartingTraitFlag : HouseFlagBase, IAutomaticallyInitializedType
    {
        private static readonly EntityFlagBase.Config FixedFlagConfig;
        private static readonly HouseGrossIncomeMultiplierFlagEffect.EffectConfig EffectConfig;

        static SpendthriftsStartingTraitFlag()
        {
            FixedFlagConfig = new EntityFlagBase.Config("Economy.Spendthrifts.StartingFlag", subTextScriptKey: "Economy.Spendthrifts.Description",
                text: Parameters.GetString("SpendthriftsStartingTraitFlag.Title"),image: new SimpleImageRef("assignment_improvetax", ColorLibrary.Negative));

            // The effect config is also added to Parameters under its ConfigName, so it can be
            // found by name as well as through this field.
            EffectConfig = new HouseGrossIncomeMultiplierFlagEffect.EffectConfig("SpendthriftsBonus", Parameters.GetString("SpendthriftsStartingTraitFlag.Title"), -0.20f);
            Parameters.Add(EffectConfig.ConfigName, EffectConfig);
        }

        public static SpendthriftsStartingTraitFlag Get(Game game, House house)
        {
            var result = Get<SpendthriftsStartingTraitFlag>(() => new SpendthriftsStartingTraitFlag());
            // The flag is initialized for the house before the effect is added, and the effect is
            // created for that same house.
            result.InitializeEffectivenessFlag(game, house);

            result.AddFlagEffect(HouseGrossIncomeMultiplierFlagEffect.Get(game, EffectConfig, house));

            return result;
        }

        protected override Config FlagConfig => FixedFlagConfig;

        private SpendthriftsStartingTraitFlag()
        {
        }
    }
}
