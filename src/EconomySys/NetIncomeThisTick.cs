/*
 * A calculation-tree node that returns the NetIncomeThisTick of the HouseEconomy on the house
 * stored under "Actor" in the context.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    internal class NetIncomeThisTick : CalculationNode
    {
        private EconomyDom Economy;

        public NetIncomeThisTick(Game game)
            : base("Net Income This Tick")
        {
            this.Economy = game.Domains.Get<EconomyDom>();
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            // Read anew on each evaluation; the value is whatever the house's latest economy tick
            // left.
            return context.GetHouse("Actor").Get<HouseEconomy>().NetIncomeThisTick;
        }
    }
}
