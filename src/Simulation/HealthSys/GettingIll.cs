/*
 * Stores the game it is constructed with in a read-only field; the class has no other members.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys
{
    internal class GettingIll
    {
        private readonly Game Game;

        public GettingIll(Game game)
        {
            Game = game;
        }
    }
}
