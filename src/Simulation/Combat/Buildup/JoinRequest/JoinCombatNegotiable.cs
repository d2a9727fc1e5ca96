/*
 * A pooled request negotiable that asks a house to support a fleet in a pending combat described
 * by a per-side plan; the request is set up between the house's current head and the plan's fleet
 * leader. Get fills a pooled instance, Initialize(Game) resolves the domains it uses, and
 * OnRelease clears every reference so a reused instance keeps no stale state. Accepting or
 * refusing hands the buildup, plan and house to the non-vassal join request logic. Moral acts and
 * utility factors come from the combat moral act factory and the domain factors, and a surprise
 * attack changes both compatibility and update visibility.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.JoinRequest
{
    internal class JoinCombatNegotiable : Negotiable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(JoinCombatNegotiable));

        /// <summary>
        /// Resolved in Initialize and set back to null in OnRelease, so they are null until
        /// Initialize has run on this instance.
        /// </summary>
        private CoreDom CoreDom;
        private CombatDom CombatDom;
        private RelationshipsDom RelationshipsDom;
        
        /// <summary>
        /// Set by Get together with Plan and House; all three are needed by Accepted and Refused to
        /// route the answer.
        /// </summary>
        private CombatBuildupController Buildup;

        private CombatPlanForSide Plan;
        private House House;

        public static JoinCombatNegotiable Get(Game game, CombatBuildupController buildup, CombatPlanForSide plan, House house)
        {
            // The constructor is protected, so the pool creates new instances through this factory
            // lambda.
            var instance = DisposablePooledObject.Get<JoinCombatNegotiable>(() =>
            {
                return new JoinCombatNegotiable();
            }, 128);

            // The request uses the support-in-combat text key and runs between the house's current
            // head and the plan's fleet leader.
            instance.InitializeNegotiable(game, "Politics.SupportInCombatNegotiable", house.GetCurrentHead(), plan.Fleet.FleetLeader, NegotiableType.Request);

            instance.Buildup = buildup;
            instance.Plan = plan;
            instance.House = house;

            // Fixed when the request is created from the fleet's location; it is persisted and is
            // part of equality and hashing.
            instance.StarSystem = plan.Fleet.Location;

            instance.ActorVisibility = MinimumImportance.High;
            instance.TargetVisibility = MinimumImportance.Highest;

            return instance;
        }

        [PersistableProperty]
        public StarSystem StarSystem { get; private set; }

        public override bool ShowRefusedUpdate { get { return false; } }

        public override bool IsFavourIfOutrightAccept
        {
            get
            {
                // Favour is owed only if the house is not a direct master member of the fleet, and
                // it is either not master of the fleet's leading house, master of the opponent's
                // leading house, or the plan is the attacker. Example: a liege asked to defend its
                // own vassal's fleet against an unrelated attacker gets false, since it is master
                // of the leading house, not of the opponent, and the plan is defending.
                return !Plan.Fleet.IsDirectMasterMember(House) && (!CoreDom.Traversal.IsMaster(this.House, Plan.Fleet.FleetLeadingHouse) || CoreDom.Traversal.IsMaster(this.House, Plan.OpponentFleet.FleetLeadingHouse) || Plan.IsAttacker);
            }
        }

        public override int FavourStrength
        {
            get
            {
                return 1;
            }
        }

        protected JoinCombatNegotiable() { }

        public override bool Equals(object obj)
        {
            // Two requests match only when base equality holds and both target the same star
            // system.
            return base.Equals(obj) && ((JoinCombatNegotiable)obj).StarSystem == StarSystem;
        }

        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();

            // After OnRelease StarSystem is null, so only the base hash is used.
            if (StarSystem != null)
            {
                // Mixes in the star system with a multiply-and-add step so that requests differing
                // only by system hash differently.
                hashCode = (hashCode * 23) + StarSystem.GetHashCode();
            }

            return hashCode;
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);

            CoreDom = this.Game.Domains.Get<CoreDom>();
            CombatDom = this.Game.Domains.Get<CombatDom>();
            RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            CoreDom = null;
            CombatDom = null;
            RelationshipsDom = null;

            this.Buildup = null;
            this.Plan = null;
            this.House = null;

            this.StarSystem = null;
        }

        protected override void PopulateTextGenerationDictionary(Dictionary<string, object> textDictionary)
        {
            base.PopulateTextGenerationDictionary(textDictionary);

            textDictionary["StarSystem"] = StarSystem;
        }

        public override bool IsCompatibleExt(Negotiable other)
        {
            //Radical change, if we are the attacker and we have surprise
            if (Plan.IsAttacker && Plan.HasSurprise)
            {
                // For a surprise attack, the request may stand alone or be paired only with a
                // money gift; every other negotiable is rejected.
                return other == null || other is GiveMoneyNegotiable;
            }
            
            //Sanity
            if (other is SurrenderFactionNegotiable || other is ChangeFactionAllegianceNegotiable)
            {
                return false;
            }
            
            //Don't do it if we do deals with a system near our own... (we are now fighting for it)
            var asRevisedGive = other as RevisedGiveSystemNegotiable;
            // A revised system handover near the contested system is rejected, because that area
            // is the one being fought over.
            if (asRevisedGive != null && asRevisedGive.StarSystem.Get<StarProximity>().IsNearbyTo(StarSystem))
            {
                return false;
            }

            return true;
        }

        public override void ExtendResponseDecisionUpdate(EventUpdate update)
        {
            // The plan update is applied first and its description is then cleared, so that only
            // the join-specific lines below make up the text.
            CombatDom.SetPlanUpdate(update, Plan, MinimumImportance.Medium, true, true);

            update.ClearDescription();

            update.SetParameter("FleetStrength", Plan.Fleet.CalculateRelevantStrength(House.HomeSystem));

            // Chooses the wording depending on whether the house can still be added as a full
            // participant or only as a late one.
            if (Plan.Fleet.CanAddAsParticipant(House))
            {
                update.AddDescription("!Combat.JoinDecision.Participant");
            }
            else
            {
                update.AddDescription("!Combat.JoinDecision.LateParticipant");
            }

            // Only adds the vassal line when some subject of the house could join along with it.
            var accessibleStrength = CalculateAccessibleVassalStrength();

            if (accessibleStrength != FleetStrength.Zero)
            {
                update.AddDescription("!Combat.JoinDecision.VassalsInRange");
                update.SetParameter("VassalStrength", accessibleStrength);
            }

            // Adds a second line for subjects that are in range but cannot be brought in along
            // with the house.
            var notAccessibleStrength = CalculateInRangeNoAccessVassalStrength();

            if (notAccessibleStrength != FleetStrength.Zero)
            {
                update.AddDescription("!Combat.JoinDecision.LateParticipantVassals");
                update.SetParameter("LateVassalStrength", notAccessibleStrength);
            }

            // Two line breaks separate the strength details from the plan's own request text.
            update.AddDescription("!General.NewLine");
            update.AddDescription("!General.NewLine");
            update.AddDescription("!" + Plan.AskForSupportTextKey);
        }

        public override IList<MoralAct> AppendAcceptFavourMoralActs(IList<MoralAct> moralActList)
        {
            // Favour-only moral acts for the actor, added to the caller's list, which is returned
            // for chaining.
            foreach (MoralAct act in CombatDom.RevisedCombatBuildup.JoinRequest.JoinCombatMoralActFactory.GetFavourOnlyOnSupport(Actor, Plan))
            {
                moralActList.Add(act);
            }

            return moralActList;
        }

        public override IList<MoralAct> AppendAcceptMoralActs(Character character, IList<MoralAct> moralActList)
        {
            // Only the actor's acceptance carries moral acts; any other character gets the list
            // back unchanged.
            if (character == Actor)
            {
                foreach (MoralAct act in CombatDom.RevisedCombatBuildup.JoinRequest.JoinCombatMoralActFactory.GetMoralActsIfSupport(Actor, Plan, false, true))
                {
                    moralActList.Add(act);
                }
            }
            
            return moralActList;
        }

        public override IList<MoralAct> AppendRefuseMoralActs(Character character, IList<MoralAct> moralActList)
        {
            if (character == Actor)
            {
                foreach (MoralAct act in CombatDom.RevisedCombatBuildup.JoinRequest.JoinCombatMoralActFactory.GetMoralActsIfRefuse(Actor, Plan))
                {
                    moralActList.Add(act);
                }
            }
            
            return moralActList;
        }

        public override void ExtendAccepted(EventUpdate update)
        {
            //Radical stuff
            if (Plan.IsAttacker && Plan.HasSurprise)
            {
                // A surprise attack keeps its accepted update hidden; otherwise the opposing fleet
                // leader is linked at the highest importance.
                update.IsHidden = true;
            }
            else
            {
                update.AddRelatedCharacter(Plan.OpponentFleet.FleetLeader, MinimumImportance.Highest);
            }

            //Higher level abstraction
            update.Abstraction = StoryAbstraction.LeakyDependent;
        }

        public override void ExtendRefused(EventUpdate update)
        {
            //Attacker stuff, hide it
            if (Plan.IsAttacker && Plan.HasSurprise)
            {
                update.IsHidden = true;
            }
        }

        public override void Accepted(GiveContext context)
        {
            // All consequences of accepting live in the non-vassal join request logic; this class
            // only passes along its stored buildup, plan and house.
            CombatDom.RevisedCombatBuildup.JoinRequest.NonVassalCombatJoinRequest.AcceptAsk(Buildup, Plan, House, context);
        }

        public override void Refused()
        {
            CombatDom.RevisedCombatBuildup.JoinRequest.NonVassalCombatJoinRequest.RefuseAsk(Buildup, Plan, House);
        }

        public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // The target weighs the support itself for the actor's house; any other character
            // weighs vassal fatigue, the moral acts of supporting and its relationship with the
            // target.
            if (character == TargetCharacter)
            {
                CombatDom.SupportedInCombatUtilityFactor.AddToForSupportedCharacter(factorList, Plan, Actor.House);
            }
            else
            {
                factorList.Add(CombatDom.VassalCombatFatigueUtilityFactor);
                MoralityDom.MoralActUtilityFactor.AddTo(factorList, CombatDom.RevisedCombatBuildup.JoinRequest.JoinCombatMoralActFactory.GetMoralActsIfSupport(Actor, Plan, false, true));
                RelationshipsDom.NonDeltaRelationshipUtilityFactor.AddToRelationshipWith(factorList, TargetCharacter, 1.0f);
            }

            // Added for every character, weighted by the fleet strength relevant from the house's
            // home system.
            CombatDom.CombatParticipationUtilityFactor.AddTo(factorList, Plan, Plan.Fleet.CalculateRelevantStrength(House.HomeSystem));
        }

        protected override void AppendRefuseFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // Only the actor gets refusal factors: the moral acts of refusing and its relationship
            // with the opposing fleet leader.
            if (character == Actor)
            {
                MoralityDom.MoralActUtilityFactor.AddTo(factorList, CombatDom.RevisedCombatBuildup.JoinRequest.JoinCombatMoralActFactory.GetMoralActsIfRefuse(Actor, Plan));
                RelationshipsDom.NonDeltaRelationshipUtilityFactor.AddToRelationshipWith(factorList, Plan.OpponentFleet.FleetLeader, 1.0f);
            }
        }

        /// <summary>
        /// Sums the strength relevant from the home system of each direct or indirect subject that
        /// could join the fleet if the house itself joins. Example: if two subjects qualify with
        /// strengths A and B, the result is A + B, and with none it stays Zero.
        /// </summary>
        private FleetStrength CalculateAccessibleVassalStrength()
        {
            FleetStrength result = FleetStrength.Zero;

            using (PooledList<House> subjects = CoreDom.Traversal.GetDirectAndIndirectSubjects(House, false))
            {
                for (int i = 0; i < subjects.Count; i++)
                {
                    if (Plan.Fleet.CanAddVassalAsParticipantIfAddMaster(House, subjects[i]))
                    {
                        result += Plan.Fleet.CalculateRelevantStrength(subjects[i].HomeSystem);
                    }
                }
            }

            return result;
        }

        private FleetStrength CalculateInRangeNoAccessVassalStrength()
        {
            FleetStrength result = FleetStrength.Zero;

            using (PooledList<House> subjects = CoreDom.Traversal.GetDirectAndIndirectSubjects(House, false))
            {
                for (int i = 0; i < subjects.Count; i++)
                {
                    // Counts subjects that are not yet participants, cannot join through the
                    // house, and are still in range of the opposing member houses; because this
                    // needs the join check to fail, no subject is counted here and in the
                    // accessible total as well.
                    if (!Plan.Fleet.IsParticipant(subjects[i]) && !Plan.Fleet.CanAddVassalAsParticipantIfAddMaster(House, subjects[i]) && Plan.Fleet.IsInRange(subjects[i], Plan.OpponentFleet.MemberHouseList))
                    {
                        result += Plan.Fleet.CalculateRelevantStrength(subjects[i].HomeSystem);
                    }
                }
            }

            return result;
        }
    }
}
