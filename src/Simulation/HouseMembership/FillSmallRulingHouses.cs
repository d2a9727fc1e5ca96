/*
 * Keeps each ruling house from falling below a minimum size by creating adult members for it
 * before each turn. OnStart caches the house's children component and the core domain. The
 * pre-turn handler then loops, and on each pass it creates one character in the house and opens an
 * adoption update. That update names the current head as actor, makes the new member its
 * highest-importance target and records an emotion that holds the head solely responsible.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.HouseMembership
{
    [AttachOnEnable(typeof(House))]
    [DetachOnDisable]
    internal class FillSmallRulingHouses : HouseComponent, IPreTurnEventHandler
    {
        /// <summary>
        /// Absolute floor: a ruling house with fewer living members than this always gets more.
        /// </summary>
        private const int MinAbsMemberCount = 4;
        /// <summary>
        /// Relative floor: a house gets more members while (count + 1) / fair limit is at or below
        /// this ratio.
        /// </summary>
        private const float MinMemberCountAsRatioOfFairLimit = 0.35f;

        private HouseChildrenComponent HouseChildren;
        private Core.CoreDom CoreDom;

        public override void OnStart()
        {
            base.OnStart();
            HouseChildren = House.Get<HouseChildrenComponent>();
            CoreDom = Game.Domains.Get<Core.CoreDom>();
        }

        void IPreTurnEventHandler.PreTurnEvent()
        {
            if (House.IsRuling())
            {
                var fairHouseSize = HouseChildren.GetFairPopulationLimit();
                // Example: with a fair limit of 20 and 6 members, (6+1)/20 = 0.35, so one more
                // member is created; at 7 members, 8/20 = 0.4 and the loop ends. The division is
                // in float, so a fair limit of zero gives an infinite ratio and leaves only the
                // four-member floor. Each pass has to raise LivingMemberList.Count, or the loop
                // never ends.
                while (House.LivingMemberList.Count < MinAbsMemberCount ||
                       ((House.LivingMemberList.Count+1f) / fairHouseSize) <= MinMemberCountAsRatioOfFairLimit)
                {
                    var headCharacter = House.GetCurrentHead();
                    var adoptedCharacter = Game.Domains.Get<Core.CoreDom>().NodeChanges.CreateCharacter(
                        PersonalDom.AdultAge,
                        35,
                        null, 
                        null, 
                        null,
                        House);

                    var update = Game.Events.OpenUpdate("HouseMembership.AdoptMemberUpdate",
                        ContextWhileOpen.Normal);
                    update.SetLocation(House.HomeSystem);
                    update.AddRelatedCharacter(headCharacter, "Actor");
                    update.AddRelatedCharacter(adoptedCharacter, MinimumImportance.Highest, "TargetCharacter");
                    Game.Domains.Get<EmotionDom>().AddEventEmotion(update, "HouseMembership.AdoptedAsMemberEmotion", adoptedCharacter, ResponsibleParty.Solely(headCharacter));
                    Game.Events.CloseUpdate(update);

                }
            }
        }
    }
}
