/*
 * Declares an entity event for factions whose arguments carry the master faction and the other
 * faction of a merge, as readonly fields set once in the constructor.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Events
{
    [AttachOnEnable(typeof(Faction), false)]
    class FactionMergePostEvent : EntityEvent<FactionMergePostEventArgs>
    {
    }

    class FactionMergePostEventArgs
    {
        public readonly Faction MasterFaction;
        public readonly Faction OtherFaction;

        public FactionMergePostEventArgs(Faction masterFaction, Faction otherFaction)
        {
            this.MasterFaction = masterFaction;
            this.OtherFaction = otherFaction;
        }
    }
}
