/*
 * Flag effect on a house for a percentage bonus to tax received. It can be initialized either from
 * an EffectConfig object or from a config name, and both come from an object pool. The report row
 * reads the amount through the virtual GetAmount, so a subclass can change both the amount and the
 * row.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxCollectedFromHouseBonusFlagEffect : SimpleFlagEffect<House, TaxCollectedFromHouseBonusFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Overload that uses a config object directly instead of looking one up by name.
        /// </summary>
        public static TaxCollectedFromHouseBonusFlagEffect Get(Game game, EffectConfig config, House house)
        {
            TaxCollectedFromHouseBonusFlagEffect result = DisposablePooledObject.Get(() => new TaxCollectedFromHouseBonusFlagEffect(), 128);
            result.InitializeSimpleFlagEffect(game, config, house);
            return result;
        }

        /// <summary>
        /// Overload that initializes from a config name, as the matching node does.
        /// </summary>
        public static TaxCollectedFromHouseBonusFlagEffect Get(Game game, string configName, House house)
        {
            TaxCollectedFromHouseBonusFlagEffect result = DisposablePooledObject.Get(() => new TaxCollectedFromHouseBonusFlagEffect(), 128);
            result.InitializeSimpleFlagEffect(game, configName, house);
            return result;
        }

        /// <summary>
        /// Protected, unlike the other flag effects here, so subclasses can be made.
        /// </summary>
        protected TaxCollectedFromHouseBonusFlagEffect() { }

        /// <summary>
        /// Plain read of Config.Amount; overriding it also changes what the report row shows.
        /// </summary>
        public virtual float GetAmount()
        {
            return Config.Amount;
        }

        public virtual IPersistableTextAppendable GetReportRow()
        {
            PrepConfig();
            // Goes through GetAmount rather than Config.Amount so any override is reflected; the
            // config is prepared first.
            return GetReasonAmount(GetAmount(), allowDecimals: false);
        }

        #region Inner Classes

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// Template reads as a percent followed by Tax Received.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Tax Received", reasonScript, amount)
            {
            }
        }
        #endregion // Inner Classes
    }
}
