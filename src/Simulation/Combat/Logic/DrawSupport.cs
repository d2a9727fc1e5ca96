/*
 * Lets the leader of one combat side choose how to seek more help before battle, or decide to stop
 * seeking it. Do builds a single Decision with a choice to stop, an optional faction call to arms,
 * one choice per possible supporter, an optional mercenary hire and, for attackers, a retreat.
 * Each choice carries a weight tree built once in the constructor, and context values set per
 * choice that those trees read. The chosen callback writes the shared LastResult field, which Do
 * returns after the decision is closed. A successful faction call can start a further chain of
 * league and faction calls from the fleet's member houses.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic
{
    /// <summary>
    /// Holds one helper for each kind of support, and reuses them across every Do call on this
    /// instance.
    /// </summary>
    internal class DrawSupport
    {
        /// <summary>
        /// Action-point cost for an attacker who asks a candidate that the fleet leader is not
        /// master of. Asking a subordinate costs Cost.AP_Trivial instead, and defenders ask for
        /// free.
        /// </summary>
        public static readonly Cost AttackerAskSupportNonVassalCost = Cost.AP_Small;
        private readonly Game Game;
        private readonly CoreDom CoreDom;
        private readonly CombatDom CombatDom;
        /// <summary>
        /// Public, unlike the other helpers, so callers can reach the same SupportRequest used to
        /// build the ask-support choices.
        /// </summary>
        public readonly SupportRequest SupportRequest;
        private readonly FactionCallToArms FactionCallToArms;
        private readonly LeagueCallToArms LeagueCallToArms;
        private readonly MercenaryHire MercenaryHire;

        /// <summary>
        /// The weight trees below are shared by all choices of their kind. They read named context
        /// entries such as "Fleet", "EnemyFleet" and "Impact", which each choice supplies through
        /// its ExtendContext.
        /// </summary>
        private readonly ICalculationNode RefuseFurtherSupportWeight;
        private readonly ICalculationNode RaiseCallToArmsWeight;
        private readonly ICalculationNode AskForSupportWeight;
        private readonly ICalculationNode HireMercenariesWeight;
        private readonly ICalculationNode RetreatFromAttackWeight;

        /// <summary>
        /// Written by Do's reset and by whichever choice callback runs, and read back at the end of
        /// Do. Calls on one instance must therefore not overlap.
        /// </summary>
        private DrawSupportResult LastResult;

        public DrawSupport(Game game)
        {
            Game = game;
            CoreDom = Game.Domains.Get<CoreDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            SupportRequest = new SupportRequest(Game);
            FactionCallToArms = new FactionCallToArms(Game);
            LeagueCallToArms = new LeagueCallToArms(Game);
            MercenaryHire = new MercenaryHire(Game);

            // The weight for stopping is the squared product of three factors: the mapped square
            // of the predicted win chance from the two fleets, a location factor and a Cowardly
            // trait multiplier. The location constant is 0.25 in the actor's home system and 1
            // elsewhere, so after squaring, the home-system weight is one sixteenth of the weight
            // elsewhere, all else equal.
            RefuseFurtherSupportWeight = new Square(new Multiply(
                new ThreePointMapClamp(
                    new Square(new Heuristics.CalcPWCFromFleets("Fleet", "EnemyFleet")),
                    0f, 0.67f, 1f, 0f, 1f, 4f),
                new IfThenElse(
                    c => c.GetStarSystem("Actor") == c.GetStarSystem("Location"),
                    new ConstantValue("My Home System", 0.25f),
                    new ConstantValue("NOT My Home System", 1f)),
                new TraitToMultiplier<Cowardly>(Game, "Actor", 0.85f)
            ));
            // Reads "Impact" (the win-chance gain if every callable ruler answers) and the average
            // approval the actor receives from the "CallableRulers" sequence. The constant 2
            // becomes a factor of 4 once the product is squared.
            RaiseCallToArmsWeight = new Square(new Multiply(new ConstantValue(2f),
                new ThreePointMapClamp(new GetValueCalc("Impact on battle", "Impact"),
                    0f, 0.2f, 1f, 0f, 1f, 2f),
                new LinearMapClamp(
                    new AvgApprovalFrom(Game, "Actor", "CallableRulers"), -1f, 1f, 0f, 2f)));
            // Multiplies the battle impact with approval, kinship, master relations and moral
            // outcomes between actor, candidate and enemy. Any factor that maps to zero drops the
            // whole weight to zero, since the product is squared.
            AskForSupportWeight = new Square(new Multiply(
                new ThreePointMapClamp(new GetValueCalc("Impact on battle", "Impact"),
                    0f, 0.2f, 1f, 0f, 1f, 2f),
                new LinearMapClamp(
                    new AdjSumMutualApprovals(Game, "Actor", "CandidateCharacter"),
                    -2f, 2f, 0f, 2f),
                new LinearMapClamp(
                    new ApprovalTo(Game, "CandidateCharacter", "EnemyCharacter"),
                    -1f, 1f, 2f, 0f),
                new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "CandidateCharacter", false),
                    0f, 0.85f, 1f, 2f),
                new LinearMapClamp(
                    new KinshipFactor(Game, "CandidateCharacter", "EnemyCharacter", false),
                    0f, 0.85f, 1f, 0.5f),
                new IfThenElse(
                    c =>
                        CoreDom.Traversal.IsMaster(c.GetCharacter("Actor"),
                            c.GetCharacter("CandidateCharacter")),
                    new LinearMapClamp(
                        new AttackTirednessCalc(Game, "CandidateCharacter"),
                        0f, 1f, 2f, 0.5f),
                    new ConstantValue(1f)),
                new IfThenElse(
                    c =>
                        CoreDom.Traversal.IsMaster(c.GetCharacter("CandidateCharacter"),
                            c.GetCharacter("Actor")),
                    new ConstantValue(1.5f),
                    new ConstantValue(1f)),
                new LinearMapClamp(new Sum(new MoralStrengthFromList("CandidateAgreeMoralActs"),
                    new Multiply(-1f, new MoralStrengthFromList("CandidateRefuseMoralActs"))),
                    -2f, 2f, 0f, 2f)
            ));
            // Depends only on "Impact". For mercenaries that value is half the computed win-chance
            // delta, so hiring weighs less than a call to arms or a support request of equal
            // strength.
            HireMercenariesWeight = new Square(new Multiply(
                new ThreePointMapClamp(new GetValueCalc("Impact on battle", "Impact"),
                    0f, 0.2f, 1f, 0f, 1f, 2f)
            ));
            // Weight for retreat from the predicted win chance, scaled up for cowardly actors. The
            // last factor is 0 when the actor has more than 2 action points, so retreat gets a
            // non-zero weight only at 2 points or fewer.
            RetreatFromAttackWeight = new Square(new Multiply(
                new ThreePointMapClamp(
                    new Heuristics.CalcPWCFromFleets("Fleet", "EnemyFleet"),
                    0f, 0.2f, 0.4f, 4f, 1f, 0f),
                new TraitToMultiplier<Cowardly>(Game, "Actor", 1.5f),
                new IfThenElse(
                    c => c.GetCharacter("Actor").ActionPoints > 2,
                    new ConstantValue(0f),
                    new ConstantValue(1f))
            ));
        }

        /// <summary>
        /// Builds and closes the decision for one side and reports its outcome. If no choice
        /// callback runs during CloseAsDecision, the reset value NoMoreSupportRequired is returned.
        /// </summary>
        public DrawSupportResult Do(CombatPlanForSide plan, bool isLastSupportRequest)
        {
            // Reset first, because the field keeps the outcome of the previous call on this
            // instance.
            LastResult = DrawSupportResult.NoMoreSupportRequired;

            EventUpdate update = CombatDom.CreatePlanUpdate("Combat.AskForSupportDecisionUpdate",
                    plan,
                    MinimumImportance.Medium);
            // The description is rebuilt from scratch: a last-request text, or a warning specific
            // to attacker or defender, followed by the default text.
            update.ClearDescription();
            if (isLastSupportRequest)
            {
                update.AddDescription("LastSupportRequest");
            }
            else
            {
                update.AddDescription(plan.IsAttacker ? "AttackerWarning" : "DefenderWarning");
            }
            update.AddDefaultDescription();

            Decision decision = new Decision(plan.Fleet.FleetLeader);
            // Always present and unfiltered, so the decision keeps at least one choice even when
            // no other kind of support is available.
            decision.AddChoice(new DecisionChoice(Game, "Combat.DoNotAskForMilitarySupport",
                    () => { LastResult = DrawSupportResult.NoMoreSupportRequired; },
                    new DecisionChoice.Config
                    {
                        DoNotFilter = true,
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(plan.Fleet.FleetLeader),
                            new SuggestedInfo(plan.OpponentFleet.FleetLeader)
                        },
                        WeightCalculation = RefuseFurtherSupportWeight,
                        ExtendContext = new RefList
                        {
                            { "Fleet", plan.Fleet },
                            { "EnemyFleet", plan.OpponentFleet },
                            { "Location", plan.Fleet.Location }
                        }
                    }));

            // The combat context can forbid calls to arms outright. This is checked again inside
            // the callback before the chain to allied subjects starts.
            if (plan.CombatContext.CanMakeCallToArms)
            {
                AddFactionCallToArmsChoice(plan, decision);
            }

            AddAskSupportChoices(plan, decision);

            // An AI-led fleet is offered mercenaries only while it has none hired. A player-led
            // fleet is offered them regardless.
            if (plan.Fleet.FleetLeader.IsPlayerCharacter()
                || plan.Fleet.MercenaryStrength == FleetStrength.Zero)
            {
                AddHireMercenariesChoice(plan, decision);
            }

            // Only attackers may retreat. The callback marks the fleet as retreating and still
            // reports NoMoreSupportRequired.
            if (plan.IsAttacker)
            {
                decision.AddChoice(new DecisionChoice(Game, "Combat.RetreatFromAttack",
                    () =>
                    {
                        plan.Fleet.IsRetreating = true;
                        LastResult = DrawSupportResult.NoMoreSupportRequired;
                    },
                    new DecisionChoice.Config
                    {
                        DoNotFilter = true,
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(plan.Fleet.FleetLeader),
                            new SuggestedInfo(plan.OpponentFleet.FleetLeader)
                        },
                        WeightCalculation = RetreatFromAttackWeight,
                        ExtendContext = new RefList
                        {
                            { "Fleet", plan.Fleet },
                            { "EnemyFleet", plan.OpponentFleet }
                        }
                    }
                ));
            }

            // Returning LastResult right after this call depends on the chosen callback having run
            // by the time it returns.
            Game.Events.CloseAsDecision(update, decision, false);
            return LastResult;
        }

        /// <summary>
        /// Adds the call-to-arms choice only when the fleet's leading house leads its faction and
        /// that faction may issue a call for this plan.
        /// </summary>
        private void AddFactionCallToArmsChoice(CombatPlanForSide plan, Decision decision)
        {
            if (plan.Fleet.FleetLeadingHouse.IsLeading()
                && FactionCallToArms.CanIssue(plan.Fleet.FleetLeadingHouse.GetFaction(), plan))
            {
                FleetStrength currentStrength = plan.Fleet.ProjectedStrength;
                FleetStrength opponentStrength = plan.OpponentFleet.ProjectedStrength;
                FleetStrength maxAdditionalStrength =
                    FactionCallToArms.GetAdditionalStrengthIfAllAnswerCall(plan);
                // Impact is the win-chance delta from current strength to current plus the
                // strength gained if every called house answers. This is an upper bound, used for
                // both weight and display.
                float maxImpact = CombatPrediction.CalcPWCDelta(currentStrength,
                    currentStrength + maxAdditionalStrength, opponentStrength);

                decision.AddChoice(new DecisionChoice(Game, "Combat.CallToArmsChoice",
                    () =>
                    {
                        // Success is judged by whether the participant house list grew during the
                        // call. For example, 3 houses before and 4 after gives
                        // SupportRequestedAccepted, and 3 after gives SupportRequestedRefused.
                        int membersBeforeCallToArms = plan.Fleet.ParticipantHouseList.Count;
                        // The call is issued for plan.House, while the availability check and the
                        // callable rulers come from the fleet leading house's faction.
                        FactionCallToArms.Do(plan.House, plan);
                        LastResult = (plan.Fleet.ParticipantHouseList.Count >
                                      membersBeforeCallToArms)
                            ? DrawSupportResult.SupportRequestedAccepted
                            : DrawSupportResult.SupportRequestedRefused;
                        // The chain to allied subjects runs whether or not this call brought in
                        // houses, as long as calls to arms are still allowed.
                        if (plan.CombatContext.CanMakeCallToArms)
                        {
                            CallToArmsToAllySubjects(plan);
                        }
                    },
                    new DecisionChoice.Config
                    {
                        Cost = plan.IsAttacker ? FactionCallToArms.CallToArmsCost : Cost.Free,
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(plan.House.GetFaction(), typeof(RulersPanel)),
                            new SuggestedInfo(plan.OpponentFleet.FleetLeader)
                        },
                        ParameterDictionary = new Dictionary<string, object>
                        {
                            { "AdditionalStrength", maxAdditionalStrength.AsNonDefaultText() }
                        },
                        WeightCalculation = RaiseCallToArmsWeight,
                        ExtendContext = new RefList
                        {
                            {
                                "CallableRulers",
                                FactionCallToArms
                                    .GetCallableRulingHouses(
                                        plan.Fleet.FleetLeadingHouse.GetFaction(), plan)
                                    .Select(h => h.GetCurrentHead())
                            },
                            { "Impact", maxImpact }
                        }
                    }));
            }
        }

        private void AddAskSupportChoices(CombatPlanForSide plan, Decision decision)
        {
            // One ask-support choice per possible supporter, each with its own strength, impact
            // and predicted moral outcomes in its context.
            foreach (SupportRequest.PossibleSupporter possibleSupporter in SupportRequest
                .IdentifyPossibleSupporters(plan))
            {
                // Copied to a local so the config and the context refer to the same character the
                // callback later checks.
                Character candidateCharacter = possibleSupporter.Character;
                decision.AddChoice(new DecisionChoice(Game, "Combat.AskForMilitarySupport",
                    () =>
                    {
                        SupportRequest.AskForSupportSpecific(plan, possibleSupporter);
                        // Acceptance is read from whether the candidate now appears in the fleet's
                        // ally list after the request.
                        LastResult = (plan.Fleet.AllyList.Contains(possibleSupporter.Character))
                            ? DrawSupportResult.SupportRequestedAccepted
                            : DrawSupportResult.SupportRequestedRefused;
                    },
                    new DecisionChoice.Config
                    {
                        RelatedCharacterList = new List<Character> { candidateCharacter },
                        ParameterDictionary = new Dictionary<string, object>
                        {
                            { "AskedCharacter", candidateCharacter },
                            {
                                "AdditionalStrength",
                                possibleSupporter.AdditionalStrength.AsNonDefaultText()
                            }
                        },
                        Cost = plan.IsAttacker
                            ? (possibleSupporter.FleetLeaderIsMaster)
                                ? Cost.AP_Trivial
                                : AttackerAskSupportNonVassalCost
                            : Cost.Free,
                        WeightCalculation = AskForSupportWeight,
                        ExtendContext = new RefList
                        {
                            { "CandidateCharacter", candidateCharacter },
                            {
                                "EnemyCharacter",
                                plan.OpponentFleet.FleetLeader
                            },
                            {
                                "CandidateAgreeMoralActs",
                                possibleSupporter.PredictedMoralActOutcomeListIfTrade
                            },
                            {
                                "CandidateRefuseMoralActs",
                                possibleSupporter.PredictedMoralActOutcomeListIfRefuse
                            },
                            { "Impact", possibleSupporter.ImpactAsPWCDelta }
                        },
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(possibleSupporter.Character),
                            new SuggestedInfo(plan.OpponentFleet.FleetLeader)
                        }
                    }
                ));
            }
        }

        /// <summary>
        /// Adds the hire choice only when MercenaryHire allows hiring for this plan. The shown
        /// strength is the most that can be added.
        /// </summary>
        private void AddHireMercenariesChoice(CombatPlanForSide plan, Decision decision)
        {
            if (MercenaryHire.CanHire(plan))
            {
                FleetStrength mercStrength = MercenaryHire.GetMaxAdditionalStrength(plan);
                decision.AddChoice(new DecisionChoice(Game, "Combat.HireMercenariesChoice",
                    () =>
                    {
                        // Success is detected by comparing mercenary strength before and after the
                        // hire. If the strength is unchanged, the result is
                        // SupportRequestedRefused, even if the hire ran.
                        FleetStrength strengthBefore = plan.Fleet.MercenaryStrength;
                        MercenaryHire.Do(plan);
                        if (plan.Fleet.MercenaryStrength == strengthBefore)
                        {
                            LastResult = DrawSupportResult.SupportRequestedRefused;
                        }
                        else
                        {
                            LastResult = DrawSupportResult.SupportRequestedAccepted;
                        }
                    },
                    new DecisionChoice.Config
                    {
                        Cost = plan.IsAttacker ? Cost.AP_Trivial : Cost.Free,
                        ParameterDictionary = new Dictionary<string, object>
                        {
                            { "AdditionalStrength", mercStrength.AsNonDefaultText() }
                        },
                        SuggestedInfoList = new List<SuggestedInfo>
                        {
                            new SuggestedInfo(plan.Fleet.FleetLeader.House,
                                typeof(AccountsPanel)),
                            new SuggestedInfo(plan.OpponentFleet.FleetLeader)
                        },
                        WeightCalculation = HireMercenariesWeight,
                        ExtendContext = new RefList
                        {
                            {
                                "Impact",
                                CombatPrediction.CalcPWCDelta(plan.Fleet.ProjectedStrength,
                                    plan.Fleet.ProjectedStrength + mercStrength,
                                    plan.OpponentFleet.ProjectedStrength) / 2f
                            }
                        }
                    }
                ));
            }
        }

        /// <summary>
        /// Repeatedly issues one call to arms from the first member house able to make one, league
        /// calls for archon houses and faction calls for the others. The loop continues while the
        /// latest call returns true.
        /// </summary>
        private void CallToArmsToAllySubjects(CombatPlanForSide plan)
        {
            bool isSupportGranted = false;
            bool findNextCallableHouse = true;
            while (findNextCallableHouse)
            {
                // The flag stays false, and the loop ends, when no member house can issue a call
                // in a full pass.
                findNextCallableHouse = false; // we will set it to true again if found
                foreach (House house in plan.Fleet.MemberHouseList)
                {
                    // An archon house whose league cannot issue a call is skipped. It never falls
                    // through to the faction check.
                    if (house.IsArchon())
                    {
                        if (LeagueCallToArms.CanIssue(house.GetLeague(), plan))
                        {
                            // Both flags take the latest call's result. A false result ends the
                            // loop, and a true one restarts the scan from the first member house.
                            findNextCallableHouse =
                                isSupportGranted = LeagueCallToArms.Do(house, plan);
                            break;
                        }
                    }
                    else if (FactionCallToArms.CanIssue(house.GetFaction(), plan))
                    {
                        findNextCallableHouse =
                            isSupportGranted = FactionCallToArms.Do(house, plan);
                        break;
                    }
                }
            }

            // isSupportGranted holds only the most recent call's result. The update is therefore
            // posted when the chain ended because no house could call again after a successful
            // call, not when the last call returned false.
            if (isSupportGranted)
            {
                EventUpdate update =
                    CombatDom.CreatePlanUpdate("Combat.DependentsJoinedFleetUpdate",
                        plan, MinimumImportance.Medium);
                Game.Events.CloseUpdate(update);
            }
        }

        /// <summary>
        /// Outcome of one Do call, as set by the choice that ran.
        /// </summary>
        public enum DrawSupportResult
        {
            /// <summary>
            /// Set by the stop choice, by retreat, and by Do's reset when no callback runs.
            /// </summary>
            NoMoreSupportRequired,
            /// <summary>
            /// A call or request added houses, allies or mercenary strength to the fleet.
            /// </summary>
            SupportRequestedAccepted,
            /// <summary>
            /// A call or request was made but the fleet gained nothing from it.
            /// </summary>
            SupportRequestedRefused
        }
    }
}
