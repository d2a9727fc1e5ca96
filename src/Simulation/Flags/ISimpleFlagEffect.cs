/*
 * Flag effect that can give a short, lazily built description.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal interface ISimpleFlagEffect : IFlagEffect
    {
        LazyText GetShortDescription();
    }
}
