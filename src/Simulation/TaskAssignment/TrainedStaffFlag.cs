/*
 * House flag for trained staff, drawn from an object pool, that carries one effectiveness
 * multiplier effect with an amount of 20. The static constructor builds the shared flag config and
 * effect config once and registers the effect config in Parameters under its ConfigName. Get then
 * initializes a pooled instance for a given house and attaches a fresh effect built from that
 * shared config.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    class TrainedStaffFlag : HouseFlagBase, IAutomaticallyInitializedType
    {
        private static readonly EntityFlagBase.Config TrainedStaffFlagConfig;
        private static readonly EffectivenessMultiplierOnHouseFlagEffect.EffectConfig EffectConfig;

        static TrainedStaffFlag()
        {
            // Both configs use the name from "Effectiveness.TrainedStaff.Name", read when the type
            // is first initialized.
            TrainedStaffFlagConfig = new Config("Effectiveness.TrainedStaffFlag", null, null,
                "Effectiveness.TrainedStaff.Description", Parameters.GetString("Effectiveness.TrainedStaff.Name"),
                new SimpleImageRef("assignment_train", RGBColors.White), 2000, false, true);

            EffectConfig = new EffectivenessMultiplierOnHouseFlagEffect.EffectConfig("TrainedStaffBonus", Parameters.GetString("Effectiveness.TrainedStaff.Name"), 20.0f);
            // Registers the effect config so it can be found by its config name
            // "TrainedStaffBonus".
            Parameters.Add(EffectConfig.ConfigName, EffectConfig);
        }

        /// <summary>
        /// The private constructor leaves Get, through the pool, as the only way to obtain an
        /// instance.
        /// </summary>
        private TrainedStaffFlag()
        {
        }

        public static TrainedStaffFlag Get(Game game, House house)
        {
            var item = DisposablePooledObject.Get<TrainedStaffFlag>(() => new TrainedStaffFlag(), 128);
            // The flag must be initialized for the game and house before its effect is added.
            item.InitializeEffectivenessFlag(game, house);
            item.AddFlagEffect(EffectivenessMultiplierOnHouseFlagEffect.Get(game, EffectConfig, house));
            return item;
        }

        protected override Config FlagConfig
        {
            get { return TrainedStaffFlagConfig; }
        }
    }
}
