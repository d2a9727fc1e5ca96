/*
 * Provides a starting trait that, when applied, puts a fertility flag on the player's house,
 * together with the flag, which carries a house pregnancy probability effect of 25. The flag's
 * config and its effect config are static and shared by every instance. The static constructor
 * registers the effect config in Parameters under its name. Apply gets a pooled flag, which
 * attaches a new pooled effect, and then adds it to the house's EntityFlags under the flag's name.
 */
using System;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys {
    internal class FertileHouseStartingTraitFlag : HouseFlagBase, IAutomaticallyInitializedType {
        /// <summary>
        /// A single config shared by every instance of this flag; FlagConfig returns it.
        /// </summary>
        private static readonly EntityFlagBase.Config FixedFlagConfig = new Config("Children.FertileHouse.StartingTraitFlag", null, null, "Children.FertileHouse.Description", "Fertility Ritual", new SimpleImageRef("statepregnant", ColorLibrary.Positive), 2000, false, true);

        private static readonly PregnancyProbFlagEffectOnHouse.EffectConfig EffectConfig = new PregnancyProbFlagEffectOnHouse.EffectConfig("FertileHouseBonus", "Fertility Ritual", 25);
        
        /// <summary>
        /// A static constructor runs at most once per application domain, so the config is added
        /// under its name once.
        /// </summary>
        static FertileHouseStartingTraitFlag() {
            Parameters.Add(EffectConfig.ConfigName, EffectConfig);
        }

        public static FertileHouseStartingTraitFlag Get(Game game, House house) {
            var flag = DisposablePooledObject.Get<FertileHouseStartingTraitFlag>(() => new FertileHouseStartingTraitFlag());
            // The flag is initialized before the effect is attached, and each Get adds a new
            // pooled effect built from the shared EffectConfig.
            flag.InitializeEffectivenessFlag(game, house);
            flag.AddFlagEffect(PregnancyProbFlagEffectOnHouse.Get(game, EffectConfig, house));
            return flag;
        }

        protected override EntityFlagBase.Config FlagConfig { get { return FixedFlagConfig; } }
      
        private FertileHouseStartingTraitFlag() { }
    }

    internal class FertileHouseStartingTrait : StartingTrait {
        /// <summary>
        /// The cast on null selects the base constructor overload that takes an Action&lt;Game&gt;;
        /// the trait's work is done in the overridden Apply.
        /// </summary>
        public FertileHouseStartingTrait() : base("Children.FertileHouse.StartingTrait", 3, (Action<Game>) null) { }
        public override void Apply(Game game) {
            // Acts only on game.PlayerHouse.
            var playerFlags = game.PlayerHouse.Get<Simulation.Flags.EntityFlags>();
            var flag = FertileHouseStartingTraitFlag.Get(game, game.PlayerHouse);
            playerFlags.AddFlag(flag.Name, flag);
        }
    }
}
