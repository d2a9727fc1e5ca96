/*
 * Flag effect on a house giving a percentage bonus to wealth generated in systems that house
 * rules. It is pooled and initialized from either a config object or a config name. It implements
 * IWealthGeneratedBonus through GetPercentageModifier, which turns the stored percent into a
 * fraction.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    internal class WealthGeneratedInRuledSystemFlagEffect : SimpleFlagEffect<House, WealthGeneratedInRuledSystemFlagEffect.EffectConfig>, IWealthGeneratedBonus
    {
        public static WealthGeneratedInRuledSystemFlagEffect Get(Game game, EffectConfig config, House house)
        {
            // Pooled with 128 as the pool argument; this overload takes a config object directly.
            WealthGeneratedInRuledSystemFlagEffect result = DisposablePooledObject.Get(() => new WealthGeneratedInRuledSystemFlagEffect(), 128);
            result.InitializeSimpleFlagEffect(game, config, house);
            return result;
        }

        public static WealthGeneratedInRuledSystemFlagEffect Get(Game game, string configName, House house)
        {
            WealthGeneratedInRuledSystemFlagEffect result = DisposablePooledObject.Get(() => new WealthGeneratedInRuledSystemFlagEffect(), 128);
            // Name-based overload, the one used by the matching node.
            result.InitializeSimpleFlagEffect(game, configName, house);
            return result;
        }

        private WealthGeneratedInRuledSystemFlagEffect() { }

        public virtual IPersistableTextAppendable GetReportRow()
        {
            PrepConfig();
            // The config is prepared first; decimals are left out of the row.
            return GetReasonAmount(Config.Amount, allowDecimals: false);
        }

        /// <summary>Usage: multiplier += GetPercentageModifier()*multiplier</summary>
        /// <returns>E.g. to enhance by 100%, returns 1</returns>
        public float GetPercentageModifier()
        {
            // An Amount of 25 gives 0.25, so a multiplier of 2 becomes 2 + 0.25 × 2 = 2.5; an
            // Amount of -50 gives -0.5, which halves it.
            return Config.Amount / 100f;
        }

        #region Inner Classes

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            /// <summary>
            /// The template includes a {House} placeholder for the ruling house as well as the
            /// amount.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount)
                : base(configName, "<av>{Amount}%</av> to wealth generated in system ruled by {House}", reasonScript, amount)
            {
            }
        }
        #endregion // Inner Classes
    }
}
