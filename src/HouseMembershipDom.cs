/*
 * Domain that owns the ask-to-join-house logic.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.HouseMembership.AskToJoin;

namespace Telmetra.StarDynasties.Engine
{
    class HouseMembershipDom : Domain
    {
        public AskToJoinHouse AskToJoin { get; private set; }

        public override void Awake()
        {
            base.Awake();
            // AskToJoin stays null until Awake runs after base setup.
            AskToJoin = new AskToJoinHouse(Game);
        }
    }
}
