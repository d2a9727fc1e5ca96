/*
 * Story effect that marks a linked character as historically important to the player by writing a
 * player-history heuristic into that character's importance cache. Do reads the character link and
 * the enum selector, then derives the heuristic from the galaxy-wide High and Highest thresholds
 * so that the chosen level lands inside the matching band.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    internal class SetCharacterImportanceHistoricalEffect : StoryNodeEffect
    {
        [Obfuscation(Exclude = true)]
        internal enum HistoricalImportance
        {
            Highest,
            High,
            None
        }
        private readonly Link<Character> CharacterLink;
        private readonly StoryEnumSelectionNode<HistoricalImportance> HistoricalImportanceSelector;

        public SetCharacterImportanceHistoricalEffect()
            : base(null, null)
        {
            HelpInfo = "Tags a character as being High or Highest important to the player for \r\n" +
                "'historical' reasons. Note that this will gradually decay over time.";

            AddFixedChild(CharacterLink = new Link<Character>());
            AddFixedChild(HistoricalImportanceSelector = new StoryEnumSelectionNode<HistoricalImportance>());
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = CharacterLink.Get();
            GalaxyImportanceCache galaxyImportance = Game.Galaxy.Get<GalaxyImportanceCache>();
            CharacterImportanceCache characterImportance = character == null ? null : character.Get<CharacterImportanceCache>();
            // When the character link is unset or either cache is missing, nothing is written and
            // the effect does nothing.
            if ((galaxyImportance != null) && (characterImportance != null))
            {
                switch (HistoricalImportanceSelector.GetSelectedItem())
                {
                    case HistoricalImportance.None:
                        // Zero clears the character's historical contribution.
                        characterImportance.SetPlayerHistoryHeuristic(0.0f);
                        break;
                    case HistoricalImportance.High:
                        // This is the midpoint between the two thresholds. With High 10 and
                        // Highest 20 the heuristic becomes 15, which is inside the High band.
                        characterImportance.SetPlayerHistoryHeuristic((galaxyImportance.HighThreshold + galaxyImportance.HighestThreshold) * 0.5f);
                        break;
                    case HistoricalImportance.Highest:
                        // This places the value half a band width above Highest. With High 10 and
                        // Highest 20 it becomes 20 + (20 - 10) * 0.5 = 25.
                        characterImportance.SetPlayerHistoryHeuristic(galaxyImportance.HighestThreshold + ((galaxyImportance.HighestThreshold - galaxyImportance.HighThreshold) * 0.5f));
                        break;
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // This effect produces no prediction text.
            return null;
        }
    }
}
