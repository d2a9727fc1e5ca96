/*
 * Implements deposing the ruler of a non-capital star system in the actor's faction, both as a
 * direct action and as a way to press a ruling claim. Do opens a decision for the system's current
 * leader: back off, choose a replacement from eligible candidates, or create a new character. The
 * chosen path runs ReactToDepose, where the ruler decides to accept (InstallRuler), resist
 * (ResistDepose, then InstallRuler or RulerDeposeFailed after combat) or rebel (Rebellion). Weight
 * trees built in the constructor score each choice. An optional deposeThreatOutcomes list flows
 * through every step; when given, it is converted with ThreatToActual instead of triggering fresh
 * DeposedRulerCrime acts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Politics;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    /// <summary>
    /// Registers itself with ClaimsDom on construction, so the claim system reaches the depose flow
    /// through the IClaimPressingActionFactory members at the end of the class.
    /// </summary>
    internal class DeposeRuler : IClaimPressingActionFactory
    {
        /// <summary>
        /// Domain references are resolved once in the constructor, so the domains must already be
        /// registered in Game.Domains when this object is built.
        /// </summary>
        readonly Game Game;
        readonly PoliticsDom PoliticsDom;
        readonly MoralityDom MoralityDom;
        readonly EmotionDom EmotionDom;
        readonly CoreDom CoreDom;
        readonly CombatDom CombatDom;
        readonly ClaimsDom ClaimsDom;
        readonly Engine.OpinionSys.OpinionDom OpinionDom;
        readonly SocialStatusDom SocialStatusDom;

        /// <summary>
        /// These four factories are built in the constructor and are used only in ResistDepose,
        /// where they become the combat context's acts for helping or refusing to help the attacker
        /// or the defender.
        /// </summary>
        SimpleMoralActFactory RefusedAssistAttackCrime;
        SimpleMoralActFactory AssistAttackFavour;
        SimpleMoralActFactory RefusedAssistDefenseCrime;
        SimpleMoralActFactory AssistDefenseFavour;

        /// <summary>
        /// Shared by every step that records the depose as a moral act: choice previews in Do and
        /// GetAcceptDemandChoice, and the acts or threat conversions in InstallRuler, Rebellion and
        /// RulerDeposeFailed.
        /// </summary>
        public DeposedRulerCrime DeposedRulerCrime { get; private set; }

        /// <summary>
        /// Weight trees read named context entries such as Actor, Candidate, Leader and StarSystem,
        /// which the decisions and choices supply through weightContext and ExtendContext.
        /// </summary>
        ICalculationNode DoNotDeposeChoiceWeightCalculation;
        ICalculationNode ChooseHeadChoiceWeightCalculation;
        ICalculationNode CreateHeadChoiceWeightCalculation;
        ICalculationNode AcceptDeposeWeight;
        ICalculationNode ResistDeposeWeight;
        ICalculationNode DeposeRebellionWeight;
        /// <summary>
        /// Constant weight of 1 for the choice built in GetAcceptDemandChoice.
        /// </summary>
        ICalculationNode AcceptClaimDemandWeight = new ConstantValue(1f);

        /// <summary>
        /// Each calculation tree is built once here and reused by every decision this instance
        /// opens.
        /// </summary>
        public DeposeRuler(Game game)
        {
            Game = game;

            MoralityDom = Game.Domains.Get<MoralityDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
            OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

            // Registration happens before the fields below are assigned, so the factory is already
            // registered while its moral act factories and weight trees are still null.
            ClaimsDom.AddClaimPressingFactory(this);

            // The attack-side refusal is a plain crime worth -2, while the defense-side refusal
            // also gets a kinship rule with -2, and the two favours each get a moral rule worth 2
            // (the defense favour also has the kinship rule).
            RefusedAssistAttackCrime = new SimpleMoralActFactory(Game, "Politics.Depose.RefusedAssistAttackCrime",
                MoralActType.Crime, -2);
            AssistAttackFavour = new SimpleMoralActFactory(Game, "Politics.Depose.AssistAttackFavour",
                MoralActType.Favour, new MoralRuleFactory(Game, "Politics.Depose.AssistAttackFavourMoralRule", 2));
            RefusedAssistDefenseCrime = new SimpleMoralActFactory(Game, "Politics.Depose.RefusedAssistDefenseCrime",
                MoralActType.Crime, -2, new KinshipMoralRuleFactory(Game, -2));
            AssistDefenseFavour = new SimpleMoralActFactory(Game, "Politics.Depose.AssistDefenseFavour",
                MoralActType.Favour, new MoralRuleFactory(Game, "Politics.Depose.AssistDefenseFavourMoralRule", 2),
                new KinshipMoralRuleFactory(Game, -2));

            DeposedRulerCrime = new DeposedRulerCrime(Game);

            // The back-off weight sums approvals mapped from -2..2 onto 0..4, kinship mapped from
            // 0..0.85 onto 0..1, a ruling claim mapped onto 0..0.25, and a constant 2. The sum
            // therefore lies between 2 and 7.25 before the Power node with 3.5 is applied. For
            // example, approvals of 0, no kinship and no claim give 2 + 2 = 4.
            DoNotDeposeChoiceWeightCalculation = new Power(3.5f, new Sum(
                new LinearMapClamp(new AdjSumMutualApprovals(Game, "Actor",
                        "Candidate"), -2f, 2f,
                    0f, 4f), // not too bad relationshipwise
                new LinearMapClamp(new AdjKinshipFactor(Game, "Actor",
                    "Candidate", false), 0f, 0.85f, 0, 1), // high kinship
                new LinearMapClamp(new HasRulingClaim("Candidate", "StarSystem"), 0, 1f,
                    0f, 0.25f), // ruling claim
                new ConstantValue(2f) // constant
            ));
            // Each candidate is scored like the back-off choice, plus three further terms:
            // revengeable crimes mapped from -20..-4 onto 0..1, a political comfort heuristic
            // clamped to -6..6, and an extra constant of 0.25. Without the comfort term the sum
            // runs from 2.25 to 7.5, so comfort can move it by up to 6 in either direction.
            ChooseHeadChoiceWeightCalculation = new Power(3.5f, new Sum(
                new LinearMapClamp(new AdjSumMutualApprovals(Game, "Actor",
                        "Candidate"), -2f, 2f,
                    0f, 4f), // not too bad relationshipwise
                new LinearMapClamp(new AdjKinshipFactor(Game, "Actor",
                    "Candidate", false), 0f, 0.85f, 0, 1), // high kinship
                new LinearMapClamp(new RevengeableCrimesCalc(Game, "Candidate"), -20, -4,
                    0, 1), // not too many revengeable crimes
                new Clamp(-6, 6,
                    new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrengthFromChoice(
                        "Actor"))), // political comfort evaluation
                new LinearMapClamp(new HasRulingClaim("Candidate", "StarSystem"), 0,
                    1f, 0, 0.25f), // ruling claim
                new ConstantValue(2f), // constant
                new ConstantValue(0.25f) // constant
            ));
            // Creating a new ruler has no candidate, so only constants (2 + 1 + 2 + 0.25 = 5.25)
            // and the clamped comfort term remain. The sum ranges from -0.75 to 11.25, and a
            // neutral comfort of 0 gives 5.25.
            CreateHeadChoiceWeightCalculation = new Power(3.5f, new Sum(
                    new ConstantValue(2f), // constant
                    new Clamp(-6, 6,
                        new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrengthFromChoice(
                            "Actor"))) // political comfort evaluation
                    ,
                    new ConstantValue(1f), // constant
                    new ConstantValue(2f), // constant
                    new ConstantValue(0.25f) // constant
                ));

            // The ruler's acceptance is 1.5 multiplied by three factors. Approval of the leader
            // maps -1, 0, 1 onto 0.5, 1, 2. Kinship with the leader maps 0..0.85 onto 1..1.5. The
            // Cowardly trait value maps -1, 0, 1 onto 1.35, 1, 0.75. Example: approval 1, full
            // kinship and a trait value of 0 give 1.5 × 2 × 1.5 × 1 = 4.5.
            AcceptDeposeWeight = new Multiply(1.5f, new ThreePointMapClamp(
                new AdjApprovalTo(Game, "Actor", "Leader"), -1f, 0f, 1f, 0.5f,
                1f, 2f),
            new LinearMapClamp(
                new AdjKinshipFactor(Game, "Actor", "Leader", false), 0f, 0.85f,
                1, 1.5f),
            new ThreePointMapClamp(
                new HasTrait<Cowardly>(Game, "Actor"), -1f, 0f, 1f, 1.35f, 1f, 0.75f));

            // reaction only happens when someone gets deposed or they refuse to accept the decision, so there doesn't have to be an increased chance to refuse, since it might be unnecessarily high

            ResistDeposeWeight = new Multiply(96f, new Cube(
                new CalcPWC(Game, new DomainMilitaryStrength(Game, "Actor", false, false, null),
                new DomainMilitaryStrength(Game, "Leader", false, false, "Actor")))
            // the more power I have, the higher the chance will be that I resist and vice versa
            );

            // The rebellion weight is 32 times the cube of a sum of three terms. The leader's
            // approval of themselves maps -1, 0, 1 onto 1, 0.25, 0; the leader's approval of the
            // actor maps onto 0, 0.25, 1; moral strength maps -1..0 onto 0..0.5. With every input
            // at 0 the sum is 0.25 + 0.25 + 0.5 = 1, giving 32. The largest possible sum, 2.5,
            // gives 32 × 15.625 = 500.
            DeposeRebellionWeight = new Multiply(32f, new Cube(
                new Sum(
                    new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Leader",
                        "Leader"), -1f, 0f, 1f, 1f, 0.25f, 0f), // approve of leader
                    new ThreePointMapClamp(
                        new PoliticalApprovalHeuristic(Game, "Leader", "Actor"), -1f,
                        0f, 1f, 0f, 0.25f, 1f), // dont like the new person
                    new LinearMapClamp(
                        new AdjMoralStrengthFromChoice("Actor")
                        , -1f, 0f, 0f, 0.5f) // morally doesnt agree with the decision
                )
            ));
        }

        /// <summary>
        /// Only the actor and the system are checked; every failing case returns InvalidHide rather
        /// than a visible invalid state, so the action simply is not offered.
        /// </summary>
        internal VisibleValidity CanDeposeRuler(Character actor, StarSystem starSystem, LazyText invalidReason)
        {
            if (actor == null || starSystem == null)
            {
                return VisibleValidity.InvalidHide;
            }

            // The actor must be current and a faction leader, and the system must belong to the
            // actor's faction and must not be its capital. CanPressDirectly repeats the same
            // checks for claims.
            if (!actor.IsCurrent() || !actor.IsLeader())
            {
                return VisibleValidity.InvalidHide;
            }

            if (actor.GetFaction() != starSystem.Faction ||
                starSystem.IsCapitalSystem())
            {
                return VisibleValidity.InvalidHide;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Every depose action uses AP_Large, and each choice in Do that actually deposes also
        /// carries AP_Large as its own cost.
        /// </summary>
        public Cost Cost => Engine.Actions.Cost.AP_Large;
        string IClaimPressingActionFactory.DemandActionName => "Politics.DeposeRuler.DemandAction";
        string IClaimPressingActionFactory.ChampionActionName => "Politics.DeposeRuler.ChampionAction";

        /// <summary>
        /// The deposing actor is not a parameter; it is always the system's current leader, and the
        /// target is the system's legal ruler. canBackOff controls whether a refuse choice is
        /// offered. Pass deposeThreatOutcomes when the depose was already threatened, so its
        /// outcomes are converted later instead of new crime outcomes being previewed and
        /// triggered.
        /// </summary>
        public void Do(StarSystem starSystem, bool canBackOff = true, IEnumerable<MoralActOutcome> deposeThreatOutcomes = null)
        {
            Character actor = starSystem.GetCurrentLeader();
            Character targetCharacter = starSystem.GetLegalRuler();

            // The refund runs before the decision opens, while the choices that depose set their
            // own AP_Large cost.
            Cost.Refund(actor);

            // create update
            // favours decision
            // - choose replacement
            // - - consult 
            // - - nominate
            // - - create
            // - call head of replacement house to hq
            // event to react to overthrow
            // accept
            // - the new ruler invested/confirm head of ruling house
            // Resist
            // - consult commander
            // - combat or abdicate
            // - pretender branch
            // Rebel
            // - combat
            // - succession

            EventUpdate update = Game.Events.OpenUpdate("Politics.Depose.ChooseReplacementDecisionUpdate");
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(actor, "Leader");
            update.AddRelatedCharacter(targetCharacter, "TargetCharacter");
            update.SetParameter("Ruler", targetCharacter);
            // The decision belongs to the actor. StarSystem is placed in the shared weight
            // context, and each choice adds Candidate through ExtendContext so that the weight
            // trees can resolve it.
            var decision = new Decision(actor, weightContext: new RefList
            {
                {"StarSystem", starSystem},
            });
            
            // don't depose
            if (canBackOff)
            {
                // Choosing this has no action, so the ruler stays. The legal ruler is used as the
                // Candidate, so the back-off weight measures the actor's feeling toward the
                // current ruler. DoNotFilter is set on this choice only.
                decision.AddChoice(new DecisionChoice(Game, "Politics.Depose.RefuseChoice", (Action)null,
                    new DecisionChoice.Config
                    {
                        WeightCalculation = DoNotDeposeChoiceWeightCalculation,
                        ParameterDictionary = update.GetParameterDictionary(),
                        DoNotFilter = true,
                        ExtendContext = new RefList
                        {
                            {"Candidate", targetCharacter},
                        },
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(targetCharacter, typeof(JusticePanel)),
                            new SuggestedInfo(starSystem, typeof(SystemClaimsPanel)),
                        }
                    }));
            }

            // Each candidate's outcome list is kept here so that all lists are disposed together
            // after the decision is closed. 1024 is the capacity passed to the pool.
            using (var moralStore = PooledList<PooledList<MoralActOutcome>>.Get(1024))
            {
                // depose and choose new ruler
                foreach (Character availableCandidate in PoliticsDom.Head.AppointHead.AppendCharactersThatCanBeAppointedToRuler(actor, starSystem, Telmetra.StarDynasties.Engine.Utility.FrameworkExtensions.Yield(targetCharacter)))
                {
                    // A new parameter dictionary per candidate keeps each choice's text parameters
                    // separate. IsRulingHouse is always true here.
                    var parameterDictionary = new Dictionary<string, object>();

                    parameterDictionary["StarSystem"] = starSystem;
                    parameterDictionary["IsRulingHouse"] = true;
                    parameterDictionary["TargetCharacter"] = targetCharacter;
                    parameterDictionary["Candidate"] = availableCandidate;
                    // PressedClaims is set only when the candidate holds a ruling claim on this
                    // system, so choices for candidates without a claim do not get that parameter.
                    var claim = availableCandidate.Get<Simulation.Claims.Components.CharacterClaims>().GetRulingClaim(starSystem);
                    if (claim!= null)
                    {
                        parameterDictionary["PressedClaims"] = new ClaimSuffix(claim);
                    }

                    // Each list starts with the make-head favour outcomes. The depose crime
                    // outcomes are added only when no threat outcomes were passed in, because a
                    // threatened depose converts its existing outcomes instead.
                    var outcomes = PooledList<MoralActOutcome>.Get(32);
                    moralStore.Add(outcomes);
                    outcomes.AddRange(PoliticsDom.MakeHeadFavour.GetOutcomes(actor, availableCandidate));

                    if (deposeThreatOutcomes == null)
                    {
                        outcomes.AddRange(MoralityDom.GetOutcomes(
                            DeposedRulerCrime.GetMoralActs(actor, targetCharacter, availableCandidate)));
                    }

                    // The closure captures this candidate; choosing it passes the decision on to
                    // the ruler through ReactToDepose, with the actor blamed.
                    decision.AddChoice(new DecisionChoice(Game, "Politics.Depose.ChooseReplacementChoice", () =>
                    {
                        ReactToDepose(targetCharacter, availableCandidate, actor, deposeThreatOutcomes);
                    }, new DecisionChoice.Config()
                    {
                        Cost = Engine.Actions.Cost.AP_Large, RelatedCharacterList = new List<Character>
                        {
                            availableCandidate,
                        },
                        ParameterDictionary = parameterDictionary,
                        MoralActOutcomeList = outcomes,
                        ExtendContext = new RefList
                        {
                            {"Candidate", availableCandidate},
                        },
                        WeightCalculation = ChooseHeadChoiceWeightCalculation,
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(availableCandidate, typeof(JusticePanel)),
                            new SuggestedInfo(starSystem, typeof(SystemClaimsPanel))
                        }
                    }));
                }

                // The create-replacement choice is added only when no candidate was found, that is
                // when the back-off choice is the only one, or no choice exists when backing off
                // is disallowed.
                if (decision.NumChoices == (canBackOff ? 1 : 0))
                {
                    // depose and create new ruler
                    decision.AddChoice(new DecisionChoice(Game, "Politics.Depose.CreateReplacementChoice", () =>
                    {
                        // A new character is created in the actor's house, with age bounds taken
                        // from PersonalDom.AdultAge and MarriageEvent.AristocratMaxAge and a sex
                        // chosen at random from 0 and 1. The character is then used as the
                        // replacement.
                        Character newCharacter = CoreDom.NodeChanges.CreateCharacter(PersonalDom.AdultAge,
                            MarriageEvent.AristocratMaxAge, (BiologicalSex) (Game.Random.Next(2) == 0 ? 0 : 1), null, null,
                            actor.House);
                        ReactToDepose(targetCharacter, newCharacter, actor, deposeThreatOutcomes);
                    }, new DecisionChoice.Config
                    {
                        Cost = Engine.Actions.Cost.AP_Large,
                        MoralActOutcomes = deposeThreatOutcomes == null
                            ? MoralityDom.GetOutcomes(DeposedRulerCrime.GetMoralActs(actor, targetCharacter, null))
                            : null,
                        WeightCalculation = CreateHeadChoiceWeightCalculation,
                    }));
                }

                // The update must be closed as a decision before the pooled outcome lists are
                // released, because the choices refer to those lists.
                Game.Events.CloseAsDecision(update, decision);
                MemoryHelper.DisposeContentsAndClear(moralStore);
            }

        }

        /// <summary>
        /// originalLeader is the leader who started the depose, and blamedCharacter is passed on to
        /// the appointment. Ruler and leader are read before any house changes, so the update names
        /// the ruler who is being removed.
        /// </summary>
        public void InstallRuler(StarSystem starSystem, Character replacingCharacter, bool wasJustConquered,
            Character blamedCharacter, Character originalLeader,
            IEnumerable<MoralActOutcome> deposeThreatOutcomes = null)
        {
            // The house, faction, ruler and leader all come from the system's ruling house as it
            // stands at call time.
            House house = starSystem.RulingHouse;
            Faction faction = house.GetFaction();
            Character ruler = starSystem.GetLegalRuler();
            Character currentLeader = faction.GetCurrentLeader();

            EventUpdate update = Game.Events.OpenUpdate("RulerDeposedUpdate");
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(originalLeader,minImportance: MinimumImportance.High, "Leader");
            update.AddRelatedCharacter(ruler,minImportance: MinimumImportance.Medium, "Ruler");
            update.AddRelatedCharacter(replacingCharacter, minImportance: MinimumImportance.Medium, "Replacement");
            // MinimumTwo is used here, while the reaction update in ReactToDepose uses Minimum.
            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;

            // Without threat outcomes, the crime acts are triggered now, with wasJustConquered
            // passed through; with threat outcomes, those outcomes are converted to actual acts.
            // Either way, the resulting list is iterated below.
            if (deposeThreatOutcomes == null)
            {
                deposeThreatOutcomes = MoralityDom.TriggerMoralActs(update,
                    DeposedRulerCrime.GetMoralActs(originalLeader, ruler, replacingCharacter, wasJustConquered), false);
            }
            else
            {
                DeposedRulerCrime.ThreatToActual(deposeThreatOutcomes);
            }

            // The replacement is added as a conspirator to every outcome, whether the outcome was
            // just triggered or converted from a threat.
            foreach (MoralActOutcome outcome in deposeThreatOutcomes)
            {
                outcome.AddConspirator(replacingCharacter);
            }

            // When the replacement does not already rule, each head of the old house gets an
            // emotion for the drop from Ruling to Noble, with the original leader fully
            // responsible.
            if (!replacingCharacter.IsRuler())
            {
                foreach (Character currentHead in house.HeadList)
                {
                    EmotionDom.AddEmotion(new HeadRankChangedEmotion(Game, update, currentHead,
                        new List<ResponsibleParty> {new ResponsibleParty(originalLeader, 1f)}, HouseType.Ruling,
                        HouseType.Noble));
                }
            }

            // The update is closed before the house changes below, so those changes happen after
            // the event is recorded.
            Game.Events.CloseUpdate(update);

            // A replacement who already rules legally moves their own house here and makes it the
            // ruling house. A fresh ruling house is then generated at that house's old home
            // system, and a head is chosen for it by decision. Any other replacement is appointed
            // head of a newly generated ruling house at this system.
            if (replacingCharacter.IsRuler() && replacingCharacter.IsLegal())
            {
                // establish new ruling house
                House newHouse = replacingCharacter.House;
                // The old home system must be read before ChangeHomeSystemOfHouse moves the house,
                // because it is then used as the seat of the house that fills the gap.
                StarSystem oldHousesHomeSys = newHouse.HomeSystem;
                CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(newHouse, starSystem);
                CoreDom.EdgeChanges.SetRulingHouse(newHouse);
                using (NewHouseArgs newArgs = NewHouseArgs.Get(oldHousesHomeSys))
                {
                    newArgs.SetAsRulingHouse = true;
                    House replacingHouse = PoliticsDom.GenerateNew.NewHouse(newArgs);
                    PoliticsDom.Head.AppointHead.AppointDecision(false,currentLeader,oldHousesHomeSys,
                        replacingHouse,null,null, null);
                }
            }
            else
            {
                // In this branch the new house is generated at the deposed system itself, and the
                // replacement is appointed directly, with blamedCharacter passed as responsible.
                using (NewHouseArgs newArgs = NewHouseArgs.Get(starSystem))
                {
                    newArgs.SetAsRulingHouse = true;
                    House replacingHouse = PoliticsDom.GenerateNew.NewHouse(newArgs);
                    PoliticsDom.Head.AppointHead.Appoint(currentLeader, replacingCharacter, replacingHouse, blamedCharacter);
                }
            }
        }

        /// <summary>
        /// Run when the leader chooses a replacement, when a claim demand is accepted, and when a
        /// claim is championed. The system, ruler and leader are all read from legalRuler's house,
        /// so the deciding ruler is that house's current head.
        /// </summary>
        public void ReactToDepose(Character legalRuler, Character chosenReplacement,
            Character blamedCharacter, IEnumerable<MoralActOutcome> deposeThreatOutcomes = null)
        {
            // update
            // decision
            // - accept
            // - resist
            // - rebel plan

            House house = legalRuler.House;
            // The system is the home system of the legal ruler's house, not one passed in by the
            // caller.
            StarSystem starSystem = house.HomeSystem;
            Character ruler = house.GetCurrentHead();
            Character leader = house.GetCurrentLeader();

            // The header update provides no context and wraps the reaction update, which is opened
            // inside it. The two must be closed in reverse order, as done at the end of this
            // method.
            EventUpdate headerUpdate = Game.Events.OpenUpdate("Politics.DeposeRuler.HeaderUpdate",
                ContextWhileOpen.DoesntProvideContext);
            headerUpdate.SetLocation(starSystem, null);
            headerUpdate.SetParameter("Ruler", ruler);
            EventUpdate update = Game.Events.OpenUpdate("Politics.DeposeRuler.ReactionUpdate");
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(leader,minImportance: MinimumImportance.High, "Leader");
            update.AddRelatedCharacter(ruler,minImportance: MinimumImportance.Medium, "Ruler");
            update.AddRelatedCharacter(chosenReplacement, minImportance: MinimumImportance.Medium, "Replacement");
            update.ImportanceAlgorithm = UpdateImportanceAlgo.Minimum;
            // The deposed house's heads and the chosen replacement each get an event emotion that
            // blames only the leader, and the replacement also gets a social status event.
            EmotionDom.AddEventEmotion(update, "Politics.DeposeRuler.DeposeEmotion", house.HeadList, ResponsibleParty.Solely(leader));
            EmotionDom.AddEventEmotion(update, "Politics.DeposeRuler.ChosenReplacementEmotion", chosenReplacement, ResponsibleParty.Solely(leader));
            SocialStatusDom.AddEvent("Politics.DeposeRuler.ChosenReplacementStatusEvent",update,chosenReplacement);
            
            // The ruler decides, with Leader in the weight context so that the approval, kinship
            // and strength terms can resolve it. Actor in those trees therefore refers to the
            // ruler.
            var decision = new Decision(ruler, weightContext: new RefList
            {
                {"Leader", leader},
            });
            
            // Accepting installs the replacement straight away and credits the leader as the
            // original leader.
            decision.AddChoice(new DecisionChoice(Game, "Politics.DeposeRuler.AcceptDeposeChoice", () =>
            {
                InstallRuler(starSystem, chosenReplacement,false, blamedCharacter, leader, deposeThreatOutcomes);
            }, new DecisionChoice.Config()
            {
                WeightCalculation = AcceptDeposeWeight,
            }));
            // Resisting leads to combat; the result then decides between InstallRuler and
            // RulerDeposeFailed.
            decision.AddChoice(new DecisionChoice(Game, "Politics.DeposeRuler.ResistDeposeChoice", () =>
            {
                ResistDepose(starSystem, chosenReplacement, blamedCharacter, deposeThreatOutcomes);
            }, new DecisionChoice.Config()
            {
                WeightCalculation = ResistDeposeWeight,
            }));
            // Only the rebel choice previews moral outcomes: the ruler rebellion crime of the
            // ruler against the leader.
            decision.AddChoice(new DecisionChoice(Game, "Politics.DeposeRuler.RebelChoice", () =>
            {
                Rebellion(starSystem, chosenReplacement, deposeThreatOutcomes);
            }, new DecisionChoice.Config()
            {
                WeightCalculation = DeposeRebellionWeight,
                MoralActOutcomes = PoliticsDom.RulerRebellion.RulerRebellionCrime.GetOutcomes(ruler, leader)
            }));

            // After the decision is closed, the header copies its presentation from that last
            // child before it is closed itself.
            Game.Events.CloseAsDecision(update, decision,true);
            Game.Events.CopyPresentationFromLastChild();
            Game.Events.CloseUpdate(headerUpdate);
        }

        /// <summary>
        /// Combat is fought between the house of the legal ruler's house leader (attacker) and the
        /// legal ruler's house (defender), at that house's home system. The leader read here
        /// becomes originalLeader on either outcome.
        /// </summary>
        void ResistDepose(StarSystem starSystem, Character chosenReplacement, Character blamedCharacter, 
            IEnumerable<MoralActOutcome> deposeThreatOutcomes)
        {
            // combat
            // succession
            Character legalRuler = starSystem.GetLegalRuler();
            Character leader = starSystem.GetCurrentLeader();
            var combatContext = new CombatContext(Game);
            combatContext.AttackingHouse = legalRuler.House.GetCurrentLeader().House;
            combatContext.DefendingHouse = legalRuler.House;
            combatContext.StarSystem = legalRuler.House.HomeSystem;
            // The defender gets a free support request, and the attacker does not start with
            // surprise. The update names and moral act factories decide how the request for allies
            // is shown and judged.
            combatContext.HasDefenderFreeSupportRequest = true;
            combatContext.AskForAttackSupportUpdateName = "Depose.SupportAttackDecisionUpdate";
            combatContext.AskForDefenseSupportUpdateName = "Depose.SupportDefenseDecisionUpdate";
            combatContext.AttackSupportAcceptedUpdateName = "Depose.AcceptedAttackSupportUpdate";
            combatContext.DefenseSupportAcceptedUpdateName = "Depose.AcceptedDefenseSupportUpdate";
            combatContext.AttackSupportRefusedUpdateName = "Depose.RefusedAttackSupportUpdate";
            combatContext.DefenseSupportRefusedUpdateName = "Depose.RefusedDefenseSupportUpdate";
            combatContext.AssistInAttackNice = AssistAttackFavour;
            combatContext.AssistInDefenseNice = AssistDefenseFavour;
            combatContext.AssistInAttackNasty = RefusedAssistAttackCrime;
            combatContext.AssistInDefenseNasty = RefusedAssistDefenseCrime;
            combatContext.AttackerStartsWithSurprise = false;
            // An attacker win installs the chosen replacement. A loss sends the home system of the
            // legal ruler's house to RulerDeposeFailed.
            CombatResult outcome = CombatDom.DoCombat(combatContext);
            if (outcome.WasAttackerWinner)
            {
                InstallRuler(starSystem, chosenReplacement, false, blamedCharacter, leader, deposeThreatOutcomes);
            }
            else
            {
                RulerDeposeFailed(legalRuler.House.HomeSystem, chosenReplacement, leader, deposeThreatOutcomes);
            }
        }

        /// <summary>
        /// The ruler rebels instead of answering the demand. The depose crime is still recorded,
        /// either as new acts or by converting the threat outcomes, before RulerRebellion.Rebel
        /// runs for the current ruler.
        /// </summary>
        void Rebellion(StarSystem starSystem, Character chosenReplacement, IEnumerable<MoralActOutcome> deposeThreatOutcomes)
        {
            Character leader = starSystem.GetCurrentLeader();
            Character legalRuler = starSystem.GetLegalRuler();
            // The update names the current ruler, while the crime acts below use the legal ruler.
            Character currentRuler = starSystem.GetCurrentRuler();
            EventUpdate update = Game.Events.OpenUpdate("Politics.DeposeRuler.RebellionUpdate");
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(leader, minImportance: MinimumImportance.Medium, "Leader");
            update.AddRelatedCharacter(currentRuler, minImportance: MinimumImportance.Medium, "Ruler");

            // Both false flags are passed to DeposedRulerCrime.TriggerMoralActs here; the other
            // paths pass their own arguments.
            if (deposeThreatOutcomes == null)
            {
                DeposedRulerCrime.TriggerMoralActs(update, leader, legalRuler, chosenReplacement, false, false);
            }
            else
            {
                DeposedRulerCrime.ThreatToActual(deposeThreatOutcomes);
            }

            PoliticsDom.RulerRebellion.Rebel(currentRuler);
            
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// After a failed forced depose, the system leaves its faction. A new faction is created at
        /// the system, and it joins the old faction's league unless the old faction is the master
        /// faction.
        /// </summary>
        void RulerDeposeFailed(StarSystem starSystem, Character chosenReplacement,
            Character originalLeader, IEnumerable<MoralActOutcome> deposeThreatOutcomes)
        {
            Faction faction = starSystem.RulingHouse.GetFaction();
            Character legalRuler = starSystem.GetLegalRuler();
            EventUpdate update = Game.Events.OpenUpdate("RulerDeposeFailedUpdate");
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(originalLeader, minImportance: MinimumImportance.Low, "Leader");
            update.AddRelatedCharacter(legalRuler, minImportance: MinimumImportance.Low, "Ruler");
            update.SetParameter("Faction", faction);
            Faction newFaction = PoliticsDom.Faction.CreateNewFaction(starSystem, faction.IsMasterFaction() ? null :faction.League);
            update.SetParameter("NewFaction", newFaction);
            // LostFromSystems is the old faction's listed system count plus one, and LostToSystems
            // is the count itself. For example, with 5 listed systems the parameters are 6 and 5.
            update.SetParameter("LostFromSystems", faction.SystemList.Count() + 1);
            update.SetParameter("LostToSystems", faction.SystemList.Count());
            // The depose crime is recorded even though the depose failed, as new acts or by
            // converting the threat outcomes.
            if (deposeThreatOutcomes == null)
            {
                MoralityDom.TriggerMoralActs(update, DeposedRulerCrime.GetMoralActs(originalLeader, legalRuler, chosenReplacement));
            }
            else
            {
                DeposedRulerCrime.ThreatToActual(deposeThreatOutcomes);
            }
            // Every leader of the old faction gets a system-lost emotion for this single system,
            // blaming only the legal ruler.
            foreach (Character factionLeader in faction.LeaderList)
            {
                EmotionDom.AddEmotion(new SystemLostEmotion(Game, update, factionLeader, ResponsibleParty.Solely(legalRuler), starSystem.Yield(), faction.SystemList.Count(), 1f));
            }

            // The social status event for losing the system goes to the original leader who
            // attempted the depose.
            SocialStatusDom.AddEvent(SystemLostStatusEvent.Get(Game,update,originalLeader,starSystem));
            Game.Events.CloseUpdate(update);
        }
        
        /// <summary>
        /// The same conditions as CanDeposeRuler, applied to the claimed system, plus the claimant
        /// must not already rule. Any claim that is not a RulingClaim returns false.
        /// </summary>
        bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
        {
            return claim is RulingClaim rulingClaim && actor.IsLeader() && actor.IsCurrent() &&
                   actor.GetFaction() == rulingClaim.ClaimedSystem.Faction && !rulingClaim.ClaimedSystem.IsCapitalSystem() &&
                   !rulingClaim.Claimant.IsRuler();
        }

        /// <summary>
        /// The character who loses is the one currently exercising the claim.
        /// </summary>
        Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
        {
            return claim.CurrentExerciser;
        }

        /// <summary>
        /// Builds the choice offered to a character who accepts a claim demand. Taking it starts
        /// ReactToDepose for the claimed system with the claimant as replacement and
        /// blamedCharacter as the blamed party. No threat outcomes are passed, so the later steps
        /// trigger new crime acts.
        /// </summary>
        DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter,
            Character acceptingCharacter, Claim claim)
        {
            // The cast assumes the claim is a RulingClaim, as CanPressDirectly requires for this
            // factory.
            var rulingClaim = claim as RulingClaim;
            return new DecisionChoice(Game, "Politics.DeposeRuler.DemandedChoice", () =>
            {
                ReactToDepose(rulingClaim.ClaimedSystem.GetLegalRuler(), rulingClaim.Claimant, blamedCharacter);
            }, new DecisionChoice.Config
            {
                ParameterDictionary = new Dictionary<string, object>
                {
                    {"TargetSystem", rulingClaim.ClaimedSystem},
                    {"Claim", rulingClaim},
                    {"Claimant", rulingClaim.Claimant}
                },
                MoralActOutcomes =
                    DeposedRulerCrime.GetOutcomes(acceptingCharacter,
                        rulingClaim.ClaimedSystem.GetLegalRuler(), rulingClaim.Claimant),
                WeightCalculation = AcceptClaimDemandWeight
            });
        }

        /// <summary>
        /// Championing starts the ruler's reaction at once, with the actor blamed, and skips the
        /// leader's replacement decision in Do.
        /// </summary>
        void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
        {
            var rulingClaim = claim as RulingClaim;
            ReactToDepose(rulingClaim.ClaimedSystem.GetLegalRuler(), rulingClaim.Claimant, actor);
        }

        /// <summary>
        /// Returns the moral acts for the actor deposing the claimed system's legal ruler in favour
        /// of the claimant, the same acts GetAcceptDemandChoice previews as outcomes.
        /// </summary>
        IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
        {
            var rulingClaim = claim as RulingClaim;
            return DeposedRulerCrime.GetMoralActs(actor, rulingClaim.ClaimedSystem.GetLegalRuler(), rulingClaim.Claimant);
        }
    }
}
