/*
 * Write access to a star system's located characters, resident houses, ruling house, faction,
 * linked systems and step distances.
 */
namespace Telmetra.StarDynasties.Engine
{
    interface IStarSystemDataAccess
    {
        void AddLocatedCharacter(Character character);
        void RemoveLocatedCharacter(Character character);
        void AddResidentHouse(House house);
        void RemoveResidentHouse(House house);
        void SetRulingHouse(House rulingHouse);
        void SetFaction(Faction faction);
        void AddLinkedSystem(StarSystem linkedStarSystem);
        /// <summary>
        /// Distance is stored per target system as an integer step count.
        /// </summary>
        void SetStepDistance(StarSystem targetStarSystem, int stepDistance);
    }
}
