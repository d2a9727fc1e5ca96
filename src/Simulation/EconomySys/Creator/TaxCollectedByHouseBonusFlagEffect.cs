/*
 * Flag effect on a house that carries a percentage bonus to tax collected, described as a percent
 * followed by Tax Collected. Get takes an instance from an object pool and initializes it by
 * config name. The report row prepares the config and shows the amount without decimals.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxCollectedByHouseBonusFlagEffect : SimpleFlagEffect<House, TaxCollectedByHouseBonusFlagEffect.EffectConfig>
    {
        public static TaxCollectedByHouseBonusFlagEffect Get(Game game, string configName, House house)
        {
            // Pooled with 128 as the pool argument. The private constructor makes Get the only
            // source of instances.
            TaxCollectedByHouseBonusFlagEffect result = DisposablePooledObject.Get(() => new TaxCollectedByHouseBonusFlagEffect(), 128);
            result.InitializeSimpleFlagEffect(game, configName, house);
            return result;
        }

        private TaxCollectedByHouseBonusFlagEffect() { }

        public virtual IPersistableTextAppendable GetReportRow()
        {
            PrepConfig();
            // PrepConfig runs before Config.Amount is read.
            return GetReasonAmount(Config.Amount, allowDecimals: false);
        }

        #region Inner Classes

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// Same template as the character version, but applied to a house.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Tax Collected", reasonScript, amount)
            {
            }
        }
        #endregion // Inner Classes
    }
}
