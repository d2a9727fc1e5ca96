using System;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    /// <summary>
    /// Pairs a character with the minimum importance at which its updates are visible.
    /// </summary>
    internal class CharacterByMinimumImportance : IPersistable
    {
        /// <summary>
        /// The character the updates are tied to.
        /// </summary>
        [PersistableProperty]
        public Character Character { get; private set; }

        /// <summary>
        /// The minimum importance required to see Character's updates.
        /// </summary>
        [PersistableProperty]
        public MinimumImportance MinimumImportance { get; private set; }

        public CharacterByMinimumImportance(Character character, MinimumImportance minImportance)
        {
            Character = character;
            MinimumImportance = minImportance;
        }

        /// <summary>
        /// Importance can only rise here: the stored value becomes the larger of the current and
        /// the given level.
        /// </summary>
        public void MaxThresholdWith(MinimumImportance maxVisibilityLevel)
        {
            MinimumImportance = (MinimumImportance)Math.Max((int)MinimumImportance, (int)maxVisibilityLevel);
        }
    }
}
