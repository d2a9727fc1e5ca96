/*
 * Defines a flag effect on a StarSystem with one float amount, labelled as a percentage of
 * inhabitants' fertility. It follows the same pattern as the character and house effects: a Get
 * overload takes an instance from DisposablePooledObject, calls InitializeSimpleFlagEffect with
 * the game, the config or its name, and the star system, and returns it ready for use.
 */
using System;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys
{
    class ChildbirthProbFlagEffectOnSystem : SimpleFlagEffect<StarSystem, ChildbirthProbFlagEffectOnSystem.EffectConfig>
    {
        #region Static Initialization

        public static ChildbirthProbFlagEffectOnSystem Get ( Game game, String configName, StarSystem starSystem)
        {
            ChildbirthProbFlagEffectOnSystem flagEffect = DisposablePooledObject.Get<ChildbirthProbFlagEffectOnSystem>(() => new ChildbirthProbFlagEffectOnSystem(), 128);
            flagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
            return flagEffect;
        }

        public static ChildbirthProbFlagEffectOnSystem Get ( Game game, EffectConfig config, StarSystem starSystem)
        {
            ChildbirthProbFlagEffectOnSystem flagEffect = DisposablePooledObject.Get<ChildbirthProbFlagEffectOnSystem>(() => new ChildbirthProbFlagEffectOnSystem(), 128);
            flagEffect.InitializeSimpleFlagEffect(game, config, starSystem);
            return flagEffect;
        }

        /// <summary>
        /// Protected, so outside code obtains instances through Get rather than new.
        /// </summary>
        protected ChildbirthProbFlagEffectOnSystem ()
        {
        }

        #endregion

        #region Framework Implementation

        public virtual float GetAmount ()
        {
            // No scaling or clamping is applied: the amount is whatever the config was built with.
            return this.Config.Amount;
        }

        #endregion

        #region Data Classes

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public EffectConfig ( String configName, String reasonScript, float amount ) : base(configName, "<av>{Amount}%</av> Fertility of Inhabitants", reasonScript, amount)
            {
            }
        }

        #endregion
    }
}
