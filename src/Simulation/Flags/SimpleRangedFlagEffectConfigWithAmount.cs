/*
 * Config for a flag effect with an amount that also carries an integer range. Populate adds that
 * range to the text dictionary under "Range", so text built from the dictionary can use it
 * alongside the base entries.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    public class SimpleRangedFlagEffectConfigWithAmount : SimpleFlagEffectConfigWithAmount, ISimpleRangedFlagEffectConfig
    {
        public int Range { get; private set; }

        public SimpleRangedFlagEffectConfigWithAmount(string configName, string flagScript, string reasonScript, float amount, int range)
            : base(configName, flagScript, reasonScript, amount)
        {
            Range = range;
        }

        public SimpleRangedFlagEffectConfigWithAmount(string configName, string flagScript, string shortFlagScript, string reasonScript, float amount, int range)
            : base(configName, flagScript, shortFlagScript, reasonScript, amount)
        {
            Range = range;
        }

        public override void Populate(Dictionary<string, object> textDictionary)
        {
            // Base entries are added first.
            base.Populate(textDictionary);
            // The indexer overwrites any "Range" entry the base may have set, so this value wins.
            textDictionary["Range"] = Range;
        }
    }
}
