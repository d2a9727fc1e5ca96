/*
 * Holds the fixed approval amount and description script of an opinion flag effect. The
 * parameterless constructor, required by OpinionFlagEffect's new() constraint, leaves 0 and null.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    internal class OpinionFlagEffectConfig
    {
        public readonly float Amount;
        public readonly string DescriptionScript;

        public OpinionFlagEffectConfig()
        {
        }

        public OpinionFlagEffectConfig(float amount, string descriptionScript)
        {
            Amount = amount;
            DescriptionScript = descriptionScript;
        }
    }
}
