/*
 * A tactic effect that has a type and can describe itself as text, both in context and, through
 * AppendOutOfContextTo, out of it.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
    public interface ITacticEffect : ITextAppendable
    {
        TacticEffectType EffectType { get; }

        [PublicAPI]
        void AppendOutOfContextTo([NotNull] LazyText text, [NotNull] TextContext context);
    }
}
