/*
 * Tests, without side effects, whether a character has a motive to eliminate a target character.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI
{
    internal interface IEliminationMotiveTester
    {
        [Pure]
        bool HasEliminationMotive([NotNull] Character character, [NotNull] Character targetCharacter);
    }
}
