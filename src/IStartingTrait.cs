/*
 * Selectable starting trait with a title, description, score and name, a mandatory-group flag, and
 * a pairwise compatibility test.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine
{
    public interface IStartingTrait
    {
        bool IsInMandatoryGroup { get; }

        LazyText Title { get; }
        LazyText Description { get; }
        int Score { get; }

        bool IsCompatible(IStartingTrait other);
        string Name { get; }
    }
}
