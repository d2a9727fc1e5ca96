/*
 * Pairs a persisted character with an optional contact level. The level can only be raised toward
 * the highest value offered, and a missing value never lowers it.
 */
using System;

using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Relationships.Contact
{
    internal class CharacterByContactLevel : IPersistable
    {
        #region Properties
        [PersistableProperty]
        public Character Character { get; private set; }

        [PersistableProperty]
        public ContactLevel? ContactLevel { get; private set; }
        #endregion

        #region Initialization
        public CharacterByContactLevel(Character character, ContactLevel? contactLevel)
        {
            Character = character;
            ContactLevel = contactLevel;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A null argument leaves the level unchanged. A null current level adopts the argument.
        /// Otherwise the level becomes the larger one when compared as ints: for example, current 2
        /// and argument 1 keeps 2.
        /// </summary>
        public void MaxContactLevelWith(ContactLevel? maxContactLevel)
        {
            if (!maxContactLevel.HasValue)
                return;
            if (!ContactLevel.HasValue)
            {
                ContactLevel = maxContactLevel;
                return;
            }

            ContactLevel = (ContactLevel)Math.Max(
                (int)ContactLevel.Value,
                (int)maxContactLevel.Value);
        }
        #endregion
    }
}
