/*
 * Picks and installs the ruler of a captured star system. Do looks for a war the owning faction
 * started whose character claim must, by MustInstallClaimantAsRulerOnCapture, bind this system. If
 * such a claim exists and the current leader is acting, that leader becomes ruler outright.
 * Otherwise ChooseRuler has the leader pick among the legal ruler, appointable candidates and the
 * claimant. InstallRuler then either records that the legal ruler stayed or installs the new one,
 * and logs a dishonoured pledge whenever a pressed claim's claimant is passed over. One weight
 * tree, built in the constructor, is shared by every choice.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts
{
    internal class DetermineSystemRuler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DetermineSystemRuler));

        private readonly Game Game;
        private readonly PoliticsDom PoliticsDom;
        private readonly Simulation.Morality.MoralityDom MoralityDom;
        private readonly CoreDom CoreDom;
        private readonly EmotionDom EmotionDom;
        /// <summary>
        /// Scores dishonoured-pledge acts from the deciding leader, the defending leader, the
        /// championed claim (null when none) and the character who would rule.
        /// </summary>
        private readonly DishonoredPledgeMoralActFactory DishonoredPledgeCrime;

        private readonly ICalculationNode ChooseHeadChoiceWeightCalculation;


        public DetermineSystemRuler(Game game)
        {
            Game = game;
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            MoralityDom = Game.Domains.Get<Simulation.Morality.MoralityDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            DishonoredPledgeCrime = new DishonoredPledgeMoralActFactory(Game);
            // Sums five terms about the character in "Candidate" and passes the sum through Power
            // with 10, sharpening the preference for higher scores. Approval uses breakpoints -2,
            // -1.5, 1.5, 2 mapped onto 0, 1, 4, 5, so the outer half-points move the score twice
            // as fast as the middle; neutral approval 0 gives 2.5. Kinship adds up to 1.5 and the
            // moral term 0 to 2 before the comfort heuristic. The crimes term maps -2..0 onto
            // 0..2, and a ruling claim adds 0.25.
            ChooseHeadChoiceWeightCalculation = new Power(
                10,
                new Sum(
                    new FourPointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Candidate"), -2, -1.5f, 1.5f, 2f, 0f, 1f, 4f, 5f),
                    new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Candidate"), 0f, 0.85f, 0f, 1.5f),
                    new FactorPoliticalComfortHeuristic(Game, new LinearMapClamp(new AdjMoralStrengthFromChoice("Actor"), -1f, 1f, 0f, 2f)),
                    new LinearMapClamp(new PunishableCrimesCalc(Game, "Actor", "Candidate"), -2f, 0f, 0f, 2f),
                    new LinearMapClamp(new HasRulingClaim("Candidate", "StarSystem"), 0f, 1f, 0f, 0.25f)));
        }

        public void Do(StarSystem starSystem, Character defendingLeader, Faction defendingFaction)
        {
            Faction ruledFaction = starSystem.Faction;
            Character currentLeader = starSystem.GetCurrentLeader();
            Character currentLegalRuler = starSystem.GetLegalRuler();
            // Set only when a binding claim is found and the current leader is acting; it then
            // skips the decision entirely.
            bool mustUseDefender = false;

            // Only wars this faction started count, and only the first whose character claim binds
            // this system.
            War warPressingClaim =
                ruledFaction.Get<FactionWars>().ExplicitWars.FirstOrDefault(w => w.AttackingFaction == ruledFaction
                    && w.ChampionedClaim is CharacterClaim pressedClaim && MustInstallClaimantAsRulerOnCapture(pressedClaim, starSystem, defendingFaction));
            CharacterClaim characterClaimPressedDuringWar = null;
            if (warPressingClaim != null)
            {
                // The pattern match in the query above guarantees this cast succeeds.
                characterClaimPressedDuringWar = warPressingClaim.ChampionedClaim as CharacterClaim;
                // In this case the acting leader is kept with no decision, and InstallRuler still
                // logs a dishonoured pledge if that leader is not the claimant.
                if (currentLeader.IsActing())
                {
                    mustUseDefender = true;
                }
            }

            Character newRuler;
            if (mustUseDefender)
            {
                newRuler = currentLeader;
            }
            else
            {
                // Candidates come from the appointment rules, seeded with the legal ruler; Union
                // adds the claimant without duplicating them if already present.
                IEnumerable<Character> availableCandidates = PoliticsDom.Head.AppointHead.AppendCharactersThatCanBeAppointedToRuler(currentLeader,
                    starSystem,
                    starSystem.GetLegalRuler().Yield(),
                    null);
                if (warPressingClaim != null)
                {
                    availableCandidates = availableCandidates.Union(characterClaimPressedDuringWar.Claimant.Yield());
                }
                // With nobody eligible, a new adult of the current leader's house is created and
                // becomes the only candidate: male when Random.Next(2) returns 0, female when it
                // returns 1.
                if (!availableCandidates.Any())
                {
                    Character newCharacter = CoreDom.NodeChanges.CreateCharacter(PersonalDom.AdultAge,
                        MarriageEvent.AristocratMaxAge,
                        Game.Random.Next(2) == 0 ? BiologicalSex.Male : BiologicalSex.Female,
                        null,
                        null,
                        currentLeader.House);
                    availableCandidates = new List<Character>() { newCharacter };
                }
                // Passes null as the championed claim when no war binds this system.
                newRuler = ChooseRuler(starSystem,
                    defendingLeader,
                    warPressingClaim == null ? null : warPressingClaim.ChampionedClaim,
                    availableCandidates);
            }
            InstallRuler(starSystem, newRuler, warPressingClaim, defendingLeader);
        }

        /// <summary>
        /// Offers the legal ruler as a choice marked DoNotFilter, plus one choice per candidate,
        /// all weighted by the shared tree. Each callback only stores its character in chosenRuler,
        /// so the method returns the character of whichever choice ran during CloseAsDecision, or
        /// null if none ran.
        /// </summary>
        public Character ChooseRuler(StarSystem starSystem, Character defendingLeader, Claim championedClaim, IEnumerable<Character> availableCandidates)
        {
            Character chosenRuler = null;
            Character decidingLeader = starSystem.GetCurrentLeader();
            Character currentRuler = starSystem.GetLegalRuler();

            EventUpdate update = Game.Events.OpenUpdate("Politics.Wars.SystemConquered.DetermineRulerDecisionUpdate");
            update.SetLocation(starSystem, null);
            update.AddRelatedCharacter(decidingLeader, "Leader");
            update.AddRelatedCharacter(currentRuler, "Ruler");
            Decision decision =
                new Decision(decidingLeader, weightContext: new RefList() { { "StarSystem", starSystem } });
            decision.AddChoice(
                new DecisionChoice(Game, "Politics.Wars.SystemConquered.DetermineRuler.LeaveCurrentChoice",
                    () => chosenRuler = currentRuler,
                    new DecisionChoice.Config()
                    {
                        DoNotFilter = true,
                        MoralActOutcomes = MoralityDom.GetOutcomes(DishonoredPledgeCrime.GetMoralActs(decidingLeader,
                            defendingLeader,
                            championedClaim,
                            currentRuler)),
                        RelatedCharacter = currentRuler,
                        ParameterDictionary = new Dictionary<string, object>() { { "Ruler", currentRuler } },
                        SuggestedInfo = new SuggestedInfo(currentRuler, typeof(JusticePanel)),
                        ExtendContext = new RefList() { { "Candidate", currentRuler } },
                        WeightCalculation = ChooseHeadChoiceWeightCalculation
                    }));
            // Besides the pledge acts, each candidate choice carries the favour outcomes of making
            // that candidate head and the acts for deposing the current ruler in the candidate's
            // favour.
            foreach (Character availableCandidate in availableCandidates)
            {
                decision.AddChoice(
                    new DecisionChoice(Game, "Politics.Wars.SystemConquered.DetermineRuler.ChooseCandidateChoice",
                        () => chosenRuler = availableCandidate,
                        new DecisionChoice.Config()
                        {
                            MoralActOutcomes =
                                MoralityDom.GetOutcomes(DishonoredPledgeCrime.GetMoralActs(decidingLeader,
                                            defendingLeader,
                                            championedClaim,
                                            availableCandidate))
                                        .Concat(
                                            PoliticsDom.MakeHeadFavour.GetOutcomes(decidingLeader, availableCandidate)
                                                .Concat(
                                                    MoralityDom.GetOutcomes(
                                                        PoliticsDom.DeposeRuler.DeposedRulerCrime.GetMoralActs(decidingLeader,
                                                            currentRuler,
                                                            availableCandidate)))),
                            RelatedCharacter = availableCandidate,
                            ParameterDictionary =
                                new Dictionary<string, object>()
                                        {
                                            { "Candidate", availableCandidate }, {"StarSystem", starSystem}
                                        },
                            SuggestedInfoList = new List<SuggestedInfo>() { new SuggestedInfo(currentRuler, typeof(JusticePanel)), new SuggestedInfo(availableCandidate, typeof(JusticePanel)) },
                            ExtendContext = new RefList() { { "Candidate", availableCandidate } },
                            WeightCalculation = ChooseHeadChoiceWeightCalculation
                        }));
            }
            Game.Events.CloseAsDecision(update, decision);
            return chosenRuler;
        }

        /// <summary>
        /// The current leader is read once before any installation and is named in every later
        /// event and act. Choosing the legal ruler only records that nobody was deposed. Anyone
        /// else goes through DeposeRuler.InstallRuler, with the current leader passed as both of
        /// its last two arguments.
        /// </summary>
        public void InstallRuler(StarSystem starSystem, Character chosenCharacter, War warPressingClaim, Character defendingLeader)
        {
            Character currentLeader = starSystem.GetCurrentLeader();
            if (chosenCharacter == starSystem.GetLegalRuler())
            {
                RulerNotDeposed(starSystem, currentLeader);
            }
            else
            {
                // Set immediately before the call whose work it is meant to label.
                Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
                PoliticsDom.DeposeRuler.InstallRuler(starSystem, chosenCharacter, true, currentLeader, currentLeader);
            }
            if (warPressingClaim != null)
            {
                CharacterClaim claim = warPressingClaim.ChampionedClaim as CharacterClaim;
                // This also covers the forced path: an acting leader kept by Do who is not the
                // claimant still dishonours the pledge.
                if (chosenCharacter != claim.Claimant)
                {
                    Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
                    EventUpdate update = Game.Events.OpenUpdate("Politics.Wars.SystemConquered.DishonoredPledgeUpdate");
                    update.SetLocation(starSystem, null);
                    update.AddRelatedCharacter(currentLeader, MinimumImportance.High, "Leader");
                    update.AddRelatedCharacter(claim.Claimant);
                    update.SetParameter("Claim", claim);
                    MoralityDom.TriggerMoralActs(update, DishonoredPledgeCrime.GetMoralActs(currentLeader,
                        defendingLeader,
                        claim,
                        chosenCharacter));
                    // The claim was saved in a local first, so the parameter and emotion below
                    // still refer to it after it is detached from the war.
                    warPressingClaim.DisassociateClaim();
                    EmotionDom.AddEventEmotion(update, "Politics.Wars.SystemConquered.DishonoredPledgeEmotion", claim.Claimant, ResponsibleParty.Solely(currentLeader, 1f), 1f);
                    Game.Events.CloseUpdate(update);
                }
            }
        }

        /// <summary>
        /// Every character in the system's RulerList gets NotDeposedEmotion, with the deciding
        /// leader held solely responsible.
        /// </summary>
        private void RulerNotDeposed(StarSystem starSystem, Character decidingLeader)
        {
            EventUpdate update = Game.Events.OpenUpdate("RulerNotDeposedUpdate");
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(decidingLeader, "Leader");
            update.AddRelatedCharacter(starSystem.GetLegalRuler(), MinimumImportance.Medium, "Ruler");
            EmotionDom.AddEventEmotion(update,
                "NotDeposedEmotion",
                starSystem.RulerList,
                ResponsibleParty.Solely(decidingLeader, 1f),
                1f);
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// A ruling claim binds only the system it names. A leading claim binds only while its
        /// claimant is not legal or not a leader. In that case the defending faction's capital
        /// counts first. Next, if the claimed faction is alive, only its capital counts; if it is
        /// not alive, any system where it keeps a nonzero owning-claim strength counts. Every other
        /// case, including other claim kinds, returns false.
        /// </summary>
        private bool MustInstallClaimantAsRulerOnCapture(CharacterClaim claim, StarSystem starSystem, Faction defendingFaction)
        {
            var ruling = claim as RulingClaim;
            if (ruling != null)
            {
                return ruling.ClaimedSystem == starSystem;
            }

            var leading = claim as LeadingClaim;
            if (leading != null)
            {
                if (!leading.Claimant.IsLegal() || !leading.Claimant.IsLeader())
                {
                    if (defendingFaction.CapitalSystem == starSystem)
                    {
                        return true;
                    }
                    if (leading.ClaimedFaction.IsAlive())
                    {
                        return leading.ClaimedFaction.CapitalSystem == starSystem;
                    }
                    return starSystem.Get<StarSystemClaims>().GetOwningClaimStrength(leading.ClaimedFaction) != 0;
                }
            }
            return false;
        }
    }
}
