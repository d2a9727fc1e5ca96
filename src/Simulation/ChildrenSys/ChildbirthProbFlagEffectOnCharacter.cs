/*
 * Defines a flag effect on a Character that carries one float amount, shown through a fixed label
 * in which the amount appears as a percentage. Both Get overloads take an instance from
 * DisposablePooledObject, run InitializeSimpleFlagEffect with the game, the config (by name or as
 * an object) and the character, and only then return it.
 */
using System;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys
{
    [ModifyInNextMajorRelease]
    class ChildbirthProbFlagEffectOnCharacter : SimpleFlagEffect<Character, ChildbirthProbFlagEffectOnCharacter.EffectConfig>
    {
        #region Static Initialization

        /// <summary>
        /// Passes the config name on to InitializeSimpleFlagEffect instead of a config object;
        /// otherwise it matches the overload below.
        /// </summary>
        public static ChildbirthProbFlagEffectOnCharacter Get ( Game game, String configName, Character character)
        {
            ChildbirthProbFlagEffectOnCharacter flagEffect = DisposablePooledObject.Get<ChildbirthProbFlagEffectOnCharacter>(() => new ChildbirthProbFlagEffectOnCharacter(), 128);
            flagEffect.InitializeSimpleFlagEffect(game, configName, character);
            return flagEffect;
        }

        public static ChildbirthProbFlagEffectOnCharacter Get ( Game game, EffectConfig config, Character character)
        {
            ChildbirthProbFlagEffectOnCharacter flagEffect = DisposablePooledObject.Get<ChildbirthProbFlagEffectOnCharacter>(() => new ChildbirthProbFlagEffectOnCharacter(), 128);
            flagEffect.InitializeSimpleFlagEffect(game, config, character);
            return flagEffect;
        }

        /// <summary>
        /// Protected, so outside code gets instances through Get; the factory lambda there can
        /// still call it.
        /// </summary>
        protected ChildbirthProbFlagEffectOnCharacter ()
        {
        }

        #endregion

        #region Framework Implementation

        public virtual float GetAmount ()
        {
            return this.Config.Amount;
        }

        #endregion

        #region Data Classes

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public EffectConfig ( String configName, String reasonScript, float amount ) : base(configName, "<av>{Amount}%</av> Probability of Having Child", reasonScript, amount)
            {
            }
        }

        #endregion
    }
}
