/*
 * Extension checks for whether a character is an ambassador now, read from its house's sent set,
 * or was one at a given time, found by replaying its house's history. Both return false for a null
 * character or one without a house.
 */
namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
    using System.Linq;

    internal static class HouseDiplomacyExtensions
    {
        #region Methods

        public static bool IsAmbassador(this Character character)
        {
            return character != null && character.House != null && character.House.Get<HouseDiplomacy>().SentAmbassadors.Contains(character);
        }

        public static bool WasAmbassador(this Character character, WorldTime atTime)
        {
            if (character != null)
            {
                // The house is taken as it was at atTime, since the character's house may have
                // changed since then.
                House characterHouse = character.GetHouseAtTime(atTime);
                if (characterHouse != null)
                {
                    return characterHouse.Get<HouseDiplomacy>().GetSentAmbassadorsAtTime(atTime).Contains(character);
                }
            }

            return false;
        }

        #endregion Methods
    }
}
