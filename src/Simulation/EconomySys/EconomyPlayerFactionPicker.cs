/*
 * Player-faction picker for the economy that fetches the economy domain from the game at
 * construction and accepts every faction as a valid player candidate.
 */
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys {
    internal class EconomyPlayerFactionPicker : IPlayerFactionPicker {
        private readonly Engine.Game Game;
        private readonly EconomyDom EconomyDom;

        public EconomyPlayerFactionPicker(Engine.Game game) {
            Game = game;
            EconomyDom = game.Domains.Get<EconomyDom>();
        }

        public bool IsValidCandidate(Faction faction) {
            return true;
        }
    }
}
