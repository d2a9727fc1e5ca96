/*
 * Implements a claim-pressing action that revives a dead faction by moving one of the acting
 * faction's star systems to it and making that system its capital. The constructor registers the
 * instance with ClaimsDom. The claim system then calls the interface members to ask whether a
 * leading claim can be pressed, to build the accepting side's choice and to price championing in
 * moral acts. Accepting a demand and championing both run the private ResurrectFaction. It either
 * uses the claimant's home system directly or opens a decision where the leader picks a system,
 * possibly deposing its ruler. The public overloads record events, transfer the system, rebalance
 * borders and place the revived faction in the source faction's league.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    internal class ResurrectDeadFaction : IClaimPressingActionFactory
    {
        /// <summary>
        /// Domain references are fetched once in the constructor and reused by every method.
        /// </summary>
        private readonly Game Game;
        private readonly CoreDom CoreDom;
        private readonly PoliticsDom PoliticsDom;
        private readonly EmotionDom EmotionDom;
        private readonly MoralityDom MoralityDom;
        private readonly ClaimsDom ClaimsDom;

        /// <summary>
        /// Both weights are constant nodes of value 1, so the weight of these choices never depends
        /// on the situation.
        /// </summary>
        private readonly ICalculationNode AcceptClaimDemandWeight;
        private readonly ICalculationNode ChooseCapitalSystemWeight;

        string IClaimPressingActionFactory.DemandActionName
        {
            get { return "Politics.ResurrectFaction.DemandAction"; }
        }

        string IClaimPressingActionFactory.ChampionActionName
        {
            get { return "Politics.ResurrectFaction.ChampionAction"; }
        }

        public ResurrectDeadFaction(Game game)
        {
            Game = game;
            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            ClaimsDom = Game.Domains.Get<ClaimsDom>();

            AcceptClaimDemandWeight = new ConstantValue(1);
            ChooseCapitalSystemWeight = new ConstantValue(1);

            // Registration comes last, after every field is assigned, so the claims domain only
            // receives a fully built factory.
            ClaimsDom.AddClaimPressingFactory(this);
        }

        public bool CanResurrectDeadFaction(Character actor, StarSystem capitalSystem, Faction deadFaction)
        {
            // Passes a null reason so no text is built; returns true only for Valid, so every
            // InvalidHide or InvalidShow becomes false.
            return CanResurrectDeadFaction(actor, capitalSystem, deadFaction, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// The first four failures return InvalidHide, hiding the action; only the two later checks
        /// return InvalidShow and append a reason, and only when invalidReason is not null.
        /// </summary>
        public VisibleValidity CanResurrectDeadFaction(Character actor, StarSystem capitalSystem, Faction deadFaction, LazyText invalidReason)
        {
            if (actor == null || actor.IsCurrent() == false || actor.IsLeader() == false)
            {
                return VisibleValidity.InvalidHide;
            }
            Faction sourceFaction = actor.GetFaction();
            if (capitalSystem.Faction != sourceFaction)
            {
                return VisibleValidity.InvalidHide;
            }

            if (deadFaction.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }

            // The system must be covered by a claim that the dead faction owns; without one the
            // action is hidden.
            if (capitalSystem.Get<StarSystemClaims>().GetOwningClaim(deadFaction) == null)
            {
                return VisibleValidity.InvalidHide;
            }

            // Membership in the source faction's SystemList is checked separately from the Faction
            // field compared above.
            if (!sourceFaction.SystemList.Contains(capitalSystem))
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(capitalSystem, " is not owned by ", sourceFaction);
                }
                return VisibleValidity.InvalidShow;
            }

            // The source faction's own capital can never be given away to the revived faction.
            if (sourceFaction.CapitalSystem == capitalSystem)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append("A faction cannot be resurrected on the capital system of a current faction");
                }
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Wraps the inner overload in an outer update naming the actor and the system's current
        /// ruler. It then rebalances borders, ensures a league exists and makes the revived faction
        /// join it.
        /// </summary>
        public void ResurrectFaction(Character leader, StarSystem starSystem, Faction deadFaction, Faction additionalSourceFaction = null)
        {
            Faction sourceFaction = leader.GetFaction();
            // Read before the transfer, so the update names whoever rules the system at that
            // moment.
            Character newLeader = starSystem.GetCurrentRuler();
            EventUpdate update = Game.Events.OpenUpdate("Politics.ArchonResurrectsDeadFactionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(starSystem, null);
            update.AddRelatedCharacter(sourceFaction.GetCurrentLeader(), MinimumImportance.Medium, "Actor");
            update.AddRelatedCharacter(newLeader, MinimumImportance.Medium, "NewLeader");
            if (sourceFaction.League != null)
            {
                update.AddRelatedCharacter(sourceFaction.GetCurrentArchon(), MinimumImportance.PlayerOnly);
            }
            update.SetParameter("Faction", deadFaction);

            // Set right before the inner call so the update it opens is attached to this one as a
            // Replace edge.
            Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
            ResurrectFaction(starSystem, deadFaction, ResponsibleParty.Solely(leader));

            // The optional third faction is only included in border rebalancing when one was
            // passed; otherwise two factions are rebalanced.
            if (additionalSourceFaction == null)
            {
                PoliticsDom.BorderRebalancer.Do(new[] { sourceFaction, deadFaction });
            }
            else
            {
                PoliticsDom.BorderRebalancer.Do(new[] { sourceFaction, deadFaction, additionalSourceFaction });
            }

            // A league is created first when missing, so the league handed to
            // ChangeLeagueOfFaction comes from the source faction after this step.
            if (sourceFaction.League == null)
            {
                PoliticsDom.League.CreateNewLeague(sourceFaction);
            }
            CoreDom.EdgeChanges.ChangeLeagueOfFaction(deadFaction, sourceFaction.League, true);

            update.AddDescription("Post");
            // Taken after rebalancing, so the listed systems reflect the revived faction's borders
            // as rebalanced.
            update.SetParameter("SystemList", new PersistableList<StarSystem>(deadFaction.SystemList));
            EmotionDom.AddEventEmotion(update, "BecomeVassalLeaderEmotion", deadFaction.LeaderList);
            // Moral acts link the acting leader to the revived faction's legal leader.
            PoliticsDom.MakeLeaderFavour.TriggerMoralActs(update, leader, deadFaction.GetLegalLeader(), null);
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Performs the bare transfer: records an update, moves the system into the dead faction
        /// and makes it the capital.
        /// </summary>
        public void ResurrectFaction(StarSystem capitalSystem, Faction deadFaction, List<ResponsibleParty> responsiblePartyList = null)
        {
            Character newLeader = capitalSystem.GetCurrentRuler();
            EventUpdate update = Game.Events.OpenUpdate("Politics.ResurrectDeadFactionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(capitalSystem, null);
            update.AddRelatedCharacter(newLeader, MinimumImportance.Medium);
            update.SetParameter("Faction", deadFaction);
            update.SetParameter("StarSystem", capitalSystem);
            // When the system is not already a capital, each of its rulers gets a rank-change
            // emotion from Ruling to Leading house, blamed on responsiblePartyList.
            if (!capitalSystem.IsCapitalSystem())
            {
                foreach (Character leader in capitalSystem.RulerList)
                {
                    EmotionDom.AddEmotion(new HeadRankChangedEmotion(Game, update, leader, responsiblePartyList, HouseType.Ruling, HouseType.Leading));
                }
            }

            // The faction change comes first; SetCapitalSystem is given only the system, so it
            // runs once the system already belongs to the dead faction.
            CoreDom.EdgeChanges.ChangeFactionOfStarSystem(capitalSystem, deadFaction, true);
            CoreDom.EdgeChanges.SetCapitalSystem(capitalSystem);
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// True only for a LeadingClaim on a dead faction, pressed by a current leader. The
        /// claimant must not be the actor's legal leader, and must be non-legal or fail the
        /// IsMaster check. At least one system must be transferable.
        /// </summary>
        bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
        {
            LeadingClaim leadingClaim = claim as LeadingClaim;
            if (leadingClaim != null)
            {
                if (actor.IsLeader() && actor.IsCurrent() && leadingClaim.ClaimedFaction.IsAlive() == false)
                {
                    //Dead faction is claimed
                    if (actor.GetLegalLeader() != leadingClaim.Claimant)
                    {
                        // Non-lawful claimant
                        if (!leadingClaim.Claimant.IsLegal() || !CoreDom.Traversal.IsMaster(leadingClaim.Claimant.House, actor.House))
                        {
                            return GetSystemsThatWillTransferToResurrected(actor.GetFaction(), leadingClaim.ClaimedFaction).Any();
                        }
                    }
                }
            }
            return false;
        }

        Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
        {
            // Whoever presses the claim is always reported as the loser.
            return actor;
        }
        
        /// <summary>
        /// Casts with as and dereferences the result, so claim must be a LeadingClaim here.
        /// </summary>
        DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claim claim)
        {
            LeadingClaim leadingClaim = claim as LeadingClaim;
            StarSystem legalCharacterSystem;
            // If any transferable system is already legally ruled by the claimant, the choice
            // carries no deposition crime.
            if (GetSystemsThatWillTransferToResurrected(acceptingCharacter.GetFaction(), leadingClaim.ClaimedFaction).Any(s => s.GetLegalRuler() == leadingClaim.Claimant))
            {
                legalCharacterSystem = null;
            }
            else
            {
                // Otherwise the first transferable system is used to price the crime; if none
                // exist it stays null and no outcomes are attached.
                legalCharacterSystem = GetSystemsThatWillTransferToResurrected(acceptingCharacter.GetFaction(), leadingClaim.ClaimedFaction).FirstOrDefault(s => s.GetLegalRuler() != leadingClaim.Claimant);
            }
            // Accepting runs the private ResurrectFaction with the accepting character as leader
            // and the blamed character carried through to any deposition.
            DecisionChoice dChoice = new DecisionChoice(Game, "Politics.ResurrectFaction.DemandedChoice",
                () => ResurrectFaction(acceptingCharacter, leadingClaim.ClaimedFaction, claim, blamedCharacter),
                new DecisionChoice.Config()
                {
                    ParameterDictionary = new Dictionary<string, object>()
                    {
                        {"TargetFaction", leadingClaim.ClaimedFaction},
                        {"Claimant", leadingClaim.ClaimantController }
                    },
                    MoralActOutcomes = legalCharacterSystem == null ? null : MoralityDom.GetOutcomes(PoliticsDom.DeposeRuler.DeposedRulerCrime.GetMoralActs(acceptingCharacter, legalCharacterSystem.GetLegalRuler(), leadingClaim.Claimant)),
                    WeightCalculation = AcceptClaimDemandWeight,

                });
            return dChoice;
        }

        void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
        {
            LeadingClaim leadingClaim = claim as LeadingClaim;

            // When championing, the actor both performs the resurrection and takes the blame for
            // any deposition.
            ResurrectFaction(actor, leadingClaim.ClaimedFaction, claim, actor);
        }

        /// <summary>
        /// Returns the moral acts of the transferable system whose deposition acts sum to the
        /// lowest Strength. For sums of -2, -5 and 0, the -5 system wins. Ties keep the earlier
        /// system, and no systems yields an empty sequence.
        /// </summary>
        IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
        {
            IEnumerable<StarSystem> systemsWillBeTransferred = GetSystemsThatWillTransferToResurrected(actor.GetFaction(), ((LeadingClaim)claim).ClaimedFaction);

            // We find the character on the worst ground
            IEnumerable<MoralAct> worstMoralActs = Enumerable.Empty<MoralAct>();
            // Starting at Int32.MaxValue lets the first system's sum always replace the initial
            // value.
            int worstOutcomeStrength = Int32.MaxValue;
            foreach (StarSystem systemWillBeTransferred in systemsWillBeTransferred)
            {
                IEnumerable<MoralAct> systemMoralActs = PoliticsDom.DeposeRuler.DeposedRulerCrime.GetMoralActs(actor, systemWillBeTransferred.GetLegalRuler(), claim.ClaimantController);
                int systemOutcomeStrength = systemMoralActs.Sum(a => a.Strength);
                if (systemOutcomeStrength < worstOutcomeStrength)
                {
                    worstMoralActs = systemMoralActs;
                    worstOutcomeStrength = systemOutcomeStrength;
                }
            }
            return worstMoralActs;
        }

        /// <summary>
        /// An iterator, so the filtering reruns every time the result is enumerated. Callers that
        /// enumerate twice evaluate it twice.
        /// </summary>
        private IEnumerable<StarSystem> GetSystemsThatWillTransferToResurrected(Faction sourceFaction, Faction deadFaction)
        {
            FactionWars sourceWars = sourceFaction.Get<FactionWars>();
            FactionClaims deadFactionClaims = deadFaction.Get<FactionClaims>();
            // Capitals and systems that the source faction's wars constrain from transferring to
            // the dead faction are skipped before checking the claim.
            foreach (StarSystem starSystem in sourceFaction.SystemList.Where(s => !s.IsCapitalSystem() && !sourceWars.IsConstrainedFromTransferring(s, deadFaction, false)))
            {
                // Only systems that the dead faction holds an owning claim on are yielded.
                if (deadFactionClaims.GetOwningClaim(starSystem) != null)
                {
                    yield return starSystem;
                }
            }
        }

        private void ResurrectFaction(Character leader, Faction deadFaction, Claim championedClaim, Character blamedCharacter)
        {
            LeadingClaim leadingClaim = championedClaim as LeadingClaim;
            // Still lazy; the Contains check and the loop below each enumerate it separately.
            IEnumerable<StarSystem> noDepositionSystems = GetSystemsThatWillTransferToResurrected(leader.GetFaction(), deadFaction);
            // When the claimant rules and their home system is transferable, that system becomes
            // the capital directly, skipping deposition and the decision.
            if (leadingClaim != null && leadingClaim.Claimant.IsRuler() && noDepositionSystems.Contains(leadingClaim.Claimant.GetHomeSystem()))
            {
                ResurrectFaction(leader, leadingClaim.Claimant.GetHomeSystem(), deadFaction);
                return;
            }

            EventUpdate update = Game.Events.OpenUpdate("Politics.ResurrectDeadFaction.ChooseCapitalUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(leader.GetHomeSystem(), null);
            update.SetParameter("TargetFaction", deadFaction);

            // The leader decides which transferable system becomes the capital; the decision is
            // built with no further options.
            Decision decision = new Decision(leader, null, null);
            foreach (StarSystem starSystem in noDepositionSystems)
            {
                // Each choice's lambda captures its own loop variable, so every choice resurrects
                // on the system it was built for.
                decision.AddChoice(new DecisionChoice(Game, "Politics.ResurrectDeadFaction.SelectSystemChoice",
                    () => ResurrectFactionByDepose(leader, starSystem, deadFaction, championedClaim, blamedCharacter),
                    new DecisionChoice.Config()
                    {
                        ParameterDictionary = new Dictionary<string, object>()
                        {
                            {"TargetFaction", deadFaction},
                            {"TargetSystem", starSystem},
                        },
                        MoralActOutcomes = starSystem.GetLegalRuler() == championedClaim.ClaimantController ? null : MoralityDom.GetOutcomes(PoliticsDom.DeposeRuler.DeposedRulerCrime.GetMoralActs(leader, starSystem.GetLegalRuler(), championedClaim.ClaimantController)),
                        RelatedCharacter = starSystem.GetCurrentRuler(),
                        SuggestedInfo = new SuggestedInfo<SystemClaimsPanel>(starSystem),
                        WeightCalculation = ChooseCapitalSystemWeight,
                    }
                ));
            }
            // With no transferable systems the decision is closed with no choices added.
            Game.Events.CloseAsDecision(update, decision, false);
        }

        /// <summary>
        /// Runs when a system is chosen: deposes its legal ruler if that is not the claimant's
        /// controller, then resurrects only if the controller is the legal ruler afterwards.
        /// </summary>
        private void ResurrectFactionByDepose(Character leader, StarSystem starSystem, Faction deadFaction, Claim championedClaim, Character blamedCharacter)
        {
            if (starSystem.GetLegalRuler() != championedClaim.ClaimantController)
            {
                // Resurrecting faction through depose
                PoliticsDom.DeposeRuler.ReactToDepose(starSystem.GetLegalRuler(), championedClaim.ClaimantController, blamedCharacter);
            }

            // Checked again after ReactToDepose; if the deposition did not leave the controller as
            // legal ruler, the method ends without resurrecting.
            if (starSystem.GetLegalRuler() == championedClaim.ClaimantController)
            {
                // We may as well keep the claimant as the ruler.
                // There's no guarantee they'll accept a request to swear fealty, otherwise.
                EventUpdate update = Game.Events.OpenUpdate("Politics.ResurrectDeadFactionUpdate.Champion", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(starSystem, null);
                update.AddRelatedCharacter(leader, MinimumImportance.Medium, "Actor");
                update.AddRelatedCharacter(championedClaim.ClaimantController, MinimumImportance.Medium, "Claimant");
                update.AddRelatedCharacter(starSystem.GetCurrentRuler(), MinimumImportance.PlayerOnly);
                update.AddRelatedCharacter(leader.GetCurrentArchon(), MinimumImportance.PlayerOnly);
                update.SetParameter("Faction", deadFaction);
                // Calls the public overload, so its Archon update and the nested transfer update
                // open inside this Champion update.
                ResurrectFaction(leader, starSystem, deadFaction);
                Game.Events.CloseUpdate(update);
            }
        }
    }
}
