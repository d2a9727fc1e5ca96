/*
 * Finds rulers a fleet leader could ask to join a planned battle, puts the request to one of them
 * as an AI decision, and plays out the result as event updates. IdentifyPossibleSupporters filters
 * the leader's known characters through CanBeAskedForSupport and computes each candidate's
 * predicted moral outcomes and PWC delta once, up front. AskForSupportSpecific records the
 * candidate's house on the plan and then either reports that it cannot support or opens a decision
 * whose two choices run AcceptToSupport or RefuseToSupport. GetFactionsOnWhichActOfWar is shared
 * by the decision's strength factor and by AcceptToSupport, which turns its result into war
 * declarations. Each outcome opens an event update, attaches characters, moral acts and emotions
 * to it, and closes it.
 */
using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using static Telmetra.StarDynasties.Engine.Simulation.Military.FleetStrength;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic
{
    /// <summary>
    /// Holds the domain services it needs, plus one weight list that is built once and reused by
    /// every support decision this instance opens.
    /// </summary>
    internal class SupportRequest
    {
        private readonly Game Game;
        private readonly TutorialDom TutorialDom;
        private readonly CoreDom CoreDom;
        private readonly WarDom WarDom;
        private readonly CombatDom CombatDom;
        private readonly MoralityDom MoralityDom;
        private readonly VisibilityDom VisibilityDom;
        private readonly EmotionDom EmotionDom;
        private readonly Simulation.Negotiation.NegotiationDom NegotiationDom;
        private readonly Morality.RefusedCallCrime RefusedCallCrime;
        private readonly AllyCallToArms AllyCallToArms;
        /// <summary>
        /// Public and built with a reference to this instance, so the factory can reach back into
        /// it when predicting moral acts.
        /// </summary>
        public readonly Morality.SupportMoralActFactory SupportMoralActFactory;
        /// <summary>
        /// Two entries: the summed decision factors first, then a fixed 0.01. The second entry
        /// stays at 0.01 whatever the factors produce.
        /// </summary>
        private readonly List<ICalculationNode> SupportDecisionWeightsList;

        /// <summary>
        /// Every domain is fetched once here. The weight list below is built last because its
        /// master factor captures CoreDom in a lambda, and it reads that field only when a decision
        /// is evaluated.
        /// </summary>
        public SupportRequest(Game game)
        {
            Game = game;
            this.TutorialDom = Game.Domains.Get<TutorialDom>();
            this.CoreDom = Game.Domains.Get<CoreDom>();
            this.WarDom = Game.Domains.Get<WarDom>();
            this.CombatDom = Game.Domains.Get<CombatDom>();
            this.MoralityDom = Game.Domains.Get<MoralityDom>();
            this.VisibilityDom = Game.Domains.Get<VisibilityDom>();
            this.EmotionDom = Game.Domains.Get<EmotionDom>();
            this.NegotiationDom = Game.Domains.Get<Simulation.Negotiation.NegotiationDom>();

            AllyCallToArms = new AllyCallToArms(Game);
            SupportMoralActFactory = new Morality.SupportMoralActFactory(Game, this);
            RefusedCallCrime = new Morality.RefusedCallCrime(Game);

            // The named references these factors read ("Actor", "AskingCharacter",
            // "EnemyCharacter", "Plan", "RefusedMoralActList") are supplied by the RefList in
            // AskForSupportSpecific. Each string key labels the factor that follows it. The
            // LinearMapClamp arguments read as an input range followed by an output range, as the
            // inline comments show. For example, an approval of 0.5 toward the asking character
            // maps to +0.5, while the same approval toward the enemy maps to -0.5 because that
            // output range is reversed.
            SupportDecisionWeightsList = new List<ICalculationNode>()
            {
                new DecisionFactorSum( // Sum the factors for how the request is received
                    game,
                    new LinearMapClamp(
                        new Heuristics.RandomBasedOnCharID("Actor"),
                        0f, 1f,
                        -0.1f, +0.1f
                    ),
                    "!Combat.SupportRequest.AskingApprovalReason",
                    new LinearMapClamp(
                        new AdjApprovalTo(game, "Actor", "AskingCharacter"),
                        -1f, 1f,
                        -1f, +1f // We expect to be agreed to if we ask the character
                    ),
                    "!Combat.SupportRequest.AskingApprovalToMeReason",
                    new LinearMapClamp(
                        new ApprovalTo(game, "AskingCharacter", "Actor"),
                        -1f, 1f,
                        -0.25f, +0.25f
                    ),
                    "!Combat.SupportRequest.EnemyApprovalReason",
                    new LinearMapClamp(
                        new AdjApprovalTo(game, "Actor", "EnemyCharacter"),
                        -1f, 1f,
                        +1f, -1f // If I already dislike the enemy, I'm likely to help, and vice versa
                    ),
                    "!Combat.SupportRequest.EnemyApprovalToMeReason",
                    new LinearMapClamp(
                        new ApprovalTo(game, "EnemyCharacter", "Actor"),
                        -1f, 1f,
                        +0.25f, -0.25f
                    ),
                    "!Combat.SupportRequest.CowardlyReason",
                    new LinearMapClamp(
                        new HasTrait<Cowardly>(game, "Actor"),
                        -1f, 1f,
                        0.125f, -0.125f // If the character is cowardly, then less likely to be accepted
                    ),
                    "!DecisionFactor.UnshownReason",
                    new LinearMapClamp(
                        new AdjKinshipFactor(game, "Actor", "AskingCharacter", false),
                        0f, +0.85f,
                        0f, +0.25f // If we're kin, then more likely to help
                    ),
                    "!Combat.SupportRequest.KinshipReason",
                    new LinearMapClamp(
                        new AdjKinshipFactor(game, "Actor", "EnemyCharacter", false),
                        0f, +0.85f,
                        0f, -0.25f // If we're kin with our enemy, then less likely to help
                    ),
                    "!Combat.SupportRequest.MasterReason",
                    new IfThenElse(
                        c => CoreDom.Traversal.IsMaster(c.GetHouse("AskingCharacter"), c.GetHouse("Actor")),
                        new ConstantValue(+0.35f)
                    ),
                    "!Combat.SupportRequest.MoralReason",
                    new FactorPoliticalComfortHeuristic(
                        game,
                        // Also how the support action relates to the current moral dimensions
                        new LinearMapClamp(
                            new Sum(
                                new AdjMoralStrengthFromChoice("Actor"),
                                new Multiply(-1f,
                                    new AdjMoralStrengthFromList("Actor", "RefusedMoralActList")
                                )
                            ),
                            -2f, +2f,
                            -1f, +1f // Can add or subtract up to 1
                        ),
                        minComfort: -0.2f, midComfort: +0.2f
                    ),

                    // Strength
                    "!Combat.SupportRequest.StrengthReason",
                    new LinearMapClamp(
                        new PWCWorstOwnSystemFromTarget(
                            chosenFactions => GetFactionsOnWhichActOfWar(
                                chosenFactions.GetCharacter("Actor"),
                                (CombatPlanForSide)chosenFactions["Plan"]
                            ),
                            true
                        ),
                        0.25f, 1f,
                        0f, -1f
                    )
                ),
                new ConstantValue(0.01f),
            };
        }

        /// <summary>
        /// The candidate pool is the fleet leader's known characters only. The list keeps the order
        /// in which CanBeAskedForSupport admits them, and it is empty when nobody passes.
        /// </summary>
        public List<PossibleSupporter> IdentifyPossibleSupporters(CombatPlanForSide plan)
        {
            FleetStrength attackingCurrentStrength = plan.Fleet.ProjectedStrength;
            FleetStrength defACurrentStrength = plan.OpponentFleet.ProjectedStrength;

            List<PossibleSupporter> possibleSupporterList = new List<PossibleSupporter>();

            // The Where filter runs lazily during the loop, so each character is checked against
            // the plan's current AlreadyAskedList and fleet state at the moment the loop reaches
            // them.
            foreach (Character character in plan.Fleet.FleetLeader.KnownCharacterList.Where(c => CanBeAskedForSupport(plan, c)))
            {
                FleetStrength possibleAdditionalStrength = FleetStrength.Zero;
                // The three outcome sequences are materialised with ToList, so the predictions are
                // fixed at this point. AskForSupportSpecific later reuses them as the choices'
                // moral outcomes and as the "RefusedMoralActList" reference.
                PossibleSupporter possibleSupport = new PossibleSupporter()
                {
                    Character = character,
                    FleetLeaderIsMaster = this.CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeadingHouse, character.House),
                    PredictedMoralActOutcomeListIfTrade = this.SupportMoralActFactory.GetOutcomesIfSupport(character, plan, getFavour: false, getWarAsWell: true).ToList(),
                    PredictedMoralActOutcomeListIfAcceptDelta = this.SupportMoralActFactory.GetFavourOutcomesOnlyOnSupport(character, plan).ToList(),
                    PredictedMoralActOutcomeListIfRefuse = this.SupportMoralActFactory.GetOutcomesIfRefuse(character, plan).ToList(),
                    AdditionalStrength = possibleAdditionalStrength,
                    ImpactAsPWCDelta = CombatPrediction.CalcPWCDelta(attackingCurrentStrength, attackingCurrentStrength + possibleAdditionalStrength, defACurrentStrength),
                };
                possibleSupporterList.Add(possibleSupport);
            }
            return possibleSupporterList;
        }

        /// <summary>
        /// A candidate passes only if it clears every check in order: it must be a current ruler,
        /// must not belong to the opposing fleet, must not be excluded by the faction and league
        /// rule, must not have been asked already, and its house must be addable to the fleet.
        /// </summary>
        private bool CanBeAskedForSupport(CombatPlanForSide combatPlan, Character targetCharacter)
        {
            House targetHouse = targetCharacter.House;
            Faction targetFaction = targetHouse.GetFaction();

            Character askingCharacter = combatPlan.Fleet.FleetLeader;
            Faction askingFaction = askingCharacter.GetFaction();

            // Rejects anyone who is not a ruler, and anyone who is a ruler but not current.
            if (!targetCharacter.IsRuler() || !targetCharacter.IsCurrent())
            {
                return false;
            }

            // A house already fighting on the opposing side cannot be asked to join against it.
            if (combatPlan.OpponentFleet.IsMember(targetHouse))
            {
                return false;
            }

            // This exclusion applies only to houses that do not lead their faction. Leading houses
            // skip it entirely.
            if (!targetHouse.IsLeading())
            {
                // The && operators bind tighter than the ||, so this reads as: (same faction and
                // the asker is a leader) or (same league and the asker is an archon). Either case
                // blocks the request.
                if (askingFaction == targetFaction && askingCharacter.IsLeader() || askingFaction.League == targetFaction.League && askingCharacter.IsArchon())
                {
                    return false;
                }
            }

            // Because AskForSupportSpecific adds the house before anything else, a house that has
            // been asked once never qualifies again for this plan, whatever its answer was.
            if (combatPlan.AlreadyAskedList.Contains(targetHouse))
            {
                return false;
            }

            if (combatPlan.Fleet.CanAddAsParticipant(targetHouse) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs when the candidate takes the accept choice. The order of steps is: make the sides
        /// aware of each other, open the update, trigger moral acts, add emotions, declare any
        /// wars, assign personnel, call allies to arms, attach the plan, then close the update.
        /// Everything from the update onward is recorded inside that single update.
        /// </summary>
        public void AcceptToSupport(CombatPlanForSide plan, PossibleSupporter supporter, GiveContext context)
        {
            // The supporter is made mutually aware of both fleet leaders and both ally lists
            // before the update names those characters.
            VisibilityDom.EnsureMutualAwareness(supporter.Character, plan.Fleet.FleetLeader);
            VisibilityDom.EnsureMutualAwareness(supporter.Character, plan.Fleet.AllyList);
            VisibilityDom.EnsureMutualAwareness(supporter.Character, plan.OpponentFleet.FleetLeader);
            VisibilityDom.EnsureMutualAwareness(supporter.Character, plan.OpponentFleet.AllyList);

            EventUpdate update = Game.Events.OpenUpdate(plan.SupportAcceptedUpdateName, ContextWhileOpen.Normal);
            update.SetLocation(plan.Fleet.Location, "StarSystem");
            update.AddRelatedCharacter(supporter.Character, MinimumImportance.High, "AcceptingCharacter");
            update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, "Character");
            update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.High, "EnemyCharacter");

            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            update.SetParameter("CombatPlan", "");

            // The gift flag is true only when the context is Gift. The accept choice in
            // AskForSupportSpecific passes Trade, so on that path the flag is false.
            MoralityDom.TriggerMoralActs(update, SupportMoralActFactory.GetMoralActsIfSupport(supporter.Character, plan, context == GiveContext.Gift, true));

            // Both leaders receive an emotion that holds the supporter solely responsible, scaled
            // by the PWC delta stored when the candidate was identified.
            EmotionDom.AddEventEmotion(update, "Combat.AcceptedToAssistEmotion",
                plan.Fleet.FleetLeader, ResponsibleParty.Solely(supporter.Character, 1.0f), supporter.ImpactAsPWCDelta);
            EmotionDom.AddEventEmotion(update, "Combat.AcceptedToAssistOpponentEmotion",
                plan.OpponentFleet.FleetLeader, ResponsibleParty.Solely(supporter.Character, 1.0f), supporter.ImpactAsPWCDelta);

            // Only a faction leader can drag a faction into war, so wars are declared only in this
            // branch.
            if (supporter.Character.IsLeader())
            {
                // The asking faction is passed as null when the fleet's leading house does not
                // lead its faction.
                Faction askingFaction = plan.Fleet.FleetLeadingHouse.IsLeading() ? plan.Fleet.FleetLeadingHouse.GetFaction() : null;
                Faction supportingFaction = supporter.Character.GetFaction();
                foreach (Faction faction in GetFactionsOnWhichActOfWar(supporter.Character, plan))
                {
                    SupporterDeclaresWar(supportingFaction, faction, askingFaction);
                }
            }

            // The supporter's house joins the fleet only after any war declarations. Allies are
            // then called to arms for the whole plan.
            FleetHouseData fleetHousehold = new FleetHouseData(supporter.Character.House, plan.Fleet.FleetLeader);
            CombatDom.AssignPersonnel.Assign(plan, fleetHousehold);
            AllyCallToArms.CallToArmsToAllySubjects(plan);

            CombatDom.SetPlanUpdate(update, plan);

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Either declares a new war or records activity in a war that already exists. When the
        /// factions are already at war, or a declaration is not allowed, the code looks for an
        /// explicit war between the two factions. If none is found, nothing happens.
        /// </summary>
        private void SupporterDeclaresWar(Faction supportingFaction, Faction targetFaction, Faction askingFaction)
        {
            if (!WarDom.AreAtWar(supportingFaction, targetFaction) && WarDom.DeclareWar.CanDeclareWar(supportingFaction, targetFaction, false))
            {
                // Marks the declaration's story link to the open update as leaky-dependent before
                // the war is declared.
                Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
                WarDom.DeclareWar.Do(supportingFaction, targetFaction, askingFaction, null);
            }
            else
            {
                // Takes the first explicit war of the supporting faction whose opposing faction is
                // the target.
                War existingWar = supportingFaction.Get<Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components.FactionWars>().ExplicitWars.FirstOrDefault(w => w.GetOpposingFaction(supportingFaction) == targetFaction);
                if (existingWar != null)
                {
                    existingWar.ActionOccurred();
                }
            }
        }

        /// <summary>
        /// An iterator. Nothing is computed until it is enumerated, and it is re-evaluated on every
        /// enumeration. It yields nothing unless the supporter leads a faction and the fleet leader
        /// is not their master.
        /// </summary>
        public IEnumerable<Faction> GetFactionsOnWhichActOfWar(Character currentSupportingLeader, CombatPlanForSide plan)
        {
            if (currentSupportingLeader.IsLeader() && !CoreDom.Traversal.IsMaster(plan.Fleet.FleetLeader, currentSupportingLeader))
            {
                // This value is computed here, but nothing below reads it.
                Faction leadingFaction = plan.Fleet.FleetLeadingHouse.IsLeading() ? plan.Fleet.FleetLeadingHouse.GetFaction() : null;
                Faction supportingFaction = currentSupportingLeader.GetFaction();

                Faction opponentFaction = plan.OpponentFleet.FleetLeader.GetFaction();
                bool oppAlreadyReturned = false;

                // If the opponent belongs to a different faction and either leads it, or is a ruler being attacked
                // whose faction leader is neither our fleet leader nor one of our allies:
                // - declare war on the opponent faction
                if (supportingFaction != opponentFaction && (plan.OpponentFleet.FleetLeader.IsLeader() ||
                    (plan.OpponentFleet.FleetLeader.IsRuler() && plan.IsAttacker && opponentFaction.GetCurrentLeader() != plan.Fleet.FleetLeader && !plan.Fleet.AllyList.Contains(opponentFaction.GetCurrentLeader()))))
                {
                    // This flag keeps the house loop below from yielding the opposing faction a
                    // second time.
                    oppAlreadyReturned = true;
                    yield return opponentFaction;
                }

                // For each leading house among the opponents,
                // - declare war on its faction, unless already returned
                foreach (House opponentHouse in plan.OpponentFleet.MemberHouseList.Where(h => h.IsLeading() && (!oppAlreadyReturned || h.GetFaction() != opponentFaction)))
                {
                    yield return opponentHouse.GetFaction();
                }
            }
        }

        /// <summary>
        /// The candidate weighs the request with SupportDecisionWeightsList, one weight per choice:
        /// accepting as a trade, or refusing. A candidate whose house cannot join the fleet cannot
        /// support at all.
        /// </summary>
        public void AskForSupportSpecific(CombatPlanForSide plan, PossibleSupporter supporter)
        {
            // The house is recorded before the participation check, so a house that cannot join is
            // still counted as asked. CanBeAskedForSupport will then exclude it from now on.
            plan.AlreadyAskedList.Add(supporter.Character.House);
            // The same participation check as in CanBeAskedForSupport is run again here, because
            // the fleet may have changed since the candidate was identified. A failing candidate
            // gets the no-personnel update instead of a decision.
            if (!plan.Fleet.CanAddAsParticipant(supporter.Character.House))
            {
                CannotSupport(plan, supporter);
                return;
            }

            // The update is opened as tightly dependent. It is closed as a decision rather than
            // closed plainly, so the chosen action runs later through the choice callbacks.
            EventUpdate update = Game.Events.OpenUpdate("Combat.SupportRequestUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(plan.Fleet.Location, "StarSystem");
            update.AddRelatedCharacter(supporter.Character, MinimumImportance.High, "Character");
            update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, "AskingCharacter");
            update.SetParameter("EnemyCharacter", plan.OpponentFleet.FleetLeader);

            // The candidate is the deciding character. This RefList supplies the references that
            // the weight factors read by name, so these keys must match the strings used in the
            // constructor.
            Decision decision = new Decision(supporter.Character, SupportDecisionWeightsList, new RefList
            {
                { "AskingCharacter", plan.Fleet.FleetLeader },
                { "EnemyCharacter", plan.OpponentFleet.FleetLeader },
                { "Plan", plan },
                { "RefusedMoralActList", supporter.PredictedMoralActOutcomeListIfRefuse }
            });
            // Accepting is always treated as a trade. The choice shows the trade outcomes
            // predicted when the candidate was identified.
            decision.AddChoice(new DecisionChoice(Game, "Combat.SupportRequest.AcceptChoice", () => AcceptToSupport(plan, supporter, GiveContext.Trade),
                new DecisionChoice.Config { MoralActOutcomes = supporter.PredictedMoralActOutcomeListIfTrade }));
            decision.AddChoice(new DecisionChoice(Game, "Combat.SupportRequest.RefuseChoice", () => RefuseToSupport(plan, supporter),
                new DecisionChoice.Config { MoralActOutcomes = supporter.PredictedMoralActOutcomeListIfRefuse }));
            Game.Events.CloseAsDecision(update, decision);
        }

        /// <summary>
        /// Runs when the candidate takes the refuse choice. It triggers the refusal moral acts and
        /// gives both leaders an emotion aimed solely at the refuser, scaled by the stored PWC
        /// delta.
        /// </summary>
        public void RefuseToSupport(CombatPlanForSide plan, PossibleSupporter supporter)
        {
            EventUpdate update = Game.Events.OpenUpdate(plan.SupportRefusedUpdateName, ContextWhileOpen.Normal);
            // Unlike the accept path, the update is placed at the refuser's location. The fleet's
            // star system goes in only as a parameter.
            update.SetLocation(supporter.Character.Location);
            update.AddRelatedCharacter(supporter.Character, MinimumImportance.High, "RefusingCharacter");
            update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, "AskingCharacter");
            update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.High, null);

            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            update.SetParameter("EnemyCharacter", plan.OpponentFleet.FleetLeader);
            update.SetParameter("StarSystem", plan.Fleet.Location);

            MoralityDom.TriggerMoralActs(update, SupportMoralActFactory.GetMoralActsIfRefuse(supporter.Character, plan));

            EmotionDom.AddEventEmotion(update, "Combat.RefusedToAssistEmotion",
                plan.Fleet.FleetLeader, ResponsibleParty.Solely(supporter.Character, 1.0f), supporter.ImpactAsPWCDelta);
            EmotionDom.AddEventEmotion(update, "Combat.RefusedToAssistOpponentEmotion",
                plan.OpponentFleet.FleetLeader, ResponsibleParty.Solely(supporter.Character, 1.0f), supporter.ImpactAsPWCDelta);

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Used when the candidate's house cannot join the fleet. It mirrors RefuseToSupport with
        /// its own update name and the same two emotions. No moral acts are triggered, so this path
        /// does not count as a moral refusal.
        /// </summary>
        private void CannotSupport(CombatPlanForSide plan, PossibleSupporter supporter)
        {
            EventUpdate update = Game.Events.OpenUpdate("Combat.RefuseSupportNoPersonnelUpdate", ContextWhileOpen.Normal);
            update.SetLocation(supporter.Character.Location);
            update.AddRelatedCharacter(supporter.Character, MinimumImportance.High, "RefusingCharacter");
            update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, "AskingCharacter");
            update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.High, null);

            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            update.SetParameter("EnemyCharacter", plan.OpponentFleet.FleetLeader);
            update.SetParameter("StarSystem", plan.Fleet.Location);

            EmotionDom.AddEventEmotion(update, "Combat.RefusedToAssistEmotion",
                plan.Fleet.FleetLeader, ResponsibleParty.Solely(supporter.Character, 1.0f), supporter.ImpactAsPWCDelta);
            EmotionDom.AddEventEmotion(update, "Combat.RefusedToAssistOpponentEmotion",
                plan.OpponentFleet.FleetLeader, ResponsibleParty.Solely(supporter.Character, 1.0f), supporter.ImpactAsPWCDelta);

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// A per-candidate snapshot built by IdentifyPossibleSupporters and read by the ask,
        /// accept, refuse and no-personnel paths.
        /// </summary>
        public class PossibleSupporter
        {
            public Character Character;
            /// <summary>
            /// True when the fleet's leading house is master of the candidate's house.
            /// </summary>
            public bool FleetLeaderIsMaster;
            public List<MoralActOutcome> PredictedMoralActOutcomeListIfTrade;
            /// <summary>
            /// Holds only the favour outcomes predicted for supporting.
            /// </summary>
            public List<MoralActOutcome> PredictedMoralActOutcomeListIfAcceptDelta;
            public List<MoralActOutcome> PredictedMoralActOutcomeListIfRefuse;
            public FleetStrength AdditionalStrength;
            /// <summary>
            /// The PWC change computed from the current attacking strength plus AdditionalStrength,
            /// against the opponent's projected strength. It is used to scale every emotion this
            /// code adds.
            /// </summary>
            public float ImpactAsPWCDelta;
        }
    }
}
