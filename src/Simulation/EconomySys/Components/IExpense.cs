/*
 * Expense with a float amount that can append itself as persistable text.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components
{
    internal interface IExpense : IPersistableTextAppendable
    {
        float Amount { get; }
    }
}
