/*
 * Node of a calculation tree that computes a float from a string-keyed context. It also exposes
 * its adjustable parameters, its child nodes and a LazyText name.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree
{
    public interface ICalculationNode
    {
        LazyText GetName(Dictionary<string, object> context);
        float GetValue(Dictionary<string, object> context);
        IEnumerable<ICalculationParam> Params { get; }
        IEnumerable<ICalculationNode> GetChildren();
    }
}
