/*
 * Binds the generic ListMatcher to Secret; the parameterless constructor passes a null string and
 * a null second argument.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    [PublicAPI]
    internal class SecretListMatcher : ListMatcher<Secret>
    {
        public SecretListMatcher() : base((string)null, null)
        {
        }
    }
}
