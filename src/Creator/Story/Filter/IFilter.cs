/*
 * A story node that tests a non-null object against a condition and can describe that condition as
 * script text.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    [FilterSuffixInReadableNames("Filter")]
    internal interface IFilter<in T> : IStoryNode
    {
        bool PassesFilter([NotNull] T obj);

        [NotNull]
        string GetDescriptionScript();
    }
}
