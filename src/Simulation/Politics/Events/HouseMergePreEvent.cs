/*
 * Declares an entity event for houses whose arguments carry the master and other house of a merge,
 * as readonly fields set once in the constructor.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Events
{
    [AttachOnEnable(typeof(House), false)]
    class HouseMergePreEvent : EntityEvent<HouseMergePreEventArgs>
    {
    }

    class HouseMergePreEventArgs
    {
        public readonly House MasterHouse;
        public readonly House OtherHouse;

        public HouseMergePreEventArgs(House masterHouse, House otherHouse)
        {
            this.MasterHouse = masterHouse;
            this.OtherHouse = otherHouse;
        }
    }
}
