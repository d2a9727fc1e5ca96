/*
 * Lets a faction's leadership hand its whole faction over to another faction, in three ways: the
 * surrendering leader offers it, the receiving leader requests it, or the receiving leader demands
 * it. The constructor resolves the domain services, registers this object as a claim-pressing
 * factory with ClaimsDom, and builds the calculation trees that weight AI choices. CanOffer,
 * CanRequest and CanDemand decide whether each action is allowed. Offer, Request and Demand open
 * events carrying a decision, and the accepting choice calls Do, which raises emotions and status
 * events, merges the factions, and may install a ruler on a claimed system. The explicit interface
 * members let the claims system press an owning claim on a faction's capital through this
 * surrender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class SurrenderFaction : IClaimPressingActionFactory
    {
        /// <summary>
        /// Shared game object; every domain service below is looked up from its Domains collection
        /// once, in the constructor.
        /// </summary>
        private readonly Game Game;
        private readonly PoliticsDom PoliticsDom;
        private readonly WarDom WarDom;
        private readonly ClaimsDom ClaimsDom;
        private readonly CoreDom CoreDom;
        private readonly EmotionDom EmotionDom;
        private readonly MoralityDom MoralityDom;
        private readonly SocialStatusDom SocialStatusDom;
        /// <summary>
        /// Fixed weights for the two choices of an offered surrender: the accept choice always gets
        /// 1 and the refuse choice always gets 0.
        /// </summary>
        private readonly ICalculationNode AcceptOfferWeight = new ConstantValue(1f);
        private readonly ICalculationNode RefuseOfferWeight = new ConstantValue(0f);
        /// <summary>
        /// Entry 0 must stay a DecisionFactorSum, because RequestRefuse casts it back to read the
        /// key of its lowest factor; entry 1 is a constant 0.01.
        /// </summary>
        private readonly List<ICalculationNode> RequestDecisionWeightList;
        /// <summary>
        /// Weight of the accept choice built by GetAcceptDemandChoice when a claim is pressed as a
        /// demand.
        /// </summary>
        private readonly ICalculationNode AcceptClaimDemandWeight;

        public const int FavourStrength = 4;

        /// <summary>
        /// Requires the game's domains to be registered already, since each one is fetched with
        /// Domains.Get and used immediately, including the ClaimsDom registration and demand-weight
        /// cache.
        /// </summary>
        public SurrenderFaction(Game game)
        {
            Game = game;
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            WarDom = Game.Domains.Get<WarDom>();
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

            ClaimsDom.AddClaimPressingFactory(this);

            // Computes the square of 1 × ((−1 × accountable crimes of "Actor") raised to 0.95);
            // for a crimes value of −2 this is 2^0.95 ≈ 1.93, which squares to about 3.73.
            AcceptClaimDemandWeight = new Square(
                new Multiply(
                    1f,
                    new Power(
                        new Multiply(
                            -1f,
                            new AccountableCrimesCalc(Game, "Actor")),
                        new ConstantValue(.95f))));

            // Summed factors for accepting a surrender demand; each AddFactor pairs a reason text
            // key with a calculation node.
            var fixedDemandWeight = new DecisionFactorSum();

            // Maps mutual approval between "AskingCharacter" and "Actor" from −2..0.4 onto 1..0
            // and multiplies it by the actor's crimes clamped to −2..0; for example, approval −0.8
            // maps to 0.5, and with crimes −1 the factor is −0.5.
            fixedDemandWeight.AddFactor(
                "!Claims.AcceptFixedDemand.ApprovalFromReason",
                new Multiply(
                    new LinearMapClamp(
                        new AdjSumMutualApprovals(Game, "AskingCharacter", "Actor"),
                        -2f, .4f,
                        1f, 0f),
                    new LinearMapClamp(
                        new AccountableCrimesCalc(Game, "Actor"),
                        -2f, 0f,
                        -2f, 0f)));
            // Squares the power comparison of the actor's summed enemy strength against its own
            // strength and maps 0..1 onto −0.5..0.2 without clamping; a comparison of 0.5 gives
            // 0.25 and so −0.5 + 0.25 × 0.7 = −0.325.
            fixedDemandWeight.AddFactor(
                "!Politics.SurrenderFaction.FixedDemand.StrengthReason", 
                new LinearMap(
                    new Square(
                        new Heuristics.CalcPWC(
                            new Heuristics.SumEnemyStrength(Game, "Actor", true, true),
                            new Heuristics.StrengthByHouseType(Game, "Actor", true))),
                    0f, 1f,
                    -.5f, .2f));
            // Like the previous factor, but it cubes the comparison against the median known
            // faction strength; a comparison of 0.5 gives 0.125 and so about −0.41.
            fixedDemandWeight.AddFactor(
                "!Politics.SurrenderFaction.FixedDemand.MedianStrengthReason",
                new LinearMap(
                    new Cube(
                        new Heuristics.CalcPWC(
                            new Heuristics.MedianKnownFactionStrength(Game, true),
                            new Heuristics.StrengthByHouseType(Game, "Actor", true))),
                    0f, 1f,
                    -.5f, .2f));
            // Clamps years since the actor's last major change to 0..2 and maps them onto −0.5..0,
            // so one year gives −0.25 and two or more years give 0.
            fixedDemandWeight.AddFactor(
                "!Politics.SurrenderFaction.FixedDemand.ConsistencyReason",
                new LinearMapClamp(
                    new YearsSinceMajorChange(Game, "Actor"),
                    0f, 2f,
                    -.5f, 0f));
            
            // Demand reads this sum back with GetCachedAcceptFixedDemandWeight under the same
            // "DemandSurrender" key, so the two strings must match.
            ClaimsDom.PressClaimDemand.CacheAcceptFixedDemandWeight(
                "DemandSurrender",
                fixedDemandWeight);

            // The DecisionFactorSum takes a base term and then alternating reason keys and nodes.
            // The base is a per-character random offset between −0.1 and 0.1, and several keys
            // reuse the vassalage request texts.
            RequestDecisionWeightList = new List<ICalculationNode>
            {
                new DecisionFactorSum(
                    Game,
                    new LinearMapClamp(
                        new Heuristics.RandomBasedOnCharID("Actor"),
                        0f, 1f,
                        -.1f, .1f),
                    "!Politics.Vassalage.RequestRefuse.NotWeakReason",
                    new ThreePointMapClamp(
                        new CalcPWC(
                            Game,
                            new MedianKnownSovereignStrength(Game, true, false),
                            new DomainMilitaryStrength(Game, "Actor", true)),
                        0f, .8f,
                        1f, -2f,
                        -.25f, 1f),
                    "!Politics.Vassalage.RequestRefuse.StrongerReason",
                    new LinearMapClamp(
                        new CalcPWC(
                            Game,
                            new DomainMilitaryStrength(Game, "RequestingFaction", true),
                            new DomainMilitaryStrength(Game, "Actor", true)),
                        0f, .67f,
                        -1f, 0f),
                    "!Politics.Vassalage.RequestRefuse.NotEmbattledReason",
                    new ThreePointMapClamp(
                        new FactionNumEnemiesAnalysis(
                            Game,
                            "Actor"),
                        -1f, 0f,
                        1f, .5f,
                        0f, -.5f),
                    "!DecisionFactor.UnshownReason",
                    new LinearMapClamp(
                        new PWCWorstOnSystemFromAny(
                            "Actor", false),
                        .2f, 1f,
                        0f, .25f),
                    "!Politics.Vassalage.RequestRefuse.ApprovalReason",
                    new ThreePointMapClamp(
                        new AdjSumMutualApprovals(Game, "Actor", "RequestingFaction"),
                        -2f, 0f,
                        2f, -1f,
                        0f, .5f),
                    "!DecisionFactor.UnshownReason",
                    new LinearMap(
                        new AdjKinshipFactor(Game, "Actor", "RequestingFaction", false),
                        0f, .85f,
                        -.5f, .5f),
                    "!DecisionRefuse.AggressiveReason",
                    new LinearMapClamp(
                        new HasTrait<Brave>(Game, "Actor"),
                        -1f, 1f,
                        .15f, -.15f),
                    "!DecisionRefuse.GreedyReason",
                    new LinearMapClamp(
                        new HasTrait<Greedy>(Game, "Actor"),
                        -1f, 1f,
                        .15f, -.15f),
                    "!DecisionRefuse.ProudReason",
                    new LinearMapClamp(
                        new HasTrait<Proud>(Game, "Actor"),
                        -1f, 1f,
                        .15f, -.15f),
                    "!Politics.Vassalage.RequestRefuse.TooMuchChangeReason",
                    new LinearMapClamp(
                        new YearsSinceMajorChange(Game, "Actor"),
                        0f, 2f,
                        -1f, 0f)),
                new ConstantValue(.01f)
            };
        }

        /// <summary>
        /// Checks whether actor may offer its own faction to targetFaction. Absent, dead or
        /// identical parties give InvalidHide, while rule breaches give InvalidShow with a reason
        /// appended when invalidReason is not null. Border and vassal rules depend on how the two
        /// factions' leagues relate, and a separate war rule applies afterwards.
        /// </summary>
        public VisibleValidity CanOffer(Character actor, Faction targetFaction, LazyText invalidReason)
        {
            // A null actor lands here too, which is how CanDemand gets InvalidHide when the
            // defending faction has no current leader.
            if (actor == null || targetFaction == null || !targetFaction.IsAlive())
                return VisibleValidity.InvalidHide;

            // Only the living, current leader of a faction can offer.
            if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader())
                return VisibleValidity.InvalidHide;

            var actorFaction = actor.GetFaction();

            if (actorFaction == targetFaction)
                return VisibleValidity.InvalidHide;

            // Target has no league: the factions must border each other, and a vassal faction may
            // not surrender.
            if (targetFaction.League == null)
            {
                // the faction is not in a league
                if (!actorFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(targetFaction))
                {
                    if (invalidReason != null)
                        invalidReason.Append(actorFaction, " does not border ", targetFaction);
                    return VisibleValidity.InvalidShow;
                }

                // Checked only after the border test, so an actor that fails both checks is told
                // about the border.
                if (actorFaction.IsVassalFaction())
                {
                    if (invalidReason != null)
                        invalidReason.Append("A vassal faction can only surrender to other factions in the same league");
                    return VisibleValidity.InvalidShow;
                }
            }
            else if (actorFaction.League != targetFaction.League)
            {
                // offering and offered are not in the same league
                if (actorFaction.IsVassalFaction())
                {
                    if (invalidReason != null)
                        invalidReason.Append("A vassal faction can only surrender to other factions in the same league");
                    return VisibleValidity.InvalidShow;
                }

                if (!actorFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(targetFaction))
                {
                    if (invalidReason != null)
                        invalidReason.Append(actorFaction, " does not border ", targetFaction);
                    return VisibleValidity.InvalidShow;
                }
            }
            else
            {
                // offering and offered are in the same league
                if (actorFaction.IsVassalFaction() && targetFaction.IsVassalFaction())
                {
                    if (!actorFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(targetFaction))
                    {
                        if (invalidReason != null)
                            invalidReason.Append(actorFaction, " does not border ", targetFaction);
                        return VisibleValidity.InvalidShow;
                    }
                }
            }

            // When both factions lack a league they compare equal here, so a league-less target
            // that counts as a master faction takes this branch.
            if (actorFaction.League == targetFaction.League &&
                targetFaction.IsMasterFaction())
            {
                // Blocks a surrender to a same-league master while either faction fights an
                // explicit war that champions a claim.
                if (actorFaction.Get<FactionWars>().ExplicitWars.Any(w => w.ChampionedClaim != null) ||
                    targetFaction.Get<FactionWars>().ExplicitWars.Any(w => w.ChampionedClaim != null))
                {
                    if (invalidReason != null)
                        invalidReason.Append(actorFaction, " cannot be surrendered to ", targetFaction,
                            " while either are involved in a war championing a claim");
                    return VisibleValidity.InvalidShow;
                }
            }
            else if (actorFaction.Get<FactionWars>().ExplicitWars.Any(
                w => w.GetOpposingFaction(actorFaction) != targetFaction))
            {
                if (invalidReason != null)
                    invalidReason.Append(actorFaction, " cannot be surrendered to ", targetFaction,
                        " while it is at war with a third party");
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Mirror of CanOffer for the case where actor asks targetFaction to surrender to actor's
        /// faction. Bordering is tested from the target's side, the vassal restriction applies to
        /// the target, and the war rule looks at the target's wars.
        /// </summary>
        public VisibleValidity CanRequest(Character actor, Faction targetFaction, LazyText invalidReason)
        {
            if (actor == null || targetFaction == null || !targetFaction.IsAlive())
                return VisibleValidity.InvalidHide;

            if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader())
                return VisibleValidity.InvalidHide;

            var actorFaction = actor.GetFaction();

            if (actorFaction == targetFaction)
                return VisibleValidity.InvalidHide;

            // Here the league test looks at the actor's faction: when it has no league, only
            // bordering is required.
            if (actorFaction.League == null)
            {
                // the faction is not in a league
                if (!targetFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(actorFaction))
                {
                    if (invalidReason != null)
                        invalidReason.Append(actorFaction, " does not border ", targetFaction);
                    return VisibleValidity.InvalidShow;
                }
            }
            else if (actorFaction.League != targetFaction.League)
            {
                // offering and offered are not in the same league
                if (targetFaction.IsVassalFaction())
                {
                    if (invalidReason != null)
                        invalidReason.Append("A vassal faction can only join other factions in the same league");
                    return VisibleValidity.InvalidShow;
                }

                if (!targetFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(actorFaction))
                {
                    if (invalidReason != null)
                        invalidReason.Append(actorFaction, " does not border ", targetFaction);
                    return VisibleValidity.InvalidShow;
                }
            }
            else
            {
                // offering and offered are in the same league
                if (actorFaction.IsVassalFaction() && targetFaction.IsVassalFaction())
                {
                    if (!actorFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(targetFaction))
                    {
                        if (invalidReason != null)
                            invalidReason.Append(actorFaction, " does not border ", targetFaction);
                        return VisibleValidity.InvalidShow;
                    }
                }
            }

            var actorWars = actorFaction.Get<FactionWars>();

            // A faction already at war with the target cannot ask it to surrender, and the action
            // is hidden rather than explained.
            if (actorWars.IsConsideredAtWarWith(targetFaction))
                return VisibleValidity.InvalidHide;

            // When the asking faction is the league's master, neither side may be in a
            // claim-championing war; otherwise the target may be at war only with the asking
            // faction.
            if (actorFaction.League == targetFaction.League &&
                actorFaction.IsMasterFaction())
            {
                if (actorWars.ExplicitWars.Any(w => w.ChampionedClaim != null) ||
                    targetFaction.Get<FactionWars>().ExplicitWars.Any(w => w.ChampionedClaim != null))
                {
                    if (invalidReason != null)
                        invalidReason.Append(targetFaction, " cannot be surrendered to ", actorFaction,
                            " while either are involved in a war championing a claim");
                    return VisibleValidity.InvalidShow;
                }
            }
            else if (targetFaction.Get<FactionWars>().ExplicitWars.Any(
                w => w.GetOpposingFaction(targetFaction) != actorFaction))
            {
                if (invalidReason != null)
                    invalidReason.Append(targetFaction, " cannot be surrendered to ", actorFaction,
                        " while it is at war with a third party");
                return VisibleValidity.InvalidShow;
            }

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Convenience overload for callers that need only a yes or no and no reason text.
        /// </summary>
        public bool CanDemand(Character actor, Faction targetFaction)
        {
            return CanDemand(actor, targetFaction, null) == VisibleValidity.Valid;
        }

        /// <summary>
        /// Decides whether actor may demand that targetFaction surrender. It rules out factions
        /// whose capital the actor already claims and wars that champion a claim, then checks
        /// whether the target's current leader could make the matching offer to the actor's
        /// faction.
        /// </summary>
        public VisibleValidity CanDemand(Character actor, Faction targetFaction, LazyText invalidReason)
        {
            if (actor == null || targetFaction == null || !targetFaction.IsAlive())
                return VisibleValidity.InvalidHide;

            if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader())
                return VisibleValidity.InvalidHide;

            var actorFaction = actor.GetFaction();

            if (actorFaction == targetFaction)
                return VisibleValidity.InvalidHide;

            var claims = actorFaction.Get<FactionClaims>();

            // Any claim strength other than None on the target's capital hides the surrender
            // demand.
            if (claims.GetOwningClaimStrength(targetFaction.CapitalSystem) != ClaimStrength.None)
                return VisibleValidity.InvalidHide; // already claims that system

            // Only wars in which the target is the defending faction are checked here.
            if (actorFaction.Get<FactionWars>().ExplicitWars.Any(w => w.DefendingFaction == targetFaction &&
                                                                      w.ChampionedClaim != null))
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " cannot make demands in the war with ", targetFaction,
                        " because the war is championing a claim");
                return VisibleValidity.InvalidShow;
            }

            // Roles are reversed here, so every rule of CanOffer applies with the target as the
            // surrendering side, and its reason text becomes this method's reason text.
            var defendingLeader = targetFaction.GetCurrentLeader();
            var offeringValidity = CanOffer(defendingLeader, actorFaction, invalidReason);

            if (offeringValidity != VisibleValidity.Valid)
                return offeringValidity;

            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Asks the target faction's current leader whether to accept offeringFaction's surrender.
        /// Accepting runs Do with the offering faction surrendering as a gift and its leader
        /// blamed; refusing runs Refuse.
        /// </summary>
        public void Offer(Faction offeringFaction, Faction targetFaction)
        {
            var offeringLeader = offeringFaction.GetCurrentLeader();
            var targetLeader = targetFaction.GetCurrentLeader();

            var eventUpdate = Game.Events.OpenUpdate("Politics.SurrenderFaction.OfferUpdate");
            eventUpdate.SetLocation(offeringFaction.CapitalSystem);
            eventUpdate.AddRelatedCharacter(offeringLeader, "Leader");

            // Built without a weight list, so the fixed AcceptOfferWeight and RefuseOfferWeight
            // decide the AI's leaning.
            var decision = new Decision(targetLeader);
            decision.AddChoice(new DecisionChoice(Game, "Politics.SurrenderFaction.AcceptChoice",
                () => { Do(offeringFaction, targetFaction, offeringLeader, GiveContext.Gift); },
                new DecisionChoice.Config
                {
                    TitleKey = "General.AcceptOffer",
                    SuggestedInfoList = new List<SuggestedInfo>
                    {
                        new SuggestedInfo(offeringLeader),
                        new SuggestedInfo<WarsPanel>(offeringFaction)
                    },
                    WeightCalculation = AcceptOfferWeight
                }));
            decision.AddChoice(new DecisionChoice(Game, "Politics.SurrenderFaction.RefuseChoice",
                () => { Refuse(offeringFaction, targetFaction); },
                new DecisionChoice.Config
                {
                    TitleKey = "General.RefuseOffer",
                    SuggestedInfoList = new List<SuggestedInfo>
                    {
                        new SuggestedInfo(offeringLeader),
                        new SuggestedInfo<WarsPanel>(offeringFaction)
                    },
                    WeightCalculation = RefuseOfferWeight
                }));

            Game.Events.CloseAsDecision(eventUpdate, decision, false);
        }

        /// <summary>
        /// Asks the target faction's leader whether to surrender to requestingFaction. On
        /// acceptance the target faction is the one that merges away, with its own leader blamed.
        /// </summary>
        public void Request(Faction requestingFaction, Faction targetFaction)
        {
            var requestingLeader = requestingFaction.GetCurrentLeader();
            var targetLeader = targetFaction.GetCurrentLeader();

            var eventUpdate = Game.Events.OpenUpdate("Politics.SurrenderFaction.RequestUpdate");
            eventUpdate.SetLocation(requestingFaction.CapitalSystem);
            eventUpdate.AddRelatedCharacter(requestingLeader, "Leader");

            // The RefList binds "RequestingFaction", which several nodes in
            // RequestDecisionWeightList read.
            var decision = new Decision(targetLeader, RequestDecisionWeightList,
                new RefList
                {
                    { "RequestingFaction", requestingFaction }
                });
            decision.AddChoice(new DecisionChoice(Game, "Politics.SurrenderFaction.Request.AcceptChoice",
                () => { Do(targetFaction, requestingFaction, targetLeader, GiveContext.Gift); },
                new DecisionChoice.Config
                {
                    TitleKey = "General.AcceptOffer"
                }));
            decision.AddChoice(new DecisionChoice(Game, "Politics.SurrenderFaction.Request.RefuseChoice",
                () => { RequestRefuse(requestingFaction, targetFaction); },
                new DecisionChoice.Config
                {
                    TitleKey = "General.RefuseOffer"
                }));


            Game.Events.CloseAsDecision(eventUpdate, decision, false);
        }

        /// <summary>
        /// Presents a surrender demand from demandingFaction to the target's leader. A header
        /// update is opened first and closed last, so the demand update and everything raised by
        /// FixedDemand sit beneath it.
        /// </summary>
        public void Demand(Faction demandingFaction, Faction targetFaction)
        {
            var headerUpdate = Game.Events.OpenUpdate("Politics.SurrenderFaction.DemandHeaderUpdate",
                ContextWhileOpen.DoesntProvideContext, StoryAbstraction.TightDependent);
            headerUpdate.SetLocation(targetFaction.CapitalSystem);
            headerUpdate.SetParameter("Faction", targetFaction);

            var demandingLeader = demandingFaction.GetCurrentLeader();
            var defendingLeader = targetFaction.GetCurrentLeader();

            // The demand consequence is computed from the two leaders; an EndWar consequence
            // lowers both characters' minimum importance on the update from Medium to Low.
            var demandConsequence = ClaimsDom.PressClaimDemand.GetDemandConsequence(
                demandingLeader, defendingLeader);

            var eventUpdate = Game.Events.OpenUpdate("Politics.SurrenderFaction.DemandUpdate");
            eventUpdate.SetLocation(demandingFaction.CapitalSystem);
            eventUpdate.AddRelatedCharacter(
                demandingLeader,
                minImportance: demandConsequence ==
                               DemandConsequence.EndWar
                    ? MinimumImportance.Low
                    : MinimumImportance.Medium,
                useParameterName: "Leader");
            eventUpdate.AddRelatedCharacter(
                defendingLeader,
                minImportance: demandConsequence ==
                               DemandConsequence.EndWar
                    ? MinimumImportance.Low
                    : MinimumImportance.Medium,
                useParameterName: "TargetLeader");
            eventUpdate.SetParameter("Faction", targetFaction);

            // Accepting runs Do as a forced surrender, blaming the demanding leader and weighting
            // the choice with the fixed demand sum cached in the constructor.
            var demandDecisionChoice = new DecisionChoice(
                Game,
                "Politics.SurrenderFaction.DemandedChoice",
                () => { Do(targetFaction, demandingFaction, demandingLeader, GiveContext.Forced); },
                new DecisionChoice.Config
                {
                    ParameterDictionary =
                        new Dictionary<string, object>
                        {
                            { "ClaimingFaction", demandingFaction }
                        },
                    WeightCalculation = ClaimsDom.PressClaimDemand.GetCachedAcceptFixedDemandWeight(
                        "DemandSurrender", defendingLeader, demandingLeader)
                });

            // The defending leader feels the demand emotion, with the demanding leader held solely
            // responsible at full weight.
            EmotionDom.AddEventEmotion(
                eventUpdate,
                "Claims.DemandSurrenderEmotion",
                defendingLeader,
                ResponsibleParty.Solely(demandingLeader, 1f), 
                1f);

            // Cost text handed to FixedDemand, with the target faction filled into {0}.
            var cost = new ParamedScript(Game, " to surrender {0}",
                targetFaction);

            ClaimsDom.PressClaimDemand.FixedDemand(eventUpdate, demandingLeader, defendingLeader,
                demandDecisionChoice, cost);
            
            // Copies the child's presentation onto the header before closing it, so this must
            // follow FixedDemand.
            Game.Events.CopyPresentationFromLastChild();
            Game.Events.CloseUpdate(headerUpdate);
        }

        /// <summary>
        /// Folds surrenderingFaction into targetFaction. It raises emotions and status events while
        /// both factions still exist, merges them, forgives trespasses unless forced, checks for
        /// game over, and installs a ruler when the receiving faction was attacking for a ruling
        /// claim.
        /// </summary>
        public void Do(
            Faction surrenderingFaction,
            Faction targetFaction,
            Character blamedCharacter,
            GiveContext context)
        {
            var surrenderingLeader = surrenderingFaction.GetCurrentLeader();
            targetFaction.GetLegalLeader();
            var targetLeader = targetFaction.GetCurrentLeader();

            var eventUpdate = Game.Events.OpenUpdate("Politics.SurrenderFaction.SurrenderUpdate");
            eventUpdate.SetLocation(surrenderingFaction.CapitalSystem);
            eventUpdate.AddRelatedCharacter(surrenderingLeader, MinimumImportance.Medium, "Leader");
            eventUpdate.AddRelatedCharacter(targetLeader, MinimumImportance.Medium, "TargetLeader");
            eventUpdate.SetParameter("Faction", surrenderingFaction);

            // Only an explicit war in which the receiving faction is the attacker can supply a
            // claim to settle.
            var war = targetFaction.Get<FactionWars>().GetExplicitWarWith(surrenderingFaction);
            RulingClaim claim = null;

            if (war != null && war.AttackingFaction == targetFaction)
            {
                // The claim is validated before ChampionedClaim is read; a claim that is not a
                // RulingClaim leaves claim null and skips ruler installation.
                war.ValidateClaim();
                claim = war.ChampionedClaim as RulingClaim;
            }

            // change heads
            var originalHouseType = surrenderingLeader.House.GetHouseType();

            foreach (var character in surrenderingFaction.LeaderList)
            {
                EmotionDom.AddEmotion(
                    new HeadRankChangedEmotion(Game, eventUpdate, character, ResponsibleParty.Solely(blamedCharacter, 1f),
                        originalHouseType,
                        HouseType.Ruling));
            }

            SocialStatusDom.AddEvent("Politics.SurrenderedFactionStatusEvent", eventUpdate, surrenderingLeader);

            // emotions
            int totalSystemCount;
            // Territory size for the gain emotion: a master faction counts every system in its
            // league, any other faction only its own. For example, a league with 4, 5 and 6
            // systems totals 15, and taking in a 3-system faction moves it from 15 to 18.
            if (targetFaction.IsMasterFaction())
            {
                totalSystemCount = targetFaction.League.FactionList.Sum(f => f.SystemList.Count());
            }
            else
            {
                totalSystemCount = targetFaction.SystemList.Count();
            }

            // Counted before the merge runs, together with the status event below, which lists the
            // surrendering faction's systems.
            var surrenderingFactionSystemCount = surrenderingFaction.SystemList.Count();

            foreach (var character in targetFaction.LeaderList)
            {
                EmotionDom.AddEmotion(new FactionGainedEmotion(Game, eventUpdate,
                    character, ResponsibleParty.Solely(blamedCharacter, 1f),
                    totalSystemCount,
                    totalSystemCount + surrenderingFactionSystemCount));
            }

            SocialStatusDom.AddEvent(
                SystemGainedStatusEvent.Get(Game, eventUpdate, targetLeader, surrenderingFaction.SystemList));

            // do merge
            PoliticsDom.Faction.Merge(
                targetFaction, 
                surrenderingFaction, 
                isCoercive: context == GiveContext.Forced);

            // Trespasses between the two leaders are forgiven only for gifted surrenders, not
            // forced ones.
            if (context != GiveContext.Forced)
                PoliticsDom.ChangeMasterSubject.ForgiveTrespasses(targetLeader, surrenderingLeader);

            // Runs after the merge, so the game-over check sees the merged factions.
            CoreDom.PlayerManagement.CheckForGameOver();

            // The surrendering leader and the claim's claimant are passed to ChooseRuler, and the
            // chosen ruler is installed on the claimed system together with the war.
            if (claim != null)
            {
                var newRuler = WarDom.AttackOnSystem.SystemConquered.DetermineSystemRuler.ChooseRuler(
                    claim.ClaimedSystem, surrenderingLeader, claim,
                    claim.Claimant.Yield());

                WarDom.AttackOnSystem.SystemConquered.DetermineSystemRuler.InstallRuler(
                    claim.ClaimedSystem, newRuler, war, surrenderingLeader);
            }

            // Closing happens last, so every emotion, status event and ruler change above belongs
            // to this update.
            Game.Events.CloseUpdate(eventUpdate);
        }

        /// <summary>
        /// Records a hidden refusal event in which the offering leader feels rejected and the
        /// target leader is held fully responsible.
        /// </summary>
        private void Refuse(Faction offeringFaction, Faction targetFaction)
        {
            var offeringLeader = offeringFaction.GetCurrentLeader();
            var targetLeader = targetFaction.GetCurrentLeader();

            var eventUpdate = Game.Events.OpenUpdate("Politics.SurrenderFaction.RefuseUpdate");
            eventUpdate.SetLocation(targetFaction.CapitalSystem);
            eventUpdate.AddRelatedCharacter(targetLeader, "Leader");
            eventUpdate.AddRelatedCharacter(offeringLeader, "OfferingLeader");
            eventUpdate.IsHidden = true;

            EmotionDom.AddEventEmotion(eventUpdate, "Politics.SurrenderFaction.OfferRefusedEmotion", offeringLeader,
                new List<ResponsibleParty>
                {
                    new ResponsibleParty(targetLeader, 1f)
                }, 1f);

            Game.Events.CloseUpdate(eventUpdate);
        }

        /// <summary>
        /// Hidden counterpart of Refuse for requests; the requesting leader's emotion blames the
        /// target leader.
        /// </summary>
        private void RequestRefuse(Faction requestingFaction, Faction targetFaction)
        {
            var requestingLeader = requestingFaction.GetCurrentLeader();
            var targetLeader = targetFaction.GetCurrentLeader();

            var eventUpdate = Game.Events.OpenUpdate("Politics.SurrenderFaction.RequestRefuseUpdate");
            eventUpdate.SetLocation(targetFaction.CapitalSystem);
            eventUpdate.AddRelatedCharacter(targetLeader, "Leader");
            eventUpdate.AddRelatedCharacter(requestingLeader, "RequestingLeader");
            // Player requesters get a description keyed by the factor DecisionFactorSum reports as
            // its last lowest, which is why entry 0 of the list is cast back to that type.
            if (requestingLeader.IsPlayerCharacter())
            {
                eventUpdate.AddDescription(((DecisionFactorSum) RequestDecisionWeightList[0]).GetKeyOfLastLowestFactor());
            }
            
            eventUpdate.IsHidden = true;

            EmotionDom.AddEventEmotion(
                eventUpdate, 
                "Politics.SurrenderFaction.RequestRefusedEmotion",
                requestingLeader, 
                new List<ResponsibleParty>
                {
                    new ResponsibleParty(targetLeader, 1f)
                }, 
                1f);

            Game.Events.CloseUpdate(eventUpdate);
        }

        /// <summary>
        /// Allows direct pressing only for an owning claim on the capital of the actor's own
        /// faction, and only if the actor could offer that faction to the claiming faction; every
        /// other claim gives false.
        /// </summary>
        bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
        {
            var owningClaim = claim as OwningClaim;

            if (owningClaim != null)
            {
                var characterFaction = actor.GetFaction();

                if (owningClaim.ClaimedSystem.Faction == characterFaction &&
                    owningClaim.ClaimedSystem.IsCapitalSystem())
                {
                    return this.CanOffer(actor, owningClaim.ClaimingFaction, null) == VisibleValidity.Valid;
                }
            }

            return false;
        }

        /// <summary>
        /// The pressing actor is always the loser, since pressing means surrendering the actor's
        /// own faction.
        /// </summary>
        Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
        {
            return actor;
        }

        /// <summary>
        /// Builds a disabled accept choice that runs Do as a forced surrender of the claimed
        /// system's faction to the claiming faction, weighted by AcceptClaimDemandWeight.
        /// </summary>
        DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter,
            Character acceptingCharacter,
            Claim claim)
        {
            var owningClaim = claim as OwningClaim;

            return new DecisionChoice(
                Game, 
                "Politics.SurrenderFaction.DemandedChoice",
                () => { Do(owningClaim.ClaimedSystem.Faction, owningClaim.ClaimingFaction, blamedCharacter, GiveContext.Forced); },
                new DecisionChoice.Config
                {
                    ParameterDictionary =
                        new Dictionary<string, object>
                        {
                            { "ClaimingFaction", owningClaim.ClaimingFaction }
                        },
                    WeightCalculation = AcceptClaimDemandWeight,
                    IsDisabled = true,
                });
        }

        /// <summary>
        /// Championing the claim is a gifted surrender of the claimed system's faction to the
        /// claiming faction, with the actor blamed.
        /// </summary>
        void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
        {
            var owningClaim = claim as OwningClaim;

            this.Do(owningClaim.ClaimedSystem.Faction, owningClaim.ClaimingFaction, actor, GiveContext.Gift);
        }

        /// <summary>
        /// Championing through surrender records no moral acts.
        /// </summary>
        IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
        {
            return Enumerable.Empty<MoralAct>();
        }

        /// <summary>
        /// Text keys naming the demand and champion actions for the claims system.
        /// </summary>
        string IClaimPressingActionFactory.DemandActionName =>
            "Politics.SurrenderFaction.DemandAction";

        string IClaimPressingActionFactory.ChampionActionName =>
            "Politics.SurrenderFaction.ChampionAction";
    }
}
