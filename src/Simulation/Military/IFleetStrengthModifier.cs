/*
 * A persistable, text-appendable fleet strength modifier with a float bonus and a description that
 * may be null.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    internal interface IFleetStrengthModifier : ITextAppendable, IPersistable
    {
        [PublicAPI]
        float Bonus { get; }

        [CanBeNull]
        LazyText Description { get; }
    }
}
