/*
 * Gives each house a component that, before every turn, lets the head of a qualifying AI house
 * invite the known characters who belong to other houses. OnStart caches the membership domain and
 * the house's children component, and PreTurnEvent depends on both, so OnStart has to run first.
 * Ask performs the eligibility and acceptance checks itself, so each outsider is simply passed to
 * it.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.HouseMembership.AskToJoin
{
    [AttachOnEnable(typeof(House), false)]
    [Telmetra.StarDynasties.Engine.DomainComponentModel.DetachOnDisable(true)]
    internal class AskToJoinTrigger : HouseComponent, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        private HouseMembershipDom HouseMembershipDom;
        private HouseChildrenComponent HouseChildren;
        public override void OnStart()
        {
            base.OnStart();
            HouseMembershipDom = Game.Domains.Get<HouseMembershipDom>();

            HouseChildren = House.Get<HouseChildrenComponent>();
        }

        public void PreTurnEvent()
        {
            // Runs only once the tutorial lock is open, for non-player ruling houses whose pop
            // comfort is at least Good.
            if (Game.TutorialStateManager.IsUnlocked(TutorialLock.JoinHouseAI) &&
                House.IsRuling() &&
                !House.IsPlayerHouse() &&
                HouseChildren.GetPopComfort() >= HouseChildrenComponent.HousePopulationComfort.Good)
            {
                // Only a legal head sends invitations; if the head is not legal, nothing happens
                // this turn.
                var currentHead = House.GetCurrentHead();
                if (currentHead.IsLegal())
                    for (int i = 0; i < currentHead.KnownCharacterList.Count; i++)
                        if (currentHead.KnownCharacterList[i].House != House)
                            HouseMembershipDom.AskToJoin.Ask(currentHead, currentHead.KnownCharacterList[i]);
            }
        }
    }
}
