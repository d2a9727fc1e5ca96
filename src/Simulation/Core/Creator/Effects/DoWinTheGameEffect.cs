using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Effects
{
    internal class DoWinTheGameEffect : StoryNodeEffect
    {
        /// <summary>
        /// Opens the victory decision at once and takes no part of the update or decision into
        /// account.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            Game.Galaxy.Get<VictoryTracker>().WinTheGame();
        }

        public override string GetDescriptionScript()
        {
            return Parameters.GetString("Prediction.Effect.DoWinTheGame", true, null);
        }
    }
}
