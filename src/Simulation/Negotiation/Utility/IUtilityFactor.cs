/*
 * One factor in a character's utility: a pure float value, plus a name appended to text for
 * display.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility
{
    internal interface IUtilityFactor
    {
        [Pure]
        float GetValue([NotNull] Character character);

        void AppendName([NotNull] Character character, [NotNull] LazyText text, [NotNull] TextContext context);
    }
}
