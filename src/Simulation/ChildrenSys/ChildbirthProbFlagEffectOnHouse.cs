/*
 * Defines a flag effect on a House that holds a single float amount, labelled as a percentage of
 * members' fertility. Instances come through the two Get overloads, which take one from
 * DisposablePooledObject and initialize it with the game, the config or its name, and the house
 * before handing it back.
 */
using System;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys
{
    class ChildbirthProbFlagEffectOnHouse : SimpleFlagEffect<House, ChildbirthProbFlagEffectOnHouse.EffectConfig>
    {
        #region Static Initialization

        public static ChildbirthProbFlagEffectOnHouse Get ( Game game, String configName, House house)
        {
            ChildbirthProbFlagEffectOnHouse flagEffect = DisposablePooledObject.Get<ChildbirthProbFlagEffectOnHouse>(() => new ChildbirthProbFlagEffectOnHouse(), 128);
            flagEffect.InitializeSimpleFlagEffect(game, configName, house);
            return flagEffect;
        }

        public static ChildbirthProbFlagEffectOnHouse Get ( Game game, EffectConfig config, House house)
        {
            ChildbirthProbFlagEffectOnHouse flagEffect = DisposablePooledObject.Get<ChildbirthProbFlagEffectOnHouse>(() => new ChildbirthProbFlagEffectOnHouse(), 128);
            flagEffect.InitializeSimpleFlagEffect(game, config, house);
            return flagEffect;
        }

        protected ChildbirthProbFlagEffectOnHouse ()
        {
        }

        #endregion

        #region Framework Implementation

        /// <summary>
        /// Reads the amount straight from the config set during initialization; being virtual, a
        /// subclass can override it.
        /// </summary>
        public virtual float GetAmount ()
        {
            return this.Config.Amount;
        }

        #endregion

        #region Data Classes

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The label text is fixed here; only the config name, reason script and amount vary
            /// from one config to another.
            /// </summary>
            public EffectConfig ( String configName, String reasonScript, float amount ) : base(configName, "<av>{Amount}%</av> Fertility of Members", reasonScript, amount)
            {
            }
        }

        #endregion
    }
}
