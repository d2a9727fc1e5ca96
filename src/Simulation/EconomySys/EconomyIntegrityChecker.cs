/*
 * Integrity checker for the economy that keeps the game it was built with; its check adds no
 * entries to the report it is given.
 */
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys {
    internal class EconomyIntegrityChecker : IIntegrityChecker {
        private readonly Engine.Game Game;

        public EconomyIntegrityChecker(Engine.Game game) {
            Game = game;
        }

        void IIntegrityChecker.IntegrityCheck(IntegrityReport report) {
        }
    }
}
