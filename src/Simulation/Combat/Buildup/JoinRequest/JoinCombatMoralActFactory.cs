using Telmetra.StarDynasties.Engine.Memory;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.JoinRequest
{
    /// <summary>
    /// Builds the opinion acts that follow from joining or refusing. These are favour for
    /// accepting, crimes for refusing a duty or fighting against one's own hierarchy, and war
    /// declarations.
    /// </summary>
    internal class JoinCombatMoralActFactory : MoralActFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JoinCombatMoralActFactory));

        private readonly CoreDom CoreDom;
        private readonly WarDom WarDom;

        private readonly CombatJoinRequestManager JoinRequestManager;

        private readonly SimpleMoralActFactory AcceptFavour;
        private readonly RefusedCallCrime RefusedCallCrime;
        private readonly SimpleMoralActFactory RefusedVassalCrime;
        private readonly SimpleMoralActFactory SupportAgainstSupporterCrime;
        private readonly SimpleMoralActFactory SupportAgainstFleetLeaderCrime;
        
        public JoinCombatMoralActFactory(Game game, CombatJoinRequestManager joinRequestManager) : base(game)
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            WarDom = Game.Domains.Get<WarDom>();
            JoinRequestManager = joinRequestManager;
            AcceptFavour = new SimpleMoralActFactory(
                Game, 
                "Combat.AcceptFavour",
                MoralActType.Favour,
                new MoralRuleFactory(Game, "Combat.AcceptFavourMoralRule", 1)
            );
            RefusedCallCrime = new RefusedCallCrime(Game);
            RefusedVassalCrime = new SimpleMoralActFactory(
                Game,
                "Combat.RefusedToDefendVassalCrime",
                MoralActType.Crime,
                -2,
                new MoralRuleFactory(
                    game,
                    "Combat.DefendYourVassalsMoralRule",
                    (a, t, d) => t.IsLeader() ? -2 : -1
                ),
                new KinshipMoralRuleFactory(game, (a, t, d) => t.IsLeader() ? -2 : -1, 1)
            );
            SupportAgainstSupporterCrime = new SimpleMoralActFactory(
                Game,
                "Combat.SupportAgainstSupporterCrime",
                MoralActType.Crime,
                -2,
                new MoralRuleFactory(
                    Game,
                    "Politics.DoNotFightAgainstLeaderMoralRule",
                    (a, t, d) => a.IsRuler() && (CoreDom.Traversal.IsMaster(t, a) || (CoreDom.Traversal.IsDirectOrIndirectMaster(t, a) && !((CombatPlanForSide)d["Plan"]).Fleet.IsDirectMasterMember(a.House))),
                    (a, t, d) => a.IsLeader() ? -4 : -2
                ),
                new KinshipMoralRuleFactory(Game, (a, t, d) => a.IsLeader() && t.IsLeader() ? -4 : -2, 2)
            );
            SupportAgainstFleetLeaderCrime = new SimpleMoralActFactory(
                Game,
                "Combat.SupportAgainstFleetLeaderCrime",
                MoralActType.Crime,
                -2,
                new MoralRuleFactory(
                    Game,
                    "Politics.DoNotFightAgainstLeaderMoralRule",
                    (a, t, d) => a.IsRuler() && (CoreDom.Traversal.IsMaster(t, a) || (CoreDom.Traversal.IsDirectOrIndirectMaster(t, a) && !((CombatPlanForSide)d["Plan"]).Fleet.IsDirectMasterMember(a.House))),
                    (a, t, d) => a.IsLeader() ? -4 : -2
                ),
                new MoralRuleFactory(
                    Game,
                    "Politics.DoNotFightAgainstRulerMoralRule",
                    (a, t, d) => t.IsRuler() && (CoreDom.Traversal.IsMaster(a, t) || (CoreDom.Traversal.IsDirectOrIndirectMaster(a, t) && !((CombatPlanForSide)d["Plan"]).Fleet.IsDirectMasterMember(t.House))),
                    (a, t, d) => t.IsLeader() ? -4 : -2
                ),
                new KinshipMoralRuleFactory(Game, (a, t, d) => a.IsLeader() && t.IsLeader() ? -4 : -2, 2)
            );
        }


        //We should only get favour for supporting if:
        //  - it wasn't a call to arms
        //  - they are already a member
        //  - they decided to accept our request
        //if a call to arms, no favour for accepting either:
        //  were only there because it was their duty to follow, so no need to increase the rulers desire to appease them further

        public IList<MoralAct> GetFavourOnlyOnSupport(Character currentPetitionedHead, CombatPlanForSide plan)
        {
            var targetHouse = currentPetitionedHead.House;
            var moralActs = new List<MoralAct>();
            if (!CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeadingHouse, targetHouse))
            {
                // A vassal defending its master's fleet gets nothing, because that is its duty.
                // The exceptions are attacking, and the case where the house is also master of the
                // opposing side.
                if (plan.IsAttacker || !CoreDom.Traversal.IsMaster(targetHouse, plan.Fleet.FleetLeadingHouse)
                    || CoreDom.Traversal.IsMaster(targetHouse, plan.OpponentFleet.FleetLeadingHouse))
                    moralActs.AddRange(plan.AssistNice.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
            }
            return moralActs;
        }


        /// <summary>
        /// The acts depend on a combat plan, so a plain actor and target give none.
        /// </summary>
        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary = null)
        {
            return MemoryHelper.EmptyList<MoralAct>();
        }

        /// <summary>
        /// Puts together the favour acts, the crimes against each opposing member and the opposing
        /// leader, and, if asked for, the war declarations. All of them are grouped as a conspiracy
        /// with the fleet leader.
        /// </summary>
        public IList<MoralAct> GetMoralActsIfSupport(Character currentPetitionedHead, CombatPlanForSide plan, bool getFavour, bool getWarAsWell)
        {
            var targetHouse = currentPetitionedHead.House;
            var moralActs = new List<MoralAct>();
            // you only gain favour if member if you accept a supporting request
            if (getFavour)
            {
                // you only gain favour by accepting if it's not the master leading (aka a call to arms is being assumed)
                if (!plan.Fleet.IsDirectMasterMember(targetHouse))
                {
                    // plans by the master aren't "nice", they're obligations.
                    // also, you don't get favour from joining an enemy master's fleet because it is your duty
                    if (!CoreDom.Traversal.IsMaster(targetHouse, plan.Fleet.FleetLeadingHouse) ||
                        // PS. Obligations happen when you ARE the master, not when the fleet's master is your enemy's master
                        CoreDom.Traversal.IsMaster(targetHouse, plan.OpponentFleet.FleetLeadingHouse)
                        // exception is attacking
                        || plan.IsAttacker)
                    {
                        moralActs.AddRange(AcceptFavour.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
                    }

                }
            }

            // each member online decreases your relation
            using (var parameterDictionary = PooledDictionary<string, object>.Get())
            {
                // Both crime factories read "Plan" from this dictionary inside their rules, so it
                // has to be set before the acts are built.
                parameterDictionary["Plan"] = plan;
                // The opposing fleet leader is left out here, because the fleet-leader crime below
                // covers it on its own.
                foreach (var enemyMemberHead in plan.OpponentFleet.MemberHouseList.Select(h => h.GetCurrentHead())
                    .Where(c => c != plan.OpponentFleet.FleetLeader))
                {
                    moralActs.AddRange(SupportAgainstSupporterCrime.GetMoralActs(
                        currentPetitionedHead,
                        enemyMemberHead,
                        parameterDictionary
                    ));
                }
                // your faction leader decrease your relation with the opponent fleet leader,
                // because you are showing support for their leader
                moralActs.AddRange(SupportAgainstFleetLeaderCrime.GetMoralActs(
                    currentPetitionedHead,
                    plan.OpponentFleet.FleetLeader,
                    parameterDictionary
                ));
            }

            if (getWarAsWell)
            {
                // you're supporting this range or fleet leader, so you'll go to war against anyone they're at war with
                var currentFaction = currentPetitionedHead.GetFaction();
                foreach (var faction in JoinRequestManager.GetFactionsOnWhichActOfWar(currentPetitionedHead, plan))
                {
                    // Factions already at war with this one, and ones that cannot be declared on,
                    // are skipped. The declaration is credited to the requesting fleet's faction.
                    if (!WarDom.AreAtWar(currentFaction, faction) && WarDom.DeclareWar.CanDeclareWar(currentFaction, faction))
                    {
                        moralActs.AddRange(WarDom.DeclareWarCrime.GetMoralActs(
                            currentFaction,
                            faction,
                            plan.Fleet.FleetLeadingHouse.GetFaction(),
                            null
                        ));
                    }
                }
            }
            MoralityDom.GroupInConspiracy(moralActs, plan.Fleet.FleetLeader);
            return moralActs;
        }

        /// <summary>
        /// Returns the acts for a refusal. A direct master member refuses its master's call. A
        /// vassal defending its master, when that master is not on the other side, commits the
        /// vassal crime. Everyone else gets the ordinary assist-refusal acts. All of them are
        /// grouped with the opposing fleet leader.
        /// </summary>
        public IList<MoralAct> GetMoralActsIfRefuse(Character currentPetitionedHead, CombatPlanForSide plan)
        {
            var moralActs = new List<MoralAct>();
            //only decrease your master's opinion of you if they are directly asked for help (1 leveled...)
            if (plan.Fleet.IsDirectMasterMember(currentPetitionedHead.House))
            {
                moralActs.AddRange(
                    RefusedCallCrime.GetMoralActs(currentPetitionedHead, CoreDom.Traversal.GetMaster(currentPetitionedHead), null)
                );
            }
            else
            {
                // If vassals refuse to support (and are obliged to do so),
                // they can lose relation, but I think it would be not nice for the war supporter 
                // if they get penalized for refusing 
                if (!plan.IsAttacker
                    && CoreDom.Traversal.IsMaster(currentPetitionedHead.House, plan.Fleet.FleetLeadingHouse)
                    && !CoreDom.Traversal.IsMaster(currentPetitionedHead.House, plan.OpponentFleet.FleetLeadingHouse))
                {
                    moralActs.AddRange(RefusedVassalCrime.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
                }
                else
                {
                    moralActs.AddRange(plan.AssistNasty.GetMoralActs(currentPetitionedHead, plan.Fleet.FleetLeader, null));
                }
            }
            MoralityDom.GroupInConspiracy(moralActs, plan.OpponentFleet.FleetLeader);
            return moralActs;
        }

        public IList<MoralActOutcome> GetOutcomesIfSupport(Character currentPetitionedHead, CombatPlanForSide plan, bool getFavour, bool getWarAsWell)
        {
            return MoralityDom.GetOutcomes(GetMoralActsIfSupport(currentPetitionedHead, plan, getFavour, getWarAsWell));
        }

        public IList<MoralActOutcome> GetFavourOutcomesOnlyOnSupport(Character currentPetitionedHead, CombatPlanForSide plan)
        {
            return MoralityDom.GetOutcomes(GetFavourOnlyOnSupport(currentPetitionedHead, plan));
        }

        public IList<MoralActOutcome> GetOutcomesIfRefuse(Character currentPetitionedHead, CombatPlanForSide plan)
        {
            return MoralityDom.GetOutcomes(GetMoralActsIfRefuse(currentPetitionedHead, plan));
        }
    }
}
