/*
 * Declares an entity event for houses whose arguments carry the master house and the other house
 * of a merge, as readonly fields set once in the constructor.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Events
{
    [AttachOnEnable(typeof(House), false)]
    class HouseMergePostEvent : EntityEvent<HouseMergePostEventArgs>
    {
    }

    class HouseMergePostEventArgs
    {
        public readonly House MasterHouse;
        public readonly House OtherHouse;

        public HouseMergePostEventArgs(House masterHouse, House otherHouse)
        {
            this.MasterHouse = masterHouse;
            this.OtherHouse = otherHouse;
        }
    }
}
