/*
 * A persistable, text-appendable factor contributing an integer value to combat buildup decision
 * logic.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    internal interface IDecisionLogicFactor : ITextAppendable, IPersistable
    {
        int Value { get; }
    }
}
