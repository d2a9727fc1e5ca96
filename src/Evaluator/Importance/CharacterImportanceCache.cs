/*
 * Caches a character's importance level. The level is computed lazily through the game's
 * importance calculator on the first read and reused after that. The cache is marked stale when a
 * post-tick event arrives or the player-history heuristic is set, and the next read recomputes it.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    /// <summary>
    /// Experimental
    /// </summary>
    [AttachOnCreate(typeof(Character))]
    internal class CharacterImportanceCache : CharacterComponent, IPostTickEventHandler
    {
        private bool IsCacheValid;
        private ImportanceLevel CachedImportanceLevel;

        /// <summary>
        /// How notable the shared history with the player is, set by story effects.
        /// </summary>
        public float PlayerHistoryHeuristic { get; private set; }

        public void SetPlayerHistoryHeuristic(float playerHistoryHeuristic)
        {
            PlayerHistoryHeuristic = playerHistoryHeuristic;
            // Clearing the flag makes the next ImportanceLevel read recompute, instead of
            // returning a level computed before this change.
            IsCacheValid = false;
        }

        public ImportanceLevel ImportanceLevel
        {
            get
            {
                if (!IsCacheValid)
                {
                    RecalculateCache();
                }

                return CachedImportanceLevel;
            }
        }

        public void PostTickEvent()
        {
            // Clearing the flag rather than recomputing here defers the calculation until
            // ImportanceLevel is next read.
            IsCacheValid = false;
        }

        private void RecalculateCache()
        {
            CachedImportanceLevel = Game.Events.ImportanceCalculator.Calculate(Character, true);
            IsCacheValid = true;
        }
    }
}
