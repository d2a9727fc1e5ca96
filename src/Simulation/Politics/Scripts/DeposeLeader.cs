/*
 * Lets a league's current archon remove the legal leader of another faction in the same league and
 * install a replacement. Do gives the archon a decision with a refuse choice, one choice per
 * appointable candidate, or a choice that creates a new character. Picking a replacement leads to
 * ReactToDepose, where the deposed faction's leader may accept (InstallLeader), resist in combat
 * (ResistDepose, then InstallLeader or RulerDeposeFailed), leave the league and face war
 * (BecomeIndependent), or rebel. The object registers itself with ClaimsDom, so leading claims can
 * be demanded or championed through the same path. When deposeThreatOutcomes is passed, each
 * ending turns those threatened moral acts into actual ones instead of triggering new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    /// <summary>
    /// Built once per Game; the constructor fetches the domains, makes the moral act factories and
    /// weight trees, and registers the instance with ClaimsDom, so every decision reuses the same
    /// calculation nodes.
    /// </summary>
    internal class DeposeLeader : Claims.IClaimPressingActionFactory
    {
        private readonly Game Game;
        private readonly PoliticsDom PoliticsDom;
        private readonly MoralityDom MoralityDom;
        private readonly EmotionDom EmotionDom;
        private readonly CoreDom CoreDom;
        private readonly Combat.CombatDom CombatDom;
        private readonly Engine.Claims.ClaimsDom ClaimsDom;
        private readonly Simulation.Politics.Wars.WarDom WarDom;
        private readonly Engine.OpinionSys.OpinionDom OpinionDom;
        private readonly SocialStatus.SocialStatusDom SocialStatusDom;
        /// <summary>
        /// Produces the crime acts for archon, legal leader and replacement; Do, InstallLeader,
        /// Rebellion, RulerDeposeFailed and the claim members all go through it.
        /// </summary>
        public DeposedLeaderCrime DeposedLeaderCrime { get; private set; }
        /// <summary>
        /// These four factories are used only by ResistDepose, which hands them to the combat
        /// context as the nice and nasty acts for helping or refusing to help the attack or the
        /// defense.
        /// </summary>
        private SimpleMoralActFactory RefusedAssistAttackCrime;
        private SimpleMoralActFactory AssistAttackFavour;
        private SimpleMoralActFactory RefusedAssistDefenseCrime;
        private SimpleMoralActFactory AssistDefenseFavour;

        /// <summary>
        /// Text keys the claims system uses for the demand and champion actions built from this
        /// factory.
        /// </summary>
        string Claims.IClaimPressingActionFactory.DemandActionName { get { return "Politics.DeposeLeader.DemandAction"; } }
        string Claims.IClaimPressingActionFactory.ChampionActionName { get { return "Politics.DeposeLeader.ChampionAction"; } }
        /// <summary>
        /// Do refunds this cost while the archon decides; the candidate and create choices then
        /// charge AP_Large themselves.
        /// </summary>
        public Cost Cost { get { return Cost.AP_Large; } }

        private readonly ICalculationNode DoNotDeposeChoiceWeightCalculation;
        private readonly ICalculationNode ChooseHeadChoiceWeightCalculation;
        private readonly ICalculationNode CreateHeadChoiceWeightCalculation;
        private readonly ICalculationNode AcceptDeposeWeight;
        private readonly ICalculationNode ResistDeposeWeight;
        /// <summary>
        /// Constant weight, so the accept choice from GetAcceptDemandChoice does not depend on the
        /// situation.
        /// </summary>
        private readonly ICalculationNode AcceptClaimDemandWeight = new ConstantValue(1);
        private readonly ICalculationNode BecomeIndependentWeight;
        private readonly ICalculationNode DeposeRebellionWeight;
        public DeposeLeader(Game game)
        {
            Game = game;
            MoralityDom = Game.Domains.Get<MoralityDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            CombatDom = Game.Domains.Get<Combat.CombatDom>();
            ClaimsDom = Game.Domains.Get<Engine.Claims.ClaimsDom>();
            WarDom = Game.Domains.Get<Simulation.Politics.Wars.WarDom>();
            OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatus.SocialStatusDom>();
            // Registers this object as a claim-pressing factory; from then on the claims domain
            // can call the explicit interface members at the end of the class.
            ClaimsDom.AddClaimPressingFactory(this);
            // Crimes are built with -4, and favours with a moral rule of 4; the defense pair also
            // adds a kinship rule with -4.
            RefusedAssistAttackCrime = new SimpleMoralActFactory(Game, "Politics.Depose.RefusedAssistAttackCrime", MoralActType.Crime, -4);
            AssistAttackFavour = new SimpleMoralActFactory(Game, "Politics.Depose.AssistAttackFavour", MoralActType.Favour,
                new MoralRuleFactory(Game, "Politics.Depose.AssistAttackFavourMoralRule", 4));
            RefusedAssistDefenseCrime = new SimpleMoralActFactory(Game, "Politics.Depose.RefusedAssistDefenseCrime", MoralActType.Crime, -4,
                new KinshipMoralRuleFactory(Game, -4));
            AssistDefenseFavour = new SimpleMoralActFactory(Game, "Politics.Depose.AssistDefenseFavour", MoralActType.Favour,
                new MoralRuleFactory(Game, "Politics.Depose.AssistDefenseFavourMoralRule", 4),
                new KinshipMoralRuleFactory(Game, -4));
            DeposedLeaderCrime = new DeposedLeaderCrime(Game);
            // Refuse weight is the sum raised to 3.5. Mutual approval from -2 to 2 maps onto 0 to
            // 4, kinship from 0 to 0.85 onto 0 to 1, a leading claim adds up to 0.5, plus 2.
            // Neutral approval, no kinship and no claim give 2+0+0+2 = 4, and 4^3.5 = 128.
            DoNotDeposeChoiceWeightCalculation = new Power(3.5f,
                new Sum(
                    new LinearMapClamp(
                        new AdjSumMutualApprovals(Game, "Actor", "Candidate"), -2, 2, 0, 4),
                    new LinearMapClamp(
                        new AdjKinshipFactor(Game, "Actor", "Candidate", false), 0, .85f, 0, 1),
                    new LinearMapClamp(new HasLeadingClaim("Candidate", "Faction"), 0, 1, 0, .5f),
                    new ConstantValue(2)
                ));
            // Same terms as the refuse weight plus revengeable crimes (-20 maps to 0, -4 or higher
            // to 1), a political comfort term clamped to -3..3 and 2.25 in constants. A neutral
            // candidate with no crimes sums to 2+0+1+0+2.25 = 5.25 plus comfort, so before the 3.5
            // power it sits above refusing.
            ChooseHeadChoiceWeightCalculation = new Power(3.5f,
                new Sum(
                    new LinearMapClamp(
                        new AdjSumMutualApprovals(Game, "Actor", "Candidate"), -2, 2, 0, 4),
                    new LinearMapClamp(
                        new AdjKinshipFactor(Game, "Actor", "Candidate", false), 0, .85f, 0, 1),
                    new LinearMapClamp(
                        new RevengeableCrimesCalc(Game, "Candidate"), -20, -4, 0, 1),
                    new Clamp(-3, 3, new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrengthFromChoice("Actor"),
                        null, null, -0.2f, 0.2f, 0.6f)),
                    new LinearMapClamp(new HasLeadingClaim("Candidate", "Faction"), 0, 1, 0, .5f),
                    new ConstantValue(2),
                    new ConstantValue(0.25f)
                ));
            // Constants 2+1+2+0.25 = 5.25 plus the same comfort term, which equals what a neutral,
            // unrelated, claimless candidate with no crimes scores in the choose weight.
            CreateHeadChoiceWeightCalculation = new Power(3.5f,
                new Sum(
                    new ConstantValue(2),
                    new Clamp(-3, 3, new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrengthFromChoice("Actor"),
                        null, null, -0.2f, 0.2f,
                        0.6f)),
                    new ConstantValue(1),
                    new ConstantValue(2),
                    new ConstantValue(0.25f)
                ));
            // Product of 1.5 and three factors: archon approval -1/0/1 gives 0.5/1/2, kinship 0 to
            // 0.85 gives 1 to 1.5, and the Cowardly input -1/0/1 gives 1.35/1/0.75. With approval
            // 0, no kinship and input 0 the weight is 1.5.
            AcceptDeposeWeight = new Multiply(1.5f,
                new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "Archon"), -1, 0, 1, .5f, 1, 2),//archon being liked makes it more likely that they will go along with it
                new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Archon", false), 0, .85f, 1, 1.5f),//close kin agree more with the archon
                new ThreePointMapClamp(new HasTrait<Cowardly>(Game, "Actor"), -1, 0, 1, 1.35f, 1, 0.75f));
            // 96 times the cube of the military comparison between the deposed side and the
            // archon; a comparison of 0.5 gives 96 × 0.125 = 12, and 1 gives 96.
            ResistDeposeWeight = new Multiply(96,
                new Cube(new Combat.AI.CalcPWC(Game, new Simulation.Military.AI.DomainMilitaryStrength(Game, "Actor", false),
                    new Simulation.Military.AI.DomainMilitaryStrength(Game, "Archon", false, false, "Actor")
                )
            ));
            // Fixed at 96, the value the resist weight reaches when the military comparison is 1.
            BecomeIndependentWeight = new ConstantValue(96);
            // 64 times the cube of three terms: the archon's approval of himself (-1/0/1 gives
            // 1/0.25/0), the archon's approval toward the actor (-1/0/1 gives 0/0.25/1) and moral
            // strength (-1 to 0 maps onto 0 to 0.5). With all inputs at 0 the sum is 0.25+0.25+0.5
            // = 1, so the weight is 64.
            DeposeRebellionWeight = new Multiply(64,
                    new Cube(
                        new Sum(
                            new ThreePointMapClamp(
                                new PoliticalApprovalHeuristic(Game, "Archon", "Archon"),
                                -1, 0, 1, 1, 0.25f, 0),
                            new ThreePointMapClamp(
                                new PoliticalApprovalHeuristic(Game, "Archon", "Actor"),
                                -1, 0, 1, 0, 0.25f, 1),
                            new LinearMapClamp(new AdjMoralStrengthFromChoice("Actor"), -1, 0, 0, 0.5f)
                        )
                    )
                );
        }

        /// <summary>
        /// Every failed check returns InvalidHide, so the option is hidden instead of shown as
        /// unavailable.
        /// </summary>
        internal VisibleValidity CanDeposeLeader(Character actor, Faction faction, LazyText invalidReason)
        {
            if (actor == null || faction == null)
                return VisibleValidity.InvalidHide;
            // Only a current archon may depose.
            if (!actor.IsCurrent() || !actor.IsArchon())
                return VisibleValidity.InvalidHide;
            var actorsFaction = actor.GetFaction();
            // The archon cannot target his own faction; the target must share his league.
            if (actorsFaction == faction)
                return VisibleValidity.InvalidHide;
            if (actorsFaction.League != faction.League)
                return VisibleValidity.InvalidHide;
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// The decision belongs to the faction's current archon, not to a passed character. With
        /// canBackOff false there is no refuse choice. Passed deposeThreatOutcomes mean the crime
        /// was already threatened, so candidate choices list only favour outcomes and the threats
        /// are resolved later.
        /// </summary>
        public void Do(Faction faction, bool canBackOff = true, IEnumerable<MoralActOutcome> deposeThreatOutcomes = null)
        {
            var actor = faction.GetCurrentArchon();
            var currentLeader = faction.GetLegalLeader();
            Cost.Refund(actor);//give back points temporarily while we wait for input
            var update = Game.Events.OpenUpdate("Politics.Depose.ChooseReplacementDecisionUpdate", 
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(faction.CapitalSystem);
            update.AddRelatedCharacter(currentLeader, "TargetCharacter");
            // The decision context carries the target faction under "Faction", and the weight
            // trees read "Candidate" from each choice's extended context.
            var decision = new Decision(actor,null, new RefList { { "Faction", faction } });
            if (canBackOff)
            {
                // The refuse choice has no action; picking it only closes the decision.
                decision.AddChoice(new DecisionChoice(Game, "Politics.Depose.RefuseChoice", null,
                    new DecisionChoice.Config
                    {
                        ParameterDictionary = new Dictionary<string, object> { { "TargetCharacter", currentLeader } },
                        WeightCalculation = DoNotDeposeChoiceWeightCalculation,
                        DoNotFilter = true,//this won't change their day, so why not let you see this possibility?
                        ExtendContext = new RefList { {"Candidate", currentLeader} },
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(currentLeader, typeof(JusticePanel)),
                            new SuggestedInfo(faction, typeof(Claims.Panels.FactionClaimsPanel))
                        }
                    }));
            }
            // One pooled list is reused for every candidate; ToList copies its contents into each
            // choice's config before Clear, so choices do not share entries.
            using (var moralActOutcomeList = PooledList<MoralActOutcome>.Get())
            {
                // The current leader is passed as a one-element sequence along with the archon and
                // faction when asking which characters can be appointed.
                foreach (var availableCandidate in PoliticsDom.Head.AppointHead.GetCharactersThatCanBeAppointedToLeader(actor,
                    faction, currentLeader.Yield()))
                {
                    var parameters = new Dictionary<string, object>();
                    parameters["TargetCharacter"] = currentLeader;
                    parameters["Candidate"] = availableCandidate;
                    // A candidate's own leading claim on this faction is shown on the choice as
                    // PressedClaims.
                    var claim = availableCandidate.Get<Claims.Components.CharacterClaims>().GetLeadingClaim(faction);
                    if (claim != null)
                        parameters["PressedClaims"] = new ClaimSuffix(claim);
                    // Favour outcomes toward the candidate are always listed; crime outcomes are
                    // added only when no threat outcomes were passed.
                    moralActOutcomeList.AddRange(PoliticsDom.MakeHeadFavour.GetOutcomes(actor, availableCandidate));
                    if (deposeThreatOutcomes == null)
                        moralActOutcomeList.AddRange(MoralityDom.GetOutcomes(DeposedLeaderCrime.GetMoralActs(actor, currentLeader, availableCandidate)));
                    // The lambda captures the loop's candidate; C# gives each foreach iteration
                    // its own variable, so each choice installs its own candidate.
                    decision.AddChoice(new DecisionChoice(Game, "Politics.Depose.ChooseReplacementChoice", () =>
                    {
                        ReactToDepose(faction, availableCandidate, actor, false, deposeThreatOutcomes);
                    }, new DecisionChoice.Config
                    {
                        Cost = Cost.AP_Large,
                        RelatedCharacterList = new List<Character> { availableCandidate },
                        ParameterDictionary = parameters,
                        MoralActOutcomeList = moralActOutcomeList.ToList(),
                        ExtendContext = new RefList { { "Candidate", availableCandidate } },
                        WeightCalculation = ChooseHeadChoiceWeightCalculation,
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(availableCandidate, typeof(JusticePanel)),
                            new SuggestedInfo(faction, typeof(Claims.Panels.FactionClaimsPanel))
                        }
                    }));
                    // Clearing here keeps one candidate's outcomes out of the next candidate's
                    // choice.
                    moralActOutcomeList.Clear();
                }
            }
            // The create-replacement choice is added only when no candidate was found. With
            // back-off allowed, that means the refuse choice alone. Without back-off, it means the
            // decision holds no choice yet.
            if (decision.NumChoices == (canBackOff ? 1 : 0))
            {
                // The new character is created only if this choice is picked, inside the lambda.
                // Sex is a 50/50 draw from Game.Random.Next(2), the age bounds are AdultAge and
                // AristocratMaxAge, and the house is the archon's.
                decision.AddChoice(new DecisionChoice(Game, "Politics.Depose.CreateReplacementChoice", () =>
                {
                    var character = CoreDom.NodeChanges.CreateCharacter(PersonalDom.AdultAge, MarriageEvent.AristocratMaxAge, Game.Random.Next(2) == 0 ?
                        BiologicalSex.Male : BiologicalSex.Female, null, null, actor.House);
                    ReactToDepose(faction, character, actor, false, deposeThreatOutcomes);
                }, new DecisionChoice.Config
                {
                    Cost = Cost.AP_Large,
                    MoralActOutcomes = deposeThreatOutcomes == null ? Game.Domains.Get<MoralityDom>().GetOutcomes(DeposedLeaderCrime.
                        GetMoralActs(actor, currentLeader, null)) : null,
                    WeightCalculation = CreateHeadChoiceWeightCalculation
                }));
            }
            Game.Events.CloseAsDecision(update, decision, false);
        }

        /// <summary>
        /// Reached from the accept choice, a won combat in ResistDepose and Champion. It reports
        /// the deposition, settles the crime, records the replacement as conspirator, then changes
        /// house and leadership.
        /// </summary>
        public void InstallLeader(Faction faction, Character replacement, Character blamedCharacter,
            Character originalArchon, IEnumerable<MoralActOutcome> deposeThreatOutcomes = null)
        {
            var league = faction.League;
            var currentLeader = faction.GetLegalLeader();
            // The league's current archon does the appointing below, while originalArchon is the
            // one blamed in updates and emotions.
            var currentArchon = league.GetCurrentArchon();
            //do the important inform updates
            var update = Game.Events.OpenUpdate("Politics.LeaderDeposedUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(faction.CapitalSystem);
            update.AddRelatedCharacter(originalArchon, MinimumImportance.High, "Archon");
            update.AddRelatedCharacter(currentLeader, MinimumImportance.Medium, "Leader");
            update.AddRelatedCharacter(replacement, MinimumImportance.Medium, "Replacement");
            // Importance uses the MinimumTwo algorithm over the related characters added above.
            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            // No threats means the crime is triggered now; otherwise the threatened outcomes
            // become actual and are reused for the conspirator step.
            if (deposeThreatOutcomes == null)
                deposeThreatOutcomes = MoralityDom.TriggerMoralActs(update,
                    DeposedLeaderCrime.GetMoralActs(originalArchon, currentLeader, replacement));
            else
                DeposedLeaderCrime.ThreatToActual(deposeThreatOutcomes);
            // The replacement is added as conspirator to each outcome, whichever branch produced
            // them.
            foreach (var outcome in deposeThreatOutcomes)
                outcome.AddConspirator(replacement);
            // Only when the replacement is not already a leader does each leader in the faction
            // get a rank-change emotion from Leading to Ruling house, blaming the original archon
            // alone with weight 1.
            if (!replacement.IsLeader())
            {
                foreach (var leader in faction.LeaderList)
                    EmotionDom.AddEmotion(new HeadRankChangedEmotion(Game, update, leader,
                        new List<ResponsibleParty> { new ResponsibleParty(originalArchon, 1) }, HouseType.Leading, HouseType.Ruling));
            }
            // The update is closed before the house and leadership changes below, so those are not
            // part of it.
            Game.Events.CloseUpdate(update);
            // A replacement who already rules moves his house: it takes the faction capital as
            // home and becomes its ruling house, and the system he left gets a newly generated
            // ruling house whose head the current archon picks through AppointDecision.
            if (replacement.IsRuler())
            {
                var oldHouse = replacement.House;
                // The old home system is read before ChangeHomeSystemOfHouse moves the house to
                // the faction capital.
                var capitalSystem = oldHouse.HomeSystem;
                var capitalRuler = capitalSystem.RulingHouse;
                CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(oldHouse, faction.CapitalSystem);
                CoreDom.EdgeChanges.SetRulingHouse(oldHouse);
                using (var args = NewHouseArgs.Get(capitalSystem))
                {
                    args.SetAsRulingHouse = true;
                    var newHouse = PoliticsDom.GenerateNew.NewHouse(args);
                    PoliticsDom.Head.AppointHead.AppointDecision(false, currentArchon, capitalSystem, newHouse);
                }
            }
            else
            {
                // Otherwise a new ruling house is generated at the faction capital and the
                // replacement is appointed to it, with blamedCharacter passed to Appoint.
                using (var args = NewHouseArgs.Get(faction.CapitalSystem))
                {
                    args.SetAsRulingHouse = true;
                    var newHouse = PoliticsDom.GenerateNew.NewHouse(args);
                    PoliticsDom.Head.AppointHead.Appoint(currentArchon, replacement, newHouse, blamedCharacter);
                }
            }
            // Game-over is checked after all leadership and house changes are done.
            CoreDom.PlayerManagement.CheckForGameOver();
        }

        /// <summary>
        /// Gives the faction's current leader (the side being deposed) the choice to accept, resist
        /// or leave, and rebel. isChampioningReplacementsClaim is true only from the claim demand
        /// path and is passed on to Rebellion.
        /// </summary>
        private void ReactToDepose(Faction faction, Character chosenReplacement, Character blamedCharacter,
            bool isChampioningReplacementsClaim = false, IEnumerable<MoralActOutcome> deposeThreatOutcomes = null)
        {
            var currentLeader = faction.GetLegalLeader();
            var actor = faction.GetCurrentLeader();
            var currentArchon = faction.GetCurrentArchon();
            //Events are the same for archon and leader
            var decisionIntro = Game.Events.OpenUpdate("Politics.DeposeLeader.HeaderUpdate",
                ContextWhileOpen.DoesntProvideContext, StoryAbstraction.TightDependent);
            decisionIntro.SetLocation(faction.CapitalSystem);
            // Opened first and closed last, this header wraps the reaction update, which holds the
            // decision.
            decisionIntro.SetParameter("Leader", actor);
            var update = Game.Events.OpenUpdate("Politics.DeposeLeader.ReactionUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(faction.CapitalSystem);
            update.AddRelatedCharacter(currentArchon, MinimumImportance.High, "Archon");
            update.AddRelatedCharacter(actor, MinimumImportance.Medium, "Leader");
            update.AddRelatedCharacter(chosenReplacement, MinimumImportance.Medium, "Replacement");
            update.SetParameter("Faction", faction);
            //Emotions and opinions about the choice
            EmotionDom.AddEventEmotion(update, "Politics.DeposeLeader.DeposeEmotion", faction.LeaderList, ResponsibleParty.Solely(currentArchon, 1f), 1);
            // The replacement gets a chosen-replacement emotion and social status event, both
            // credited to the archon.
            EmotionDom.AddEventEmotion(update, "Politics.DeposeLeader.ChosenReplacementEmotion",
                chosenReplacement, ResponsibleParty.Solely(currentArchon, 1f), 1);
            SocialStatusDom.AddEvent("Politics.DeposeLeader.ChosenReplacementStatusEvent", update, chosenReplacement);

            // The archon is put in context as "Archon" for the accept, resist and rebel weight
            // trees.
            var decision = new Decision(actor, null, new RefList { { "Archon", currentArchon } });

            decision.AddChoice(new DecisionChoice(Game, "Politics.DeposeRuler.AcceptDeposeChoice", () =>
            {
                InstallLeader(faction, chosenReplacement, blamedCharacter, currentArchon, deposeThreatOutcomes);
            }, new DecisionChoice.Config { WeightCalculation = AcceptDeposeWeight }));

            // True when another faction of the same league is near the capital; it picks resist
            // over become-independent and also opens the rebel choice.
            bool couldPoorMenCollectThemselves = false;
            // Factions of the same league other than this one count; the faction itself is
            // skipped.
            if (faction.CapitalSystem.Get<Engine.ProximitySys.StarProximity>().NearbyFactionList.Any(f => f != faction && f.League == faction.League))
            {
                couldPoorMenCollectThemselves = true;
                decision.AddChoice(new DecisionChoice(Game, "Politics.DeposeRuler.ResistDeposeChoice", () =>
                {
                    ResistDepose(faction, chosenReplacement, blamedCharacter, deposeThreatOutcomes);
                }, new DecisionChoice.Config { WeightCalculation = ResistDeposeWeight }));
            }
            else
            {
                // With no same-league faction nearby, leaving the league replaces resisting.
                decision.AddChoice(new DecisionChoice(Game, "Politics.DeposeRuler.BecomeIndependentChoice", () =>
                {
                    BecomeIndependent(faction, chosenReplacement, deposeThreatOutcomes);
                }, new DecisionChoice.Config
                {
                    WeightCalculation = BecomeIndependentWeight
                }));
            }
            // Rebellion is offered when a league faction is nearby or the league has more than two
            // factions. Example: a league of exactly two factions with none nearby offers only
            // accept and become independent.
            if (couldPoorMenCollectThemselves || faction.League.FactionList.Count() > 2)
            {
                decision.AddChoice(new DecisionChoice(Game, "Politics.DeposeRuler.RebelChoice", () =>
                {
                    Rebellion(faction, chosenReplacement, isChampioningReplacementsClaim, deposeThreatOutcomes);
                }, new DecisionChoice.Config
                {
                    WeightCalculation = DeposeRebellionWeight,
                    MoralActOutcomes = PoliticsDom.RulerRebellion.RulerRebellionCrime.GetOutcomes(actor, currentArchon)
                }));
            }

            // The reaction update closes as the decision; then the header copies the last child's
            // presentation and closes, in that order.
            Game.Events.CloseAsDecision(update, decision, true);
            Game.Events.CopyPresentationFromLastChild();
            Game.Events.CloseUpdate(decisionIntro);
        }

        /// <summary>
        /// Sets up a fight in which the archon's house attacks the ruler's house at the faction
        /// capital. Winning installs the replacement; losing calls RulerDeposeFailed, whose
        /// returned outcomes are not used here.
        /// </summary>
        private void ResistDepose(Faction faction, Character chosenReplacement, Character blamedCharacter,
            IEnumerable<MoralActOutcome> deposeThreatOutcomes)
        {
            var ruler = faction.GetLegalLeader();
            var currentArchon = faction.GetCurrentArchon();
            var combat = new Combat.CombatContext(Game);
            combat.AttackingHouse = faction.GetArchonHouse();
            combat.DefendingHouse = ruler.House;
            combat.StarSystem = faction.CapitalSystem;
            // The defender may ask for support without cost, and the attacker gets no surprise.
            combat.HasDefenderFreeSupportRequest = true;
            combat.AskForAttackSupportUpdateName = "Depose.SupportAttackDecisionUpdate";
            combat.AskForDefenseSupportUpdateName = "Depose.SupportDefenseDecisionUpdate";
            combat.AttackSupportAcceptedUpdateName = "Depose.AcceptedAttackSupportUpdate";
            combat.DefenseSupportAcceptedUpdateName = "Depose.AcceptedDefenseSupportUpdate";
            combat.AttackSupportRefusedUpdateName = "Depose.RefusedAttackSupportUpdate";
            combat.DefenseSupportRefusedUpdateName = "Depose.RefusedDefenseSupportUpdate";
            combat.AssistInAttackNice = AssistAttackFavour;
            combat.AssistInDefenseNice = AssistDefenseFavour;
            combat.AssistInAttackNasty = RefusedAssistAttackCrime;
            combat.AssistInDefenseNasty = RefusedAssistDefenseCrime;
            combat.AttackerStartsWithSurprise = false;
            // The combat result is read right away to pick the ending.
            var result = CombatDom.DoCombat(combat);
            if (result.WasAttackerWinner)
            {
                InstallLeader(faction, chosenReplacement, blamedCharacter, currentArchon, deposeThreatOutcomes);
            }
            else
            {
                RulerDeposeFailed(faction, chosenReplacement, currentArchon, deposeThreatOutcomes);
            }
        }

        /// <summary>
        /// Settles the deposition crime, then starts a leader rebellion by the faction's actual
        /// leader. When a claim is championed, the replacement's leading claim on the faction is
        /// passed with true.
        /// </summary>
        private void Rebellion(Faction faction, Character chosenReplacement, bool isChampioningReplacementsClaim, IEnumerable<MoralActOutcome> deposeThreatOutcomes)
        {
            var currentArchon = faction.GetCurrentArchon();
            var currentRuler = faction.GetLegalLeader();
            var actualLeader = faction.GetCurrentLeader();
            var update = Game.Events.OpenUpdate("Politics.DeposeLeader.RebellionUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(faction.CapitalSystem);
            update.AddRelatedCharacter(currentArchon, MinimumImportance.Medium, "Archon");
            update.AddRelatedCharacter(actualLeader, MinimumImportance.Medium, "Leader");
            // No threats means the crime is triggered against archon, ruler and replacement;
            // otherwise the threats become actual.
            if (deposeThreatOutcomes == null)
                DeposedLeaderCrime.TriggerMoralActs(update, currentArchon, currentRuler, chosenReplacement);
            else
                DeposedLeaderCrime.ThreatToActual(deposeThreatOutcomes);
            // Sets the Replace edge right before Rebel, so it applies to the next child update the
            // rebellion opens.
            Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
            if (isChampioningReplacementsClaim)
                PoliticsDom.LeaderRebellion.Rebel(actualLeader,
                    chosenReplacement.Get<Claims.Components.CharacterClaims>().GetLeadingClaim(faction), true);
            else
                PoliticsDom.LeaderRebellion.Rebel(actualLeader);
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// First runs the failed-deposition ending, which takes the faction out of its league, then
        /// the master faction starts a war on it. A debt from the crime and the replacement's
        /// leading claim, when present, go into the war.
        /// </summary>
        private void BecomeIndependent(Faction faction, Character chosenReplacement, IEnumerable<MoralActOutcome> deposeThreatOutcomes)
        {
            // The master faction is fetched before RulerDeposeFailed changes the faction's league.
            var masterFaction = faction.GetMasterFaction();
            var moralActOutcomes = RulerDeposeFailed(faction, chosenReplacement, masterFaction.GetCurrentLeader(), deposeThreatOutcomes);
            var update = Game.Events.OpenUpdate("Politics.DeposeLeader.WarAfterIndependenceUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(faction.CapitalSystem);
            update.AddRelatedCharacter(masterFaction.GetCurrentLeader(), MinimumImportance.Low, "Archon");
            update.AddRelatedCharacter(faction.GetCurrentLeader(), MinimumImportance.Low, "Leader");
            // The first outcome that produced a debt is used; with none, StartWar gets null for
            // both debt arguments.
            var debt = moralActOutcomes.FirstOrDefault(o => o.ResultingDebt != null);
            var claim = chosenReplacement.Get<Claims.Components.CharacterClaims>().GetLeadingClaim(faction);
            // A leading claim of the replacement is tracked as pressed in this update and passed
            // to the war.
            if (claim != null)
            {
                update.AddRelatedCharacter(chosenReplacement, MinimumImportance.Low);
                ClaimsDom.TrackPressedClaim(update, claim);
            }
            WarDom.StartWar(masterFaction, faction, debt,
                debt == null ? null : debt.ResultingDebt, claim);
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Removes the faction from its league and settles the crime, then returns the resulting
        /// outcomes so BecomeIndependent can take a debt from them.
        /// </summary>
        private IEnumerable<MoralActOutcome> RulerDeposeFailed(Faction faction, Character chosenReplacement,
            Character originalArchon, IEnumerable<MoralActOutcome> deposeThreatOutcomes)
        {
            var league = faction.League;
            var currentLeader = faction.GetLegalLeader();
            var update = Game.Events.OpenUpdate("Politics.DeposeLeader.FailedUpdate",
                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(faction.CapitalSystem);
            update.AddRelatedCharacter(originalArchon, MinimumImportance.Medium, "Archon");
            update.AddRelatedCharacter(currentLeader, MinimumImportance.Medium, "Leader");
            update.SetParameter("League", league);
            //effects
            PoliticsDom.League.DisbandLeagueIfOneOrNoVassal(league);
            // The league may be disbanded first when one or no vassal remains; then the faction's
            // league is set to null.
            CoreDom.EdgeChanges.ChangeLeagueOfFaction(faction, null, true);
            //end effects
            //bad consequences of failure
            IEnumerable<MoralActOutcome> moralActOutcomes;
            // No threats means the crime is triggered now; otherwise the threats become actual and
            // are returned unchanged.
            if (deposeThreatOutcomes == null)
                moralActOutcomes = MoralityDom.TriggerMoralActs(update,
                    DeposedLeaderCrime.GetMoralActs(originalArchon, currentLeader, chosenReplacement));
            else
            {
                DeposedLeaderCrime.ThreatToActual(deposeThreatOutcomes);
                moralActOutcomes = deposeThreatOutcomes;
            }
            Game.Events.CloseUpdate(update);
            return moralActOutcomes;
        }


        /// <summary>
        /// True only for a leading claim, pressed by a current archon of the claimed faction's
        /// league, on a faction that is not the master faction, whose claimant's controller is not
        /// already a leader.
        /// </summary>
        bool Claims.IClaimPressingActionFactory.CanPressDirectly(Character actor, Claims.Claim claim)
        {
            var leadingClaim = claim as Claims.LeadingClaim;
            return leadingClaim != null && actor.IsArchon() && actor.IsCurrent() &&
                actor.GetLeague() == leadingClaim.ClaimedFaction.League && !leadingClaim.ClaimedFaction.IsMasterFaction() &&
                !leadingClaim.ClaimantController.IsLeader();
        }

        Character Claims.IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claims.Claim claim)
        {
            // The loser is whoever currently exercises the claim.
            return claim.CurrentExerciser;
        }

        /// <summary>
        /// Lets acceptingCharacter give in to a demand, leading to ReactToDepose for the claimed
        /// faction with the claimant as replacement and championing set. No threat outcomes are
        /// passed, so each ending triggers the crime anew.
        /// </summary>
        DecisionChoice Claims.IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claims.Claim claim)
        {
            var leadingClaim = claim as Claims.LeadingClaim;
            return new DecisionChoice(Game, "Politics.DeposeLeader.DemandedChoice", () =>
            {
                ReactToDepose(leadingClaim.ClaimedFaction, leadingClaim.Claimant, blamedCharacter, true);
            }, new DecisionChoice.Config
            {
                ParameterDictionary = new Dictionary<string, object> { { "TargetFaction", leadingClaim.ClaimedFaction }, { "Claim", leadingClaim }, { "Claimant", leadingClaim.Claimant } },
                MoralActOutcomes = DeposedLeaderCrime.GetOutcomes(acceptingCharacter, leadingClaim.ClaimedFaction.GetLegalLeader(), leadingClaim.Claimant),
                WeightCalculation = AcceptClaimDemandWeight
            });
        }

        /// <summary>
        /// Skips the leader's reaction and installs the claimant right away, blaming actor and
        /// treating the claimed faction's current archon as the original archon.
        /// </summary>
        void Claims.IClaimPressingActionFactory.Champion(Character actor, Claims.Claim claim)
        {
            var leadingClaim = claim as Claims.LeadingClaim;
            InstallLeader(leadingClaim.ClaimedFaction, leadingClaim.Claimant,
                actor, leadingClaim.ClaimedFaction.GetCurrentArchon());
        }

        /// <summary>
        /// The crime acts against the legal leader, followed by the favour acts toward the
        /// claimant, matching what a candidate choice in Do lists.
        /// </summary>
        IEnumerable<MoralAct> Claims.IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claims.Claim claim)
        {
            var leadingClaim = claim as Claims.LeadingClaim;
            return DeposedLeaderCrime.GetMoralActs(actor, leadingClaim.ClaimedFaction.GetLegalLeader(), leadingClaim.Claimant)
                .Concat(PoliticsDom.MakeHeadFavour.GetMoralActs(actor, leadingClaim.Claimant));
        }
    }
}
