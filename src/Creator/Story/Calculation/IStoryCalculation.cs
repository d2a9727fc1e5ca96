/*
 * Story node that yields a float, tagged to drop the Calculation suffix from readable names.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation
{
    [FilterSuffixInReadableNames("Calculation")]
    interface IStoryCalculation : IStoryNode
    {
        float GetValue();
    }
}
