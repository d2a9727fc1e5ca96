/*
 * Contributes its expenses by appending them to a list the caller supplies.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components
{
    internal interface IExpenseTracker
    {
        void AppendExpenses(IList<IExpense> expenseList);
    }
}
