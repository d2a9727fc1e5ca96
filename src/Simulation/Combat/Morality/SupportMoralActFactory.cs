/*
 * Builds the moral acts, and through MoralityDom their outcomes, that a petitioned house head
 * would incur by supporting or refusing a fleet's combat plan. Support can earn a favour from the
 * fleet leader and brings crimes against the opposing heads, plus optional war-declaration crimes.
 * Refusal brings exactly one kind of act, chosen by master relations between the houses. Support
 * acts are grouped in conspiracy under the own fleet leader and refusal acts under the opposing
 * one. The Outcome methods then convert either list.
 */
using Telmetra.StarDynasties.Engine.Memory;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Morality
{
    /// <summary>
    /// Crime charged when a head refuses a call from its master's fleet. The base weight is -2, and
    /// both rules weigh -2 for a leader actor and -1 otherwise.
    /// </summary>
    internal class RefusedCallCrime : SimpleMoralActFactory
    {
        public RefusedCallCrime(Game game) : base(game, "Combat.IgnoreCallToArmsCrime", MoralActType.Crime, -2, new IMoralRuleFactory[]{
                new MoralRuleFactory(game, "Combat.ReplyToCallToArmsMoralRule", (a, t, d) => a.IsLeader() ? -2 : -1),
                new KinshipMoralRuleFactory(game, (a, t, d) => a.IsLeader() ? -2 : -1, 2)
            }){
        }
    }


    internal class SupportMoralActFactory : MoralActFactory
    {
        private readonly CoreDom CoreDom;
        private readonly WarDom WarDom;
        private readonly SupportRequest SupportRequest;

        private readonly RefusedCallCrime RefusedCallCrime;
        private readonly SimpleMoralActFactory RefusedVassalCrime;
        private readonly SimpleMoralActFactory SupportAgainstSupporterCrime;
        private readonly SimpleMoralActFactory SupportAgainstFleetLeaderCrime;

        public SupportMoralActFactory(Game game, SupportRequest supportRequest)
                : base(game){
            CoreDom = Game.Domains.Get<CoreDom>();
            WarDom = Game.Domains.Get<WarDom>();
            SupportRequest = supportRequest;
            RefusedCallCrime = new RefusedCallCrime(Game);
            // Unlike the other crimes, the weight here depends on whether the target (the fleet
            // leader left undefended) is a leader.
            RefusedVassalCrime = new SimpleMoralActFactory(Game, "Combat.RefusedToDefendVassalCrime", MoralActType.Crime, -2, new IMoralRuleFactory[]{
                new MoralRuleFactory(game, "Combat.DefendYourVassalsMoralRule", (a, t, d) => t.IsLeader() ? -2 : -1),
                new KinshipMoralRuleFactory(game, (a, t, d) => t.IsLeader() ? -2 : -1, 1)
            });
            // The leader rule applies only when the actor is a ruler whose direct or indirect
            // master is the target. Leader actors get -4 instead of -2.
            SupportAgainstSupporterCrime = new SimpleMoralActFactory(Game, "Combat.SupportAgainstSupporterCrime", MoralActType.Crime, -2, new IMoralRuleFactory[]{
                new MoralRuleFactory(game, "Politics.DoNotFightAgainstLeaderMoralRule", (a, t, d) => a.IsRuler() && CoreDom.Traversal.IsDirectOrIndirectMaster(t, a), (a, t, d) => a.IsLeader() ? -4 : -2),
                new KinshipMoralRuleFactory(game, (a, t, d) => a.IsLeader() ? -4 : -2, 2)
            });
            // Adds the reverse case, where the target is a ruler and the actor is its master. The
            // kinship weight reaches -4 only when both are leaders.
            SupportAgainstFleetLeaderCrime = new SimpleMoralActFactory(Game, "Combat.SupportAgainstFleetLeaderCrime", MoralActType.Crime, -2, new IMoralRuleFactory[]{
                new MoralRuleFactory(game, "Politics.DoNotFightAgainstLeaderMoralRule", (a, t, d) => a.IsRuler() && CoreDom.Traversal.IsDirectOrIndirectMaster(t, a), (a, t, d) => a.IsLeader() ? -4 : -2),
                new MoralRuleFactory(game, "Politics.DoNotFightAgainstRulerMoralRule", (a, t, d) => t.IsRuler() && CoreDom.Traversal.IsDirectOrIndirectMaster(a, t), (a, t, d) => t.IsLeader() ? -4 : -2),
                new KinshipMoralRuleFactory(game, (a, t, d) => a.IsLeader() && t.IsLeader() ? -4 : -2, 2)
            });
        }

        private static ILog Log = LogManager.GetLogger(typeof (SupportMoralActFactory));

        /// <summary>
        /// Same favour test as GetMoralActsIfSupport, but without crimes or grouping. A house whose
        /// master leads the fleet never earns a favour. On defence, a master of the fleet's leading
        /// house earns none unless it is also master of the opposing leading house.
        /// </summary>
        public IList<MoralAct> GetFavourOnlyOnSupport(Character currentPetitionedHead, CombatPlanForSide plan) {
            var creditor = currentPetitionedHead.House;
            var list = new List<MoralAct>();
            if (!CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeadingHouse, creditor)) {
                if (plan.IsAttacker || !CoreDom.Traversal.IsMaster(creditor, plan.Fleet.FleetLeadingHouse) || CoreDom.Traversal.IsMaster(creditor, plan.OpponentFleet.FleetLeadingHouse)) {
                    list.AddRange(plan.AssistNice.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
                }
            }
            return list;
        }

        /// <summary>
        /// The acts depend on a combat plan, so a plain actor and target give none.
        /// </summary>
        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary = null)
        {
            // Always returns an empty sequence, so callers must use the plan-based methods
            // instead.
            return MemoryHelper.EmptyList<MoralAct>();
        }

        public IList<MoralAct> GetMoralActsIfSupport(Character currentPetitionedHead, CombatPlanForSide plan, bool getFavour, bool getWarAsWell) {
            var creditor = currentPetitionedHead.House;
            var list = new List<MoralAct>();
            if (getFavour && !CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeadingHouse, creditor)) {
                if (plan.IsAttacker || !CoreDom.Traversal.IsMaster(creditor, plan.Fleet.FleetLeadingHouse) || CoreDom.Traversal.IsMaster(creditor, plan.OpponentFleet.FleetLeadingHouse)) {
                    list.AddRange(plan.AssistNice.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
                }
            }
            // Every opposing head except the opposing fleet leader gets the supporter crime. The
            // leader gets only the fleet-leader crime below, so no head is charged by both.
            foreach (var character in plan.OpponentFleet.MemberHouseList.Select(h => h.GetCurrentHead()).Where(c => c != plan.OpponentFleet.FleetLeader)) {
                list.AddRange(SupportAgainstSupporterCrime.GetMoralActs(currentPetitionedHead, character, null));
            }
            list.AddRange(SupportAgainstFleetLeaderCrime.GetMoralActs(currentPetitionedHead, plan.OpponentFleet.FleetLeader, null));
            if (getWarAsWell) {
                var petitionedHeadFaction = currentPetitionedHead.GetFaction();
                var factionEnumerable = SupportRequest.GetFactionsOnWhichActOfWar(currentPetitionedHead, plan);
                foreach (var faction in factionEnumerable) {
                    // War crimes are added only for factions not already at war with the head's
                    // faction and against which war can currently be declared.
                    if (!WarDom.AreAtWar(petitionedHeadFaction, faction) && WarDom.DeclareWar.CanDeclareWar(petitionedHeadFaction, faction, false)) {
                        list.AddRange(WarDom.DeclareWarCrime.GetMoralActs(petitionedHeadFaction, faction, plan.Fleet.FleetLeadingHouse.GetFaction(), null, false));
                    }
                }
            }
            MoralityDom.GroupInConspiracy(list, plan.Fleet.FleetLeader);
            return list;
        }

        /// <summary>
        /// Exactly one branch applies. A vassal refusing its master's fleet gets RefusedCallCrime.
        /// A defending master of the fleet's leading house that does not also master the attackers'
        /// house gets RefusedVassalCrime. Everyone else gets the plan's AssistNasty acts.
        /// </summary>
        public IList<MoralAct> GetMoralActsIfRefuse(Character currentPetitionedHead, CombatPlanForSide plan) {
            var list = new List<MoralAct>();
            if (CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeadingHouse, currentPetitionedHead.House)) {
                list.AddRange(RefusedCallCrime.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
            }
            else if (!plan.IsAttacker && CoreDom.Traversal.IsMaster(currentPetitionedHead.House, plan.Fleet.FleetLeadingHouse) && !CoreDom.Traversal.IsMaster(currentPetitionedHead.House, plan.OpponentFleet.FleetLeadingHouse)){
                list.AddRange(RefusedVassalCrime.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
            } else {
                list.AddRange(plan.AssistNasty.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
            }
            // Refusal acts are grouped under the opposing leader, mirroring support acts grouped
            // under the own fleet leader.
            MoralityDom.GroupInConspiracy(list, plan.OpponentFleet.FleetLeader);
            return list;
        }

        public IList<MoralActOutcome> GetOutcomesIfSupport(Character currentPetitionedHead, CombatPlanForSide plan, bool getFavour, bool getWarAsWell){
            return MoralityDom.GetOutcomes(GetMoralActsIfSupport(currentPetitionedHead, plan, getFavour, getWarAsWell));
        }

        public IList<MoralActOutcome> GetFavourOutcomesOnlyOnSupport(Character currentPetitionedHead, CombatPlanForSide plan){
            return MoralityDom.GetOutcomes(GetFavourOnlyOnSupport(currentPetitionedHead, plan));
        }

        public IList<MoralActOutcome> GetOutcomesIfRefuse(Character currentPetitionedHead, CombatPlanForSide plan){
            return MoralityDom.GetOutcomes(GetMoralActsIfRefuse(currentPetitionedHead, plan));
        }
    }
}
