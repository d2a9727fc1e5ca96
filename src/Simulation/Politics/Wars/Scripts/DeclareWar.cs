/*
 * Declares war between factions, either directly or as a way of pressing a leading or ruling
 * claim. The constructor caches the domain services and registers the instance with ClaimsDom as a
 * claim-pressing factory. ClaimsDom can then ask whether a leader may press a claim by war, build
 * the choice a character gets when asked to fight for it, or champion it outright. Every
 * CanDeclareWar overload funnels into one check that returns a VisibleValidity. Do carries out a
 * declaration inside one event update: it settles moral acts, freezes some house assignments and
 * hands the war to WarDom.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts
{
    /// <summary>
    /// Holds domain references fetched once at construction, and every method reads them from these
    /// fields.
    /// </summary>
    class DeclareWar : IClaimPressingActionFactory
    {

        private Game Game;
        private EmotionDom EmotionDom;
        private MoralityDom MoralityDom;
        private WarDom WarDom;
        private ClaimsDom ClaimsDom;
        private VisibilityDom VisibilityDom;
        private CoreDom CoreDom;

        string IClaimPressingActionFactory.DemandActionName
        {
            get
            {
                return "Politics.DeclareWar.DemandAction";
            }
        }

        string IClaimPressingActionFactory.ChampionActionName
        {
            get
            {
                return "Politics.DeclareWar.ChampionAction";
            }
        }

        /// <summary>
        /// Registration with ClaimsDom comes last, after every domain field is set, because the
        /// registered interface methods read those fields.
        /// </summary>
        public DeclareWar(Game game)
        {
            this.Game = game;
            EmotionDom = this.Game.Domains.Get<EmotionDom>();
            MoralityDom = this.Game.Domains.Get<MoralityDom>();
            WarDom = this.Game.Domains.Get<WarDom>();
            ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
            VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
            CoreDom = this.Game.Domains.Get<CoreDom>();
            ClaimsDom.AddClaimPressingFactory(this);
        }

        /// <summary>
        /// Only a current leader qualifies. A LeadingClaim passes when the actor's legal leader is
        /// not the claimant, war is declarable on the claimed faction with the border check on, and
        /// the claim's controller is not a leader. A RulingClaim also needs the claimed system to
        /// be a capital. Any other claim type gives false.
        /// </summary>
        bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
        {
            if (actor.IsLeader() && actor.IsCurrent())
            {
                LeadingClaim leadingClaim = claim as LeadingClaim;
                if (leadingClaim != null)
                {
                    if (actor.GetLegalLeader() != leadingClaim.Claimant &&
                        CanDeclareWar(actor, leadingClaim.ClaimedFaction) &&
                        !claim.ClaimantController.IsLeader())
                    {
                        return true;
                    }
                }
                RulingClaim rulingClaim = claim as RulingClaim;
                if (rulingClaim != null)
                {
                    if (actor.GetLegalLeader() != rulingClaim.Claimant &&
                        CanDeclareWar(actor, rulingClaim.ClaimedSystem.Faction) &&
                        !claim.ClaimantController.IsLeader() &&
                        rulingClaim.ClaimedSystem.IsCapitalSystem())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The loser is whoever currently exercises the claim, whichever actor presses it.
        /// </summary>
        Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
        {
            return claim.CurrentExerciser;
        }

        /// <summary>
        /// Resolves the target faction the same way as Champion and GetChampionMoralActs. The shown
        /// moral outcomes are computed from the accepting character's faction at the time the
        /// choice is built.
        /// </summary>
        DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claim claim)
        {
            Faction targetFaction = null;

            LeadingClaim leadingClaim = claim as LeadingClaim;
            if (leadingClaim != null)
            {
                targetFaction = leadingClaim.ClaimedFaction;
            }
            RulingClaim rulingClaim = claim as RulingClaim;
            if (rulingClaim != null)
            {
                targetFaction = rulingClaim.ClaimedSystem.Faction;
            }

            // The delegate captures acceptingCharacter, targetFaction and claim. The war is
            // declared only if this choice is taken, and it is declared from the faction the
            // accepting character belongs to at that moment.
            DecisionChoice choice = new DecisionChoice(this.Game, "Politics.DeclareWar.DemandedChoice",
                delegate
                {
                    Do(acceptingCharacter.GetFaction(), targetFaction, null, claim);
                }, new DecisionChoice.Config
                {
                    ParameterDictionary = new Dictionary<string, object>
                    {
                        { "ClaimedFaction", targetFaction }
                    },
                    MoralActOutcomes = WarDom.DeclareWarCrime.GetOutcomes(acceptingCharacter.GetFaction(), targetFaction, null, claim, false),
                    WeightCalculation = this.AcceptClaimDemandWeight
                });


            return choice;
        }

        /// <summary>
        /// Declares war only when the claim resolves to a target faction; otherwise it does
        /// nothing. It does not re-run CanDeclareWar.
        /// </summary>
        void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
        {
            Faction targetFaction = null;

            LeadingClaim leadingClaim = claim as LeadingClaim;
            if (leadingClaim != null)
            {
                targetFaction = leadingClaim.ClaimedFaction;
            }
            RulingClaim rulingClaim = claim as RulingClaim;
            if (rulingClaim != null)
            {
                targetFaction = rulingClaim.ClaimedSystem.Faction;
            }

            if (targetFaction != null)
            {
                Do(actor.GetFaction(), targetFaction, null, claim);
            }
        }

        /// <summary>
        /// Uses the same arguments Champion passes to Do, with no supporting faction, so the listed
        /// acts match those a championed declaration would trigger.
        /// </summary>
        IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
        {
            Faction targetFaction = null;

            LeadingClaim leadingClaim = claim as LeadingClaim;
            if (leadingClaim != null)
            {
                targetFaction = leadingClaim.ClaimedFaction;
            }
            RulingClaim rulingClaim = claim as RulingClaim;
            if (rulingClaim != null)
            {
                targetFaction = rulingClaim.ClaimedSystem.Faction;
            }

            return this.WarDom.DeclareWarCrime.GetMoralActs(actor.GetFaction(), targetFaction, null, claim);
        }

        /// <summary>
        /// Judges the faction through its current leader.
        /// </summary>
        internal bool CanDeclareWar(Faction faction, Faction targetFaction, bool checkBorder = true)
        {
            return this.CanDeclareWar(faction.GetCurrentLeader(), targetFaction, checkBorder);
        }

        /// <summary>
        /// Passes a null reason buffer, so no text is built. InvalidShow and InvalidHide both give
        /// false here.
        /// </summary>
        internal bool CanDeclareWar(Character actor, Faction targetFaction, bool checkBorder = true)
        {
            return this.CanDeclareWar(actor, targetFaction, checkBorder, null) == VisibleValidity.Valid;
        }

        internal VisibleValidity CanDeclareWar(Character actor, Faction targetFaction, LazyText invalidReason)
        {
            return this.CanDeclareWar(actor, targetFaction, true, invalidReason);
        }

        /// <summary>
        /// Failures that say nothing to the player return InvalidHide: null inputs, a missing or
        /// identical faction, an actor who is not the current leader, an existing war, a master or
        /// vassal link in either direction, and a player target before the tutorial unlocks it. A
        /// missing border and the first-combat tutorial lock return InvalidShow and explain why.
        /// </summary>
        internal VisibleValidity CanDeclareWar(Character actor, Faction targetFaction, bool checkBorder, LazyText invalidReason)
        {
            if (actor == null || targetFaction == null)
            {
                return VisibleValidity.InvalidHide;
            }
            Faction faction = actor.GetFaction();
            if(faction == null || faction == targetFaction)
            {
                return VisibleValidity.InvalidHide;
            }
            if (!actor.IsLeader() || !actor.IsCurrent())
            {
                return VisibleValidity.InvalidHide;
            }
            if (WarDom.AreAtWar(actor.GetFaction(), targetFaction))
            {
                return VisibleValidity.InvalidHide;
            }

            if(faction.GetMasterFaction() == targetFaction || targetFaction.GetMasterFaction() == faction)
            {
                return VisibleValidity.InvalidHide;
            }

            // Archons are judged at league level. A target counts as nearby if the league borders
            // it, or if the target is a master faction whose league the league borders. So a
            // league touching only a master faction's vassals may still attack that master.
            if (checkBorder) {
                if (actor.IsArchon())
                {
                    Engine.Simulation.ProximitySys.Components.LeagueProximity proximity = actor.GetLeague().Get<Engine.Simulation.ProximitySys.Components.LeagueProximity>();
                    if (!proximity.IsNearbyTo(targetFaction) &&
                        (!targetFaction.IsMasterFaction() || !proximity.IsNearbyTo(targetFaction.League)))
                    {
                        // The reason is appended only when the caller supplied a buffer.
                        if (invalidReason != null) invalidReason.Append(actor.GetLeague(), " and ", targetFaction, " do not share a border");
                        return VisibleValidity.InvalidShow;
                    }
                }
                else if (!actor.GetFaction().Get<Engine.Simulation.ProximitySys.Components.FactionPoliticalProximity>().IsNearbyTo(targetFaction))
                {
                    if (invalidReason != null) invalidReason.Append(actor.GetFaction(), " and ", targetFaction, " do not share a border");
                    return VisibleValidity.InvalidShow;
                }
            }

            if (targetFaction.IsPlayerFaction() && !this.Game.TutorialStateManager.IsUnlocked(RevisedTutorial.TutorialLock.CanWarOrAttackPC))
                return VisibleValidity.InvalidHide;

            // Until the first combat is complete, war is allowed only against the faction owning
            // the recorded tutorial combat system. If no such system is recorded, nothing is
            // restricted.
            if (!this.Game.TutorialStateManager.IsUnlocked(RevisedTutorial.TutorialLock.FirstCombatComplete))
            {
                StarSystem starSystem = Game.TutorialStateManager.GetUnderlyingTutorialData(TutorialDataKey.CombatSystem) as StarSystem;
                if (starSystem != null && starSystem.Faction != targetFaction)
                {
                    if (invalidReason != null) invalidReason.Append("This action is currently locked");
                    return VisibleValidity.InvalidShow;
                }
            }


                return VisibleValidity.Valid;
        }
        /// <summary>
        /// Gives every accept-demand choice the same constant weight of 1, whatever the situation.
        /// </summary>
        private readonly Engine.AI.CalculationTree.ICalculationNode AcceptClaimDemandWeight = new Engine.AI.CalculationTree.ConstantValue(1f);

        /// <summary>
        /// Do does not run CanDeclareWar itself. The update is opened first so that claim tracking,
        /// emotions, moral acts and the war start all attach to it, and it is closed only after
        /// WarDom.StartWar.
        /// </summary>
        public void Do(Faction attackingFaction, Faction defendingFaction, Faction factionInSupportOf = null, Claim championedClaim = null, IEnumerable<MoralActOutcome> threatenedOutcomes = null)
        {

            Character attacker = attackingFaction.GetCurrentLeader();
            Character legalAttackerLeader = attackingFaction.GetLegalLeader();
            Character defender = defendingFaction.GetCurrentLeader();
            Character legalDefenderLeader = defendingFaction.GetLegalLeader();

            // Makes both leadership lists aware of each other before anything refers to them in
            // the update.
            VisibilityDom.EnsureMutualAwareness(attackingFaction.LeaderList, defendingFaction.LeaderList);

            EventUpdate update = this.Game.Events.OpenUpdate("DeclaredWarUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(attackingFaction.CapitalSystem);
            update.AddRelatedCharacter(attacker, MinimumImportance.Medium, "Actor");
            update.AddRelatedCharacter(defender, MinimumImportance.Medium, "TargetCharacter");
            update.SetParameter("DefendingFaction", defendingFaction);

            if(championedClaim != null)
            {
                this.ClaimsDom.TrackPressedClaim(update, championedClaim);
            }

            // The attacking leader is the sole responsible party, at weight 1, for the emotion
            // felt by every defending leader.
            List<ResponsibleParty> responsibles = new List<ResponsibleParty>()
            {
                new ResponsibleParty(attacker, 1f)
            };
            EmotionDom.AddEventEmotion(update, "DeclaredWarEmotion", defendingFaction.LeaderList, responsibles, 1f); 

            IEnumerable<MoralActOutcome> outcomes;
            // Threatened outcomes computed earlier are turned into actual ones instead of
            // triggering a fresh set. This keeps what was threatened and what happens the same.
            if (threatenedOutcomes == null)
            {
                outcomes = WarDom.DeclareWarCrime.TriggerMoralActs(update, attackingFaction, defendingFaction, factionInSupportOf, championedClaim);
            }
            else
            {
                outcomes = threatenedOutcomes;
                WarDom.DeclareWarCrime.ThreatToActual(outcomes);
            }
            
            // Only the first outcome that carries a debt is used, and it is null when none does.
            MoralActOutcome resultingDebt = outcomes.FirstOrDefault((MoralActOutcome o) => o.ResultingDebt != null);

            House attackerHouse = attackingFaction.GetLeadingHouse();
            House defenderHouse = defendingFaction.GetLeadingHouse();
            TaskAssignment.HouseAssignment houseAssignment = attackerHouse.Get<TaskAssignment.HouseAssignment>();
            // Assignments of the attacking house stop moving if the assignee is away from the home
            // system and the target lies in the defending house's domain. Assignees still at home
            // are left alone.
            for (int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++)
            {
                TaskAssignment.Assignment assignment = houseAssignment.ActiveAssignmentList[i];
                if (assignment.Assignee.Location != attackerHouse.HomeSystem && CoreDom.Traversal.IsMemberOfDomainOf(defenderHouse, assignment.GetTargetLocation()))
                {
                    assignment.SetAssigneeLocation(TaskAssignment.AssigneeLocation.NotMoving);
                }
            }

            // The outcome and its debt are passed together, and both are null when no outcome
            // produced a debt.
            WarDom.StartWar(attackingFaction, defendingFaction, resultingDebt, resultingDebt == null ? null : resultingDebt.ResultingDebt, championedClaim);
            this.Game.Events.CloseUpdate(update);
        }

        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DeclareWar));
    }
}
