/*
 * Lets the player pick any faction under the politics rules, since IsValidCandidate accepts every
 * faction, and builds an enemy-count analysis for the game when constructed.
 */
using Telmetra.StarDynasties.Engine.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics
{
    class PoliticsPlayerFactionPicker : Simulation.Initialisation.IPlayerFactionPicker
    {
        FactionNumEnemiesAnalysis FactionNumEnemiesAnalysis;

        public PoliticsPlayerFactionPicker(Game game)
        {
            FactionNumEnemiesAnalysis = new FactionNumEnemiesAnalysis(game, "Actor");
        }

        /// <summary>
        /// Returns true without reading its argument, so no faction is ever rejected.
        /// </summary>
        public bool IsValidCandidate(Faction faction)
        {
            return true;
        }
    }
}
