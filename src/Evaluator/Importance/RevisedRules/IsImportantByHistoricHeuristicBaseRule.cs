/*
 * Importance rule driven by the galaxy-wide thresholds in GalaxyImportanceCache. A character
 * qualifies when its PlayerHistoryHeuristic is strictly above HighThreshold. It is Highest when
 * also strictly above HighestThreshold, otherwise High. With the floor thresholds 0.6 and 0.3, a
 * heuristic of 0.5 gives High and 0.7 gives Highest.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsImportantByHistoricHeuristicBaseRule : IImportanceBase
    {
        private readonly Game Game;
        public IsImportantByHistoricHeuristicBaseRule(Game game)
        {
            Game = game;
        }

        public bool IsApplicable(Character character)
        {
            var galaxyImportanceCache = Game.Galaxy.Get<GalaxyImportanceCache>();
            var characterImportanceCache = character.Get<CharacterImportanceCache>();
            // If either cache is missing, the rule is not applicable. GetImportance and
            // AppendReason depend on this, since both read the caches without checks.
            return galaxyImportanceCache != null && characterImportanceCache != null
                && characterImportanceCache.PlayerHistoryHeuristic > galaxyImportanceCache.HighThreshold;
        }

        public ImportanceLevel GetImportance(Character character)
        {
            var galaxyImportanceCache = Game.Galaxy.Get<GalaxyImportanceCache>();
            return character.Get<CharacterImportanceCache>().PlayerHistoryHeuristic > galaxyImportanceCache.HighestThreshold
                        ? ImportanceLevel.Highest
                        : ImportanceLevel.High;
        }

        public void AppendReason(LazyText text, Character character)
        {
            var galaxyImportanceCache = Game.Galaxy.Get<GalaxyImportanceCache>();
            // Uses the same comparison as GetImportance, so the reason text matches the level
            // returned for the same state.
            if (character.Get<CharacterImportanceCache>().PlayerHistoryHeuristic > galaxyImportanceCache.HighestThreshold)
            {
                text.Append(Parameters.GetString("ImportanceRule.IsImportantByHistoricHeuristic.Highest"));
            }
            else
            {
                text.Append(Parameters.GetString("ImportanceRule.IsImportantByHistoricHeuristic.High"));
            }
            return;
        }
    }
}
