/*
 * Defines the house flag behind the BeanCounters trait. Its display config and a gross-income
 * multiplier effect with amount 0.20 are built once per type, and each Get call returns an
 * instance initialized for one house with that effect attached.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    internal class BeanCountersStartingTraitFlag : HouseFlagBase, IAutomaticallyInitializedType
    {
        private static readonly EntityFlagBase.Config FixedFlagConfig;
        private static readonly HouseGrossIncomeMultiplierFlagEffect.EffectConfig EffectConfig;

        /// <summary>
        /// Runs once for the type. Adding EffectConfig to Parameters under its ConfigName makes the
        /// effect config reachable by name as well as through this field.
        /// </summary>
        static BeanCountersStartingTraitFlag()
        {
            FixedFlagConfig = new EntityFlagBase.Config("Economy.BeanCounters.StartingFlag", subTextScriptKey: "Economy.BeanCounters.Description",
                text: Parameters.GetString("BeanCountersStartingTraitFlag.Title"),image: new SimpleImageRef("assignment_improvetax", ColorLibrary.Positive));
            EffectConfig = new HouseGrossIncomeMultiplierFlagEffect.EffectConfig("BeanCountersBonus", Parameters.GetString("BeanCountersStartingTraitFlag.Title"), 0.20f);
            Parameters.Add(EffectConfig.ConfigName, EffectConfig);
        }

        public static BeanCountersStartingTraitFlag Get(Game game, House house)
        {
            // Instances come only through the base Get, with the private constructor as the
            // factory, so outside code cannot create one directly.
            var result = Get<BeanCountersStartingTraitFlag>(() => new BeanCountersStartingTraitFlag());
            result.InitializeEffectivenessFlag(game, house);

            result.AddFlagEffect(HouseGrossIncomeMultiplierFlagEffect.Get(game, EffectConfig, house));

            return result;
        }

        protected override Config FlagConfig => FixedFlagConfig;

        private BeanCountersStartingTraitFlag()
        {
        }
    }
}
