/*
 * Sets up the per-character charging consideration for house members and wraps it in a
 * ProbabilityNode. The weight is a probability built from a mean time to happen, unlike the
 * constant 1 used for heads.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI
{
    class ConsiderChargingSomeoneAsMember : ProbabilityNode
    {
        /// <summary>
        /// TimeDom.YearsToTicks(2) turns two years into ticks before ProbFromMTTH derives the
        /// probability from that mean time.
        /// </summary>
        public ConsiderChargingSomeoneAsMember(Game game)
            : base(game, new ConsiderChargingEachCharacter(game, new Heuristics.ProbFromMTTH(TimeDom.YearsToTicks(2))))
        {
        }
    }
}
