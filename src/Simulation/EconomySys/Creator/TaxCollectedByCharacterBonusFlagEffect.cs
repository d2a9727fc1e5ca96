/*
 * Flag effect on a character that carries a percentage bonus to tax collected. Its config holds
 * the reason and the amount. Instances come from an object pool through Get, which initializes
 * them from a config name, and the report row shows the amount as a whole number.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class TaxCollectedByCharacterBonusFlagEffect : SimpleFlagEffect<Character, TaxCollectedByCharacterBonusFlagEffect.EffectConfig>
    {
        public static TaxCollectedByCharacterBonusFlagEffect Get(Game game, string configName, Character character)
        {
            // Taken from the pooled object store with 128 passed as the pool argument. The private
            // constructor leaves Get as the only way to create one.
            TaxCollectedByCharacterBonusFlagEffect result = DisposablePooledObject.Get(() => new TaxCollectedByCharacterBonusFlagEffect(), 128);
            result.InitializeSimpleFlagEffect(game, configName, character);

            return result;
        }

        private TaxCollectedByCharacterBonusFlagEffect() { }

        public virtual IPersistableTextAppendable GetReportRow()
        {
            PrepConfig();
            // The config is prepared first so that Config.Amount is available; decimals are left
            // out of the row.
            return GetReasonAmount(Config.Amount, allowDecimals: false);
        }

        #region Inner Classes

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The template shows the amount with a percent sign followed by Tax Collected.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> Tax Collected", reasonScript, amount)
            {
            }
        }
        #endregion // Inner Classes
    }
}
