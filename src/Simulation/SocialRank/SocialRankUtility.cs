/*
 * Holds only the game passed to its constructor and has no other members.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SocialRank
{
    internal class SocialRankUtility
    {
        private readonly Game Game;

        public SocialRankUtility(Game game)
        {
            Game = game;
        }
    }
}
