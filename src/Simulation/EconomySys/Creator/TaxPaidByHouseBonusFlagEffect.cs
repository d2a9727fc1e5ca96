/*
 * Flag effect on a house for a percentage change to tax paid. Instances are pooled and initialized
 * by config name through Get, and the report row shows the amount without decimals after preparing
 * the config.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxPaidByHouseBonusFlagEffect : SimpleFlagEffect<House, TaxPaidByHouseBonusFlagEffect.EffectConfig>
    {
        public static TaxPaidByHouseBonusFlagEffect Get(Game game, string configName, House house)
        {
            // Pooled with 128 as the pool argument; Get is the only way to create one.
            TaxPaidByHouseBonusFlagEffect result = DisposablePooledObject.Get(() => new TaxPaidByHouseBonusFlagEffect(), 128);
            result.InitializeSimpleFlagEffect(game, configName, house);
            return result;
        }

        private TaxPaidByHouseBonusFlagEffect() { }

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
            /// Template reads as a percent followed by Tax Paid.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Tax Paid", reasonScript, amount)
            {
            }
        }
        #endregion // Inner Classes
    }
}
