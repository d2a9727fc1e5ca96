/*
 * Puts terrain flags on star systems. Do gives each colonized system a chance of one random
 * terrain, and starting traits can put a chosen terrain on the player's home system. The static
 * configs describe each terrain's effect and are registered by InitializeConfigs; each flag's Get
 * method passes its config to the effect it attaches. The static constructor fills the random
 * factory list and registers the ten terrain starting traits. Each flag's Get takes an instance
 * from the pool, initializes it for the system and adds its effects before returning it.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Terrain {
    /// <summary>
    /// Generates random terrain flags and adds an effect if located in a discovered system
    /// </summary>
    internal class AddTerrain : IAutomaticallyInitializedType {
        /// <summary>
        /// Example: with seven factories, any one terrain lands on a given colonized system with
        /// probability 0.5 / 7, about 0.071.
        /// </summary>
        private const double ProbAnyTerrain = 0.5; // prob of a star system with any terrain flag
        /// <summary>
        /// Static, so every flag of the same terrain refers to this one config object; changing a
        /// value here changes it for all of them.
        /// </summary>
        public static readonly GreaterCasualtiesFlagEffect.GreaterCasualtiesConfig GreaterCasualtiesFromAsteroidBeltConfig = new GreaterCasualtiesFlagEffect.GreaterCasualtiesConfig("Asteroid Belt");
        public static readonly AttackOnNearbySystemModifierFlagEffect.AttackOnNearbySystemModifierFlagEffectConfig AttackOnNearbySystemFromGasGiantConfig = new AttackOnNearbySystemModifierFlagEffect.AttackOnNearbySystemModifierFlagEffectConfig("Gas Giant", 10f);
        public static readonly SkillIncreaseRateBonusFlagEffect<StarSystem>.EffectConfig SkillIncreaseFromLowGravityMoonConfig = new SkillIncreaseRateBonusFlagEffect<StarSystem>.EffectConfig("Roles.SkillIncreasRateBonusEffectConfig", "Low Gravity Moon", Roles.HouseRole.Military, 10f);
        public static readonly WealthGeneratedBonusFlagEffect.EffectConfig WealthGenerationBonusFromMineralRichConfig = new WealthGeneratedBonusFlagEffect.EffectConfig("Economy.WealthGeneratedBonusConfig", "Mineral Rich", 10f);
        public static readonly DefensiveFleetStrengthBonusFlagEffect.EffectConfig DefensiveFleetBonusFromNebulaConfig = new DefensiveFleetStrengthBonusFlagEffect.EffectConfig("Military.DefensiveFleetStrengthBonusConfig", "Nebula", 20f);
        public static readonly NobleFleetStrengthBonusFlagEffect.EffectConfig NobleFleetPenaltyFromOrbitalConfig = new NobleFleetStrengthBonusFlagEffect.EffectConfig("Orbital Station", -10f);
        public static readonly ReplenishRateBonusFlagEffect.EffectConfig ReplenishRateFromShipyardConfig = new ReplenishRateBonusFlagEffect.EffectConfig("Shipyard", 20f);

        /// <summary>
        /// Registers each of the seven configs in Parameters under its own ConfigName.
        /// </summary>
        public static void InitializeConfigs() {
            Parameters.Add(GreaterCasualtiesFromAsteroidBeltConfig.ConfigName, GreaterCasualtiesFromAsteroidBeltConfig);
            Parameters.Add(AttackOnNearbySystemFromGasGiantConfig.ConfigName, AttackOnNearbySystemFromGasGiantConfig);
            Parameters.Add(SkillIncreaseFromLowGravityMoonConfig.ConfigName, SkillIncreaseFromLowGravityMoonConfig);
            Parameters.Add(WealthGenerationBonusFromMineralRichConfig.ConfigName, WealthGenerationBonusFromMineralRichConfig);
            Parameters.Add(DefensiveFleetBonusFromNebulaConfig.ConfigName, DefensiveFleetBonusFromNebulaConfig);
            Parameters.Add(NobleFleetPenaltyFromOrbitalConfig.ConfigName, NobleFleetPenaltyFromOrbitalConfig);
            Parameters.Add(ReplenishRateFromShipyardConfig.ConfigName, ReplenishRateFromShipyardConfig);
        }

        /// <summary>
        /// Only these seven terrains can come from random generation; RuinedEncyclopedia,
        /// Tetraliemnol and TechnologyPurge appear here only as starting traits.
        /// </summary>
        private static readonly List<Func<Game, StarSystem, IEntityFlag>> TerrainFactoryList = new List<Func<Game, StarSystem, IEntityFlag>>();
        /// <summary>
        /// Runs once, before the type's static members are first used, so the factory list is
        /// filled and the traits are registered before Do reads the list.
        /// </summary>
        static AddTerrain() {
            TerrainFactoryList.Add((Game g, StarSystem s) => NebulaFlag.Get(g, s));
            TerrainFactoryList.Add((Game g, StarSystem s) => AsteroidBeltFlag.Get(g, s));
            TerrainFactoryList.Add((Game g, StarSystem s) => GasGiantFlag.Get(g, s));
            TerrainFactoryList.Add((Game g, StarSystem s) => LowGravityMoonFlag.Get(g, s));
            TerrainFactoryList.Add((Game g, StarSystem s) => MineralRichFlag.Get(g, s));
            TerrainFactoryList.Add((Game g, StarSystem s) => OrbitalStationFlag.Get(g, s));
            TerrainFactoryList.Add((Game g, StarSystem s) => ShipyardFlag.Get(g, s));

            // Each trait pairs a name and an integer score with the same factory that random
            // generation uses, so a chosen terrain gets the same flag and effects as a rolled one.
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.Nebula", 1, (Game g, StarSystem s) => NebulaFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.AsteroidBelt", -1, (Game g, StarSystem s) => AsteroidBeltFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.GasGiant", 1, (Game g, StarSystem s) => GasGiantFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.LowGravityMoon", 1, (Game g, StarSystem s) => LowGravityMoonFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.MineralRich", 1, (Game g, StarSystem s) => MineralRichFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.OrbitalStation", 1, (Game g, StarSystem s) => OrbitalStationFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.Shipyard", 1, (Game g, StarSystem s) => ShipyardFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.RuinedEncyclopedia", 1, (Game g, StarSystem s) => RuinedEncyclopediaFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.Tetraliemnol", 1, (Game g, StarSystem s) => TetraliemnolFlag.Get(g, s)));
            GameConfig.AddStartingTrait(new TerrainStartingTrait("StartingTrait.Terrain.TechnologyPurge", -3, (Game g, StarSystem s) => TechnologyPurgeFlag.Get(g, s)));
        }
        /// <summary>
        /// Walks every star system once. Uncolonized systems consume no random numbers; a colonized
        /// one draws NextDouble and, only if that is below 0.5, also draws Next. Example: a draw of
        /// 0.3 passes, then Next(7) returning 2 picks GasGiantFlag. Because the number of draws
        /// depends on earlier results, reordering the checks or the factory list changes which
        /// system gets which terrain.
        /// </summary>
        public static void Do(Game game) {
            var star_systems = game.Galaxy.AllStarSystemList;
            for (int i = 0; i < star_systems.Count; i++) {
                var star_system = star_systems[i];
                if (star_system.IsColonized && game.Random.NextDouble() < ProbAnyTerrain) {
                    int index = game.Random.Next(TerrainFactoryList.Count);
                    var flag = TerrainFactoryList[index](game, star_system);
                    // The flag is keyed by its Name, and this loop gives each system at most one
                    // terrain.
                    star_system.Get<EntityFlags>().AddFlag(flag.Name, flag);
                }
            }
        }
        /// <summary>
        /// Every terrain trait lists all ten terrain trait names, its own included, as incompatible
        /// with it.
        /// </summary>
        private class TerrainStartingTrait : StartingTrait {
            private Func<Game, StarSystem, IEntityFlag> GetDelegate;
            public TerrainStartingTrait(string name, int score, Func<Game, StarSystem, IEntityFlag> getDelegate)
                : base(name, score) {
                GetDelegate = getDelegate;

                AddIncompatibleName("StartingTrait.Terrain.Nebula");
                AddIncompatibleName("StartingTrait.Terrain.AsteroidBelt");
                AddIncompatibleName("StartingTrait.Terrain.GasGiant");
                AddIncompatibleName("StartingTrait.Terrain.LowGravityMoon");
                AddIncompatibleName("StartingTrait.Terrain.MineralRich");
                AddIncompatibleName("StartingTrait.Terrain.OrbitalStation");
                AddIncompatibleName("StartingTrait.Terrain.Shipyard");
                AddIncompatibleName("StartingTrait.Terrain.RuinedEncyclopedia");
                AddIncompatibleName("StartingTrait.Terrain.Tetraliemnol");
                AddIncompatibleName("StartingTrait.Terrain.TechnologyPurge");
            }
            /// <summary>
            /// Builds the flag for the player house's home system and adds it there under the
            /// flag's name.
            /// </summary>
            public override void Apply(Game game) {
                var player_star = game.PlayerHouse.HomeSystem;
                var flag = GetDelegate(game, player_star);
                player_star.Get<EntityFlags>().AddFlag(flag.Name, flag);
            }
        }

    }
    /// <summary>
    /// Terrain flag whose effect is GreaterCasualtiesFlagEffect, built from the asteroid belt
    /// config. The private constructor leaves Get as the only way to obtain one, and Get passes
    /// that constructor to DisposablePooledObject.Get as its factory.
    /// </summary>
    internal class AsteroidBeltFlag : TerrainFlag {
        private static readonly EntityFlagBase.Config AsteroidBeltConfig = new EntityFlagBase.Config("TerrainAsteroidBelt", null, null, "Terrain.AsteroidBelt.Description", "Asteroid Belt", new SimpleImageRef("icon_terrain_asteroid", RGBColor.FromHex("#5f4e43")), 2000, true, true);
        public static AsteroidBeltFlag Get(Game game, StarSystem starSystem) {
            var flag = DisposablePooledObject.Get(() => new AsteroidBeltFlag(), 128);
            flag.InitializeTerrainFlag(game, starSystem);
            // add flag effects
            flag.AddFlagEffect(GreaterCasualtiesFlagEffect.Get(game, AddTerrain.GreaterCasualtiesFromAsteroidBeltConfig, starSystem));
            return flag;
        }
        protected override EntityFlagBase.Config FlagConfig {
            get { return AsteroidBeltConfig; }
        }
        private AsteroidBeltFlag() { }
    }
    /// <summary>
    /// Terrain flag whose effect is AttackOnNearbySystemModifierFlagEffect, built from the gas
    /// giant config. FlagConfig returns the static config that holds the gas giant name,
    /// description and icon.
    /// </summary>
    internal class GasGiantFlag : TerrainFlag {
        private static readonly EntityFlagBase.Config NebulaConfig = new EntityFlagBase.Config("TerrainGasGiant", null, null, "Terrain.GasGiant.Description", "Gas Giant", new SimpleImageRef("icon_terrain_gasgiant", RGBColor.FromHex("#C88B3A")), 2000, true, true);
        public static GasGiantFlag Get(Game game, StarSystem starSystem) {
            var flag = DisposablePooledObject.Get(() => new GasGiantFlag(), 128);
            flag.InitializeTerrainFlag(game, starSystem);
            // add flag effects
            flag.AddFlagEffect(AttackOnNearbySystemModifierFlagEffect.Get(game, AddTerrain.AttackOnNearbySystemFromGasGiantConfig, starSystem));
            return flag;
        }

        protected override EntityFlagBase.Config FlagConfig {
            get { return NebulaConfig; }
        }
        private GasGiantFlag() { }
    }
}
