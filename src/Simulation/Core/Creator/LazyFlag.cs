/*
 * Builds pooled "Lazy" flags for characters. Each flag carries a fixed configuration and an action
 * point modifier effect bound to one character. The static constructor builds both configurations
 * once and registers the effect configuration in Parameters. Get takes a flag from the pool,
 * initializes it, and attaches the effect.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class LazyFlag : EntityFlagBase, IAutomaticallyInitializedType {
        /// <summary>
        /// This configuration is shared by every LazyFlag and returned through FlagConfig.
        /// </summary>
        private static readonly Config FixedConfig;
        private static readonly ActionPointsModifierFlagEffectOnCharacter.EffectConfig FixedEffectConfig;

        static LazyFlag() {
            FixedConfig = new Config("Lazy", null, null, "Lazy.Description", "Lazy", new SimpleImageRef("traitdull", ColorLibrary.Yellow), 2000, false, true);
            // The modifier value given to the effect configuration is -2.
            FixedEffectConfig = new ActionPointsModifierFlagEffectOnCharacter.EffectConfig("Lazy.APModifier", "Lazy", -2.0f);

            // Registering under the effect's ConfigName makes the modifier reachable through
            // Parameters. It happens only once, when the type is first used.
            Parameters.Add(FixedEffectConfig.ConfigName, FixedEffectConfig);
        }

        public static LazyFlag Get(Game game, Character character) {
            // Instances come from a pool, and the factory lambda is the only caller of the private
            // constructor.
            var flag = DisposablePooledObject.Get<LazyFlag>(() => new LazyFlag(), 128);

            flag.InitializeEntityFlagBase(game, null);
            // Each call attaches a new modifier effect bound to the given character, so the flag
            // affects only that character.
            flag.AddFlagEffect(ActionPointsModifierFlagEffectOnCharacter.Get(game, FixedEffectConfig, character));

            return flag;
        }

        protected override Config FlagConfig => FixedConfig;

        private LazyFlag() {}
    }
}
