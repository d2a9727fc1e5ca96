/*
 * Clears the source character reference when a FromOpinionFlagEffect is released, after the base
 * release has cleared its game and entity, so a reused instance keeps none of them.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    /// <summary>
    /// Gives an opinion towards the targetCharacter
    /// </summary>
    internal partial class FromOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig>
    {
        protected override void OnRelease()
        {
            base.OnRelease();

            SourceCharacter = null;
        }
    }
}
