using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ScheduleSys;
using Telmetra.StarDynasties.Engine.Schedules;
using Telmetra.StarDynasties.Engine.Schedules.Fulfillments;
using Telmetra.StarDynasties.Engine.Schedules.Fulfillments.Subfulfillments;
using Telmetra.StarDynasties.Engine.Evaluator.Cause;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys
{
    /// <summary>
    /// Holds only the game reference. It defines no illness behaviour of its own.
    /// </summary>
    internal class GettingIll
    {
        private readonly Game Game;

        public GettingIll(Game game)
        {
            Game = game;
        }
    }
}
