/*
 * Stores and reads an initial opinion intensity per character; the getter can return null, so
 * callers must handle a missing value.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.OpinionSys
{
    internal interface IOpinionDataAccess
    {
        void SetInitialIntensity([NotNull] Character character, float initialIntensity);

        [Pure]
        float? GetInitialIntensity([NotNull] Character character);
    }
}
