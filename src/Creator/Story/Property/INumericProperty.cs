/*
 * A story node that reads a float from an object, exposes MinRange and MaxRange bounds for it, and
 * gives a script description.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Property
{
    [FilterSuffixInReadableNames("Property")]
    internal interface INumericProperty<in T> : IStoryNode
    {
        /// <summary>
        /// UsedImplicitly keeps the analyzer from reporting these bounds as unused when no code
        /// names them directly.
        /// </summary>
        [UsedImplicitly]
        float MinRange { get; }

        [UsedImplicitly]
        float MaxRange { get; }

        float GetValue(T obj);

        [NotNull]
        string GetDescriptionScript();
    }
}
