/*
 * Binds the generic PassedMatcher to Secret; its only code is a constructor passing null to the
 * base.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    [PublicAPI]
    internal class PassedSecretMatcher : PassedMatcher<Secret>
    {
        public PassedSecretMatcher() : base(null)
        {
        }
    }
}
