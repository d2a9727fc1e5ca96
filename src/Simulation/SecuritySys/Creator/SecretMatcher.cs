/*
 * Matcher for secrets in story scripts; all behaviour comes from Matcher.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    internal class SecretMatcher : Matcher<Secret>
    {
        public SecretMatcher() : base(null,
                                      null)
        {
        }
    }
}
