/*
 * Sets up the per-character charging consideration for house heads. It passes a constant value of
 * 1, where the member variant passes a probability derived from a two-year mean time to happen.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI
{
    class ConsiderChargingSomeoneAsHead : ConsiderChargingEachCharacter
    {
        public ConsiderChargingSomeoneAsHead(Game game)
            : base(game, new ConstantValue(1))
        {
        }
    }
}
