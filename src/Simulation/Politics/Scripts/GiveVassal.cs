/*
 * Moves a vassal faction out of its current master's league and into another faction's league,
 * either as a voluntary gift or as a forced transfer after a demand or a pressed claim. The
 * constructor resolves the shared domains, registers this instance with the claims domain, and
 * builds the AI weight trees used by the decisions raised later. CanGiveAway, CanGiveAwayTo and
 * CanDemand gate the actions. The one-argument Do raises a choose-target decision whose choices
 * call the four-argument Do, and DemandVassal and the claim interface members route into the
 * five-argument Do. That last overload records emotions, status events and favour acts under one
 * update, then rearranges leagues before closing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    using AI = Telmetra.StarDynasties.Engine.AI;
    using ProximitySys = Telmetra.StarDynasties.Engine.ProximitySys;
    using Actions = Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.Data.Entities;

    /// <summary>
    /// The claim interface is implemented explicitly, so its name properties and claim hooks are
    /// reachable only through a reference typed as that interface, not as public members of this
    /// class.
    /// </summary>
    class GiveVassal : Claims.IClaimPressingActionFactory
    {
        /// <summary>
        /// Strength handed to the moral rule behind GiveVassalFavour.
        /// </summary>
        public const int FavourStrength = 3;

        /// <summary>
        /// Key the claims domain uses to name the demand action built from this factory.
        /// </summary>
        string Claims.IClaimPressingActionFactory.DemandActionName
        {
            get { return "Politics.GiveVassal.DemandAction"; }
        }

        string Claims.IClaimPressingActionFactory.ChampionActionName
        {
            get { return "Politics.GiveVassal.ChampionAction"; }
        }

        /// <summary>
        /// Domain handles resolved once in the constructor and reused by every method below.
        /// </summary>
        private readonly Game Game;
        private readonly PoliticsDom PoliticsDom;
        private readonly Core.CoreDom CoreDom;
        private readonly EmotionDom EmotionDom;
        private readonly Engine.Claims.ClaimsDom ClaimsDom;
        private readonly SocialStatus.SocialStatusDom SocialStatusDom;
        /// <summary>
        /// Favour moral act fired from the five-argument Do only when the transfer is a Gift, from
        /// the giver to the receiving faction's legal leader.
        /// </summary>
        public readonly Simulation.Morality.SimpleMoralActFactory GiveVassalFavour;

        /// <summary>
        /// Weight of the changed-mind choice in Do: the square of one minus the actor's direct
        /// vassal penalty. For example, a penalty of 0.4 gives 0.6, squared to 0.36.
        /// </summary>
        private readonly AI.CalculationTree.ICalculationNode KeepFactionWeight;
        /// <summary>
        /// Weight of each destination choice in Do: the square of the product of three mapped
        /// factors (mutual approvals, kinship and political stance between Actor and Faction).
        /// </summary>
        private readonly AI.CalculationTree.ICalculationNode ChooseFactionWeight;
        /// <summary>
        /// Offer weights. Element 0 must stay a DecisionFactorSum, because RefuseFaction casts it
        /// to read the key of its lowest factor.
        /// </summary>
        private readonly List<AI.CalculationTree.ICalculationNode> OfferFactionWeightList;
        /// <summary>
        /// Constant weight given to the accept choice built in GetAcceptDemandChoice.
        /// </summary>
        private readonly AI.CalculationTree.ICalculationNode AcceptClaimDemandWeight = new AI.CalculationTree.ConstantValue(1);

        public GiveVassal(Game game)
        {
            Game = game;
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            CoreDom = Game.Domains.Get<Core.CoreDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            ClaimsDom = Game.Domains.Get<Engine.Claims.ClaimsDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatus.SocialStatusDom>();

            // Registers this factory with the claims domain, which is what makes the explicit
            // interface members below reachable.
            ClaimsDom.AddClaimPressingFactory(this);

            GiveVassalFavour = new Simulation.Morality.SimpleMoralActFactory(Game, "Politics.GiveVassalFavour",
                    Simulation.Morality.MoralActType.Favour,
                    new Simulation.Morality.MoralRuleFactory(
                            Game,
                            "Politics.GiveVassalFavourMoralRule",
                            FavourStrength));

            // Uses the Actor context parameter only, so the weight depends on the giver and not on
            // the faction being given.
            KeepFactionWeight = new AI.CalculationTree.Square(
                new AI.CalculationTree.OneMinusX(
                    new Simulation.Politics.AI.Calculations.DirectVassalPenalty(Game, "Actor")));

            // Mutual approvals are clamped through the points -2, 0 and 2 onto 0, 1 and 2, and
            // stance is clamped into 0 to 0.5. Unlike the other maps, kinship goes through an
            // unclamped LinearMap. With approvals at 0 (factor 1), kinship at 0 and stance at 1
            // (factor 0.5), the product is 0.85 × 0.5 ≈ 0.43 if kinship 0 maps to 0.85. That
            // product is then squared.
            ChooseFactionWeight = new AI.CalculationTree.Square(
                new AI.CalculationTree.Multiply(
                    new AI.CalculationTree.ThreePointMapClamp(
                        new Relationships.AI.AdjSumMutualApprovals(
                            Game,
                            "Actor",
                            "Faction"),
                        -2, 0, 2,
                        0, 1, 2),
                    new AI.CalculationTree.LinearMap(
                        new Kinship.AI.AdjKinshipFactor(
                            Game,
                            "Actor",
                            "Faction"),
                        0,
                        0.85f,
                        1,
                        2),
                    new AI.CalculationTree.LinearMapClamp(
                        new Politics.AI.PoliticalStanceCalc(
                            Game,
                            "Actor",
                            "Faction"),
                        0,
                        1,
                        0,
                        0.5f)));

            // The first entry sums three factors. A per-character random jitter in -0.1 to 0.1
            // keeps equal candidates from tying. A relationship reason maps approvals -2, 0 and 2
            // onto -1, 0 and 0.25. An administrative reason maps the next direct vassal penalty 0
            // to 1 onto 1 down to -0.25.
            OfferFactionWeightList = new List<AI.CalculationTree.ICalculationNode>()
            {
                new AI.CalculationTree.DecisionFactorSum(
                    Game,
                    new AI.CalculationTree.LinearMapClamp(
                            new Heuristics.RandomBasedOnCharID(
                                "Actor"),
                            0,
                            1,
                            -0.1f,
                            0.1f),
                    "!Politics.GiveVassal.BadRelationshipReason",
                    new AI.CalculationTree.ThreePointMapClamp(
                        new Simulation.Relationships.AI.AdjSumMutualApprovals(
                            Game,
                            "Actor",
                            "Faction"),
                        -2, 0, 2,
                        -1, 0, 0.25f),
                    "!Politics.GiveVassal.AdministrativeReason",
                    new AI.CalculationTree.LinearMapClamp(
                            new Politics.AI.Calculations.NextDirectVassalPenalty(
                                Game,
                                "Actor"),
                            0,
                            1,
                            1,
                            -0.25f)),
                new AI.CalculationTree.ConstantValue(0.01f)
            };

            // Refusal factors for the fixed DemandVassal demand. Good approvals pull toward
            // refusal less: -2 adds 0.25 and 2 adds -0.25. Kinship from 0 to 1 adds 0 down to
            // -0.25.
            var fixedDemand = new AI.CalculationTree.DecisionFactorSum();
            fixedDemand.AddFactor("!Politics.GiveVassal.FixedDemandRefuseReason",
                                  new AI.CalculationTree.ThreePointMapClamp(
                                      new Simulation.Relationships.AI.AdjSumMutualApprovals(
                                          Game,
                                          "Actor",
                                          "Faction"),
                                      -2, 0, 2,
                                      0.25f, 0.0f, -0.25f));
            fixedDemand.AddFactor("!Politics.GiveVassal.KinshipDemandRefuseReason",
                                  new AI.CalculationTree.LinearMapClamp(
                                      new Kinship.AI.AdjKinshipFactor(
                                          Game,
                                          "Actor",
                                          "Faction"),
                                      0,
                                      1,
                                      0,
                                      -0.25f));
            // Cached under the key "DemandVassal". DemandVassal must read it back with exactly the
            // same key.
            ClaimsDom.PressClaimDemand.CacheAcceptFixedDemandWeight("DemandVassal", fixedDemand);
        }

        /// <summary>
        /// Checks whether the actor may give away targetFaction at all, before a destination is
        /// known. InvalidHide covers structural mismatches and adds no text. InvalidShow is
        /// returned with an appended reason when invalidReason is not null.
        /// </summary>
        public Actions.VisibleValidity CanGiveAway(Character actor, Faction targetFaction, Text.LazyText invalidReason)
        {
            if (actor == null || targetFaction == null)
                return Actions.VisibleValidity.InvalidHide;

            // Only a living archon may give a vassal away.
            if (!actor.IsAlive() || !actor.IsArchon())
                return Actions.VisibleValidity.InvalidHide;

            var actorFaction = actor.GetFaction();
            if (actorFaction == targetFaction)
                return Actions.VisibleValidity.InvalidHide;

            // The target must belong to the actor's own league. This also makes the league
            // exclusion in the one-argument Do equal to the actor's league.
            if (actorFaction.League != targetFaction.League)
                return Actions.VisibleValidity.InvalidHide;

            // Null destination, because no receiving faction has been chosen yet.
            if (actorFaction.Get<Simulation.Politics.Wars.Components.FactionWars>()
                            .IsConstrainedFromTransferring(targetFaction, null))
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " cannot give away ", targetFaction,
                                         " because it is involved in, or nearby to, an ongoing war");
                return Actions.VisibleValidity.InvalidShow;
            }

            // At least one bordering faction must be independent or in a different league. These
            // are exactly the two groups the one-argument Do offers as destinations, so a Valid
            // result means the decision has at least one destination choice.
            if (targetFaction.Get<ProximitySys.FactionProximity>().NearbyFactionList
                             .Any(f => f.League == null || f.League != actorFaction.League) == false)
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " cannot give away ", targetFaction,
                                         " because it does not border any other independent faction or league");
                return Actions.VisibleValidity.InvalidShow;
            }

            return Actions.VisibleValidity.Valid;
        }

        /// <summary>
        /// Same gate as CanGiveAway but for a concrete destination, so the war check also considers
        /// the destination. The optional flag is forwarded to the war check unchanged.
        /// </summary>
        public Actions.VisibleValidity CanGiveAwayTo(Character actor, Faction targetFaction, Faction destinationFaction, Text.LazyText invalidReason, bool ignoreExplcitWar = false)
        {
            if (actor == null || targetFaction == null)
                return Actions.VisibleValidity.InvalidHide;

            if (!actor.IsAlive() || !actor.IsArchon())
                return Actions.VisibleValidity.InvalidHide;

            var actorFaction = actor.GetFaction();
            if (actorFaction == targetFaction)
                return Actions.VisibleValidity.InvalidHide;

            // A faction cannot receive a vassal it is giving away.
            if (actorFaction == destinationFaction)
                return Actions.VisibleValidity.InvalidHide;

            if (actorFaction.League != targetFaction.League)
                return Actions.VisibleValidity.InvalidHide;

            // Vassal factions are never valid receivers.
            if (destinationFaction.IsVassalFaction())
                return Actions.VisibleValidity.InvalidHide;

            if (actorFaction.Get<Simulation.Politics.Wars.Components.FactionWars>()
                             .IsConstrainedFromTransferring(targetFaction, destinationFaction, ignoreExplcitWar))
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " cannot give away ", targetFaction,
                                         " because it is involved in, or nearby to, an ongoing war");
                return Actions.VisibleValidity.InvalidShow;
            }

            // Uses the destination's political proximity toward the target, not the
            // FactionProximity list used by CanGiveAway.
            if (!destinationFaction.Get<Simulation.ProximitySys.Components.FactionPoliticalProximity>().IsNearbyTo(targetFaction))
            {
                if (invalidReason != null)
                    invalidReason.Append(destinationFaction, " is not nearby");
                return Actions.VisibleValidity.InvalidShow;
            }

            return Actions.VisibleValidity.Valid;
        }

        /// <summary>
        /// Checks whether the actor's leader may demand targetFaction as a vassal. The result is
        /// Valid only if the target's own archon could legally give targetFaction to the actor's
        /// faction.
        /// </summary>
        public Actions.VisibleValidity CanDemand(Character actor, Faction targetFaction, Text.LazyText invalidReason)
        {
            if (actor == null || targetFaction == null)
                return Actions.VisibleValidity.InvalidHide;

            if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader())
                return Actions.VisibleValidity.InvalidHide;

            // A master faction cannot be demanded as a vassal.
            if (targetFaction.IsMasterFaction())
                return Actions.VisibleValidity.InvalidHide;

            var actorFaction = actor.GetFaction();
            if (actorFaction.IsVassalFaction())
                return Actions.VisibleValidity.InvalidHide;

            // Any master claim strength other than None hides the plain demand.
            if (actorFaction.Get<Simulation.Claims.Components.FactionClaims>().GetMasterAsMasterClaimStrength(targetFaction) !=
                Engine.Claims.ClaimStrength.None)
                return Actions.VisibleValidity.InvalidHide;

            var targetArchon = targetFaction.GetCurrentArchon();
            // Reuses the give-away gate from the target archon's side, with the demanding faction
            // as destination. Its InvalidHide or InvalidShow, and any reason text it appended, are
            // returned as they are.
            var givingValidity = CanGiveAwayTo(targetArchon, targetFaction, actorFaction, invalidReason);
            if (givingValidity != Actions.VisibleValidity.Valid)
                return givingValidity;

            // Checked in the reverse direction to the destination check inside CanGiveAwayTo, so
            // proximity must hold both ways.
            if (targetFaction.Get<Simulation.ProximitySys.Components.FactionPoliticalProximity>().IsNearbyTo(actorFaction) == false)
            {
                if (invalidReason != null)
                    invalidReason.Append(targetFaction, " is not nearby");
                return Actions.VisibleValidity.InvalidShow;
            }

            // A demand is blocked when the actor's faction is already in an explicit war against
            // the target archon's faction that champions a claim.
            if (actorFaction.Get<Simulation.Politics.Wars.Components.FactionWars>()
                .ExplicitWars.Any(w => w.DefendingFaction == targetArchon.GetFaction()
                    && w.ChampionedClaim != null))
            {
                if (invalidReason != null)
                    invalidReason.Append(actor, " cannot make demands in the war with ",
                       targetArchon.GetFaction(), " because the war is championing a claim");
                return Actions.VisibleValidity.InvalidShow;
            }

            return Actions.VisibleValidity.Valid;
        }

        /// <summary>
        /// Raises the giving archon's choice of where to send vassalFaction. There is one keep
        /// choice, then one choice per neighbouring independent faction and one per neighbouring
        /// league. Every give choice calls the four-argument Do as a Gift, blaming the archon who
        /// was current when the decision was raised.
        /// </summary>
        public void Do(Faction vassalFaction)
        {
            var givingArchon = vassalFaction.GetCurrentArchon();

            // The update must be paired with the CloseAsDecision at the end of this method.
            var update = Game.Events
                             .OpenUpdate("Politics.GiveVassal.ChooseTargetUpdate",
                                         Evaluator.ContextWhileOpen.Normal,
                                         Evaluator.StoryAbstraction.TightDependent);
            update.SetLocation(vassalFaction.CapitalSystem, null);
            update.SetParameter("Faction", vassalFaction);

            var decision = new Decision(givingArchon, null, null);

            decision.AddChoice(new DecisionChoice(
                Game,
                "Politics.GiveVassal.ChangedMindChoice",
                () =>
                {
                    // Re-reads the current archon when the choice runs rather than using
                    // givingArchon, and refunds the fixed cost of GiveVassalAction to them.
                    Politics.Actions.GiveVassalAction.FixedCost.Refund(vassalFaction.GetCurrentArchon());
                },
                new DecisionChoice.Config()
                {
                    DoNotFilter = true,
                    ParameterDictionary = new Dictionary<string, object>
                    { 
                        { "Faction", vassalFaction }
                    },
                    SuggestedInfoList = new List<SuggestedInfo>()
                    {
                        new SuggestedInfo<Claims.Panels.FactionClaimsPanel>(vassalFaction),
                        new SuggestedInfo(vassalFaction.GetCurrentLeader())
                    },
                    WeightCalculation = KeepFactionWeight
                }));

            //We'll try and hit all nearby independent factions, then all nearby leagues, and suggest
            //the close ones by their favour
            foreach (var nearbyFaction in vassalFaction.Get<ProximitySys.FactionProximity>().NearbyFactionList.Where(f => f.League == null))
            {
                decision.AddChoice(new DecisionChoice(
                    Game,
                    "Politics.GiveVassal.ChooseFactionChoice",
                    () =>
                    {
                        Do(vassalFaction, nearbyFaction, givingArchon, GiveContext.Gift);
                    },
                    new DecisionChoice.Config()
                    {
                        ParameterDictionary = new Dictionary<string, object>
                        { 
                            { "Faction", vassalFaction },
                            { "TargetFaction", nearbyFaction }
                        },
                        SuggestedInfoList = new List<SuggestedInfo>()
                        {
                            new SuggestedInfo<Claims.Panels.FactionClaimsPanel>(vassalFaction),
                            new SuggestedInfo(nearbyFaction)
                        },
                        RelatedCharacter = nearbyFaction.GetCurrentLeader(),
                        ExtendContext = new RefList()
                        {
                            { "Faction", nearbyFaction }
                        },
                        WeightCalculation = ChooseFactionWeight
                    }));
            }

            // Neighbouring factions in other leagues are collapsed to their distinct leagues. A
            // league that borders through several member factions therefore appears once.
            foreach (var league in vassalFaction.Get<ProximitySys.FactionProximity>().NearbyFactionList
                                      .Where(f => f.League != null && f.League != vassalFaction.League)
                                      .Select(f => f.League)
                                      .Distinct())
            {
                decision.AddChoice(new DecisionChoice(
                    Game,
                    "Politics.GiveVassal.ChooseFactionChoice",
                    () =>
                    {
                        // A gift to a league goes to its master faction, so the vassal joins that
                        // league under its master.
                        Do(vassalFaction, league.MasterFaction, givingArchon, GiveContext.Gift);
                    },
                    new DecisionChoice.Config()
                    {
                        ParameterDictionary = new Dictionary<string, object>
                        { 
                            { "Faction", vassalFaction },
                            { "TargetFaction", league.MasterFaction }
                        },
                        SuggestedInfoList = new List<SuggestedInfo>()
                        {
                            new SuggestedInfo<Claims.Panels.FactionClaimsPanel>(vassalFaction),
                            new SuggestedInfo(league)
                        },
                        RelatedCharacter = league.GetCurrentArchon(),
                        ExtendContext = new RefList()
                        {
                            { "Faction", league.MasterFaction }
                        },
                        WeightCalculation = ChooseFactionWeight
                    }));
            }

            // Closes the update opened above with the decision attached.
            Game.Events.CloseAsDecision(update, decision);
        }

        /// <summary>
        /// Presents demandingFaction's demand that vassalFaction be handed over. An outer header
        /// update wraps an inner demand update carrying the fixed demand and its accept choice.
        /// </summary>
        public void DemandVassal(Faction demandingFaction, Faction vassalFaction)
        {
            var update = Game.Events
                             .OpenUpdate("Politics.GiveVassal.DemandHeaderUpdate",
                                         Evaluator.ContextWhileOpen.DoesntProvideContext,
                                         Evaluator.StoryAbstraction.TightDependent);
            update.SetLocation(vassalFaction.CapitalSystem, null);
            update.SetParameter("Faction", vassalFaction);

            var demandingCurrentLeader = demandingFaction.GetCurrentLeader();
            var targetCurrentArchon = vassalFaction.GetCurrentArchon();
            // When the demand would end a war, both leaders are shown at Medium importance.
            // Otherwise they are shown to the player only.
            var demandConsequence = ClaimsDom.PressClaimDemand.GetDemandConsequence(demandingCurrentLeader, targetCurrentArchon);
            var events = Game.Events
              .OpenUpdate("Politics.GiveVassal.DemandUpdate",
                Evaluator.ContextWhileOpen.Normal,
                Evaluator.StoryAbstraction.TightDependent);
            events.SetLocation(demandingCurrentLeader.GetHomeSystem(), null);
            events.AddRelatedCharacter(demandingCurrentLeader,
                demandConsequence == Claims.Scripts.DemandConsequence.EndWar ?
                    Evaluator.MinimumImportance.Medium : Evaluator.MinimumImportance.PlayerOnly, "Leader");
            events.AddRelatedCharacter(targetCurrentArchon,
                demandConsequence == Claims.Scripts.DemandConsequence.EndWar ?
                    Evaluator.MinimumImportance.Medium : Evaluator.MinimumImportance.PlayerOnly, "TargetArchon");
            events.SetParameter("Faction", vassalFaction);

            var acceptChoice = new DecisionChoice(
                Game,
                "Politics.GiveVassal.DemandedChoice",
                () => Do(vassalFaction.GetMasterFaction(), vassalFaction, demandingFaction, demandingCurrentLeader, GiveContext.Forced),
                new DecisionChoice.Config
                {
                    ParameterDictionary = new Dictionary<string, object>
                    {
                        { "ClaimedFaction", vassalFaction },
                        { "ClaimingFaction", demandingFaction }
                    },
                    WeightCalculation = ClaimsDom.PressClaimDemand.GetCachedAcceptFixedDemandWeight("DemandVassal", targetCurrentArchon, demandingCurrentLeader),
                    ExtendContext = new RefList
                    {
                        { "Faction", vassalFaction }
                    }
                });

            // The league total includes the vassal, and the third value is what remains without
            // it. For example, 10 systems in the league and 3 in the vassal give 10 and 7 to the
            // intensity multiplier.
            var totalSystemsInLeague = targetCurrentArchon.GetLeague().FactionList.Sum(f => f.SystemList.Count());
            var totalSystemsInVassal = vassalFaction.SystemList.Count();
            var fractionInLeague = totalSystemsInLeague - totalSystemsInVassal;

            EmotionDom.AddEventEmotion(events, "Claims.DemandVassalEmotion", targetCurrentArchon,
                ResponsibleParty.Solely(demandingCurrentLeader), Simulation.Politics.Emotions.FactionGainedEmotion.CalculateIntensityMultiplier(
                    totalSystemsInLeague, fractionInLeague));
            // Hands the inner update and the accept choice to the claims domain's fixed-demand
            // handling, with the text shown for what is demanded.
            ClaimsDom.PressClaimDemand.FixedDemand(
                events, demandingCurrentLeader, targetCurrentArchon,
                acceptChoice, new Text.Parsing.ParamedScript(Game, " to be given mastery of {0}", vassalFaction));
            // Copies presentation from the most recent child update onto the header before the
            // header is closed.
            Game.Events.CopyPresentationFromLastChild();

            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Resolves the master from the vassal's current master faction, then delegates.
        /// </summary>
        public void Do(Faction vassalFaction, Faction targetFaction, Character blamedCharacter, GiveContext context)
        {
            Do(vassalFaction.GetMasterFaction(), vassalFaction, targetFaction, blamedCharacter, context);
        }

        /// <summary>
        /// Performs the transfer. It opens one update and adds emotions and status events for the
        /// losing and gaining sides. It fires the gift favour when context is Gift. It then adjusts
        /// leagues and moves the vassal, and closes the update last so everything is recorded under
        /// it.
        /// </summary>
        public void Do(Faction masterFaction,
                       Faction vassalFaction,
                       Faction targetFaction,
                       Character blamedCharacter,
                       GiveContext context)
        {
            var vassalMove = Game.Events
                             .OpenUpdate("Politics.GiveVassalUpdate",
                                         Evaluator.ContextWhileOpen.Normal,
                                         Evaluator.StoryAbstraction.TightDependent);
            vassalMove.SetLocation(vassalFaction.CapitalSystem, null);
            vassalMove.AddRelatedCharacter(masterFaction.GetCurrentLeader(), Evaluator.MinimumImportance.Medium, "Leader");
            vassalMove.AddRelatedCharacter(vassalFaction.GetCurrentLeader());
            vassalMove.AddRelatedCharacter(targetFaction.GetCurrentLeader());
            vassalMove.SetParameter("Faction", vassalFaction);
            vassalMove.SetParameter("TargetFaction", targetFaction);

            var ourSystemCount = vassalFaction.SystemList.Count();
            // The master side's total is counted across the whole league. For example, a league of
            // 12 systems losing a 4-system vassal feeds 12 and 8 to FactionLostEmotion for every
            // leader of the master faction.
            var masterSystemCount = masterFaction.League.FactionList.Sum(f => f.SystemList.Count());

            foreach (var masterLeader in masterFaction.LeaderList)
                EmotionDom.AddEmotion(new Simulation.Politics.Emotions.FactionLostEmotion(
                    Game, vassalMove, masterLeader, null,
                    masterSystemCount, masterSystemCount - ourSystemCount));
            SocialStatusDom.AddEvent("Politics.FactionLostStatusEvent", vassalMove, masterFaction.GetCurrentLeader());

            // The gaining side counts the systems of the target's leading house domain plus the
            // vassal's. For example, a domain of 5 and a vassal of 4 give new 9 and old 5.
            var newSystemCount = CoreDom.Traversal.GetSystems(targetFaction.GetLeadingHouse().GetDomain()).Count()
                                 + ourSystemCount;
            var oldSystemCount = newSystemCount - ourSystemCount;
            foreach (var destinationLeader in targetFaction.LeaderList)
                EmotionDom.AddEmotion(new Simulation.Politics.Emotions.FactionGainedEmotion(
                    Game, vassalMove, destinationLeader,
                        ResponsibleParty.Solely(blamedCharacter),
                        oldSystemCount,
                        newSystemCount));
            SocialStatusDom.AddEvent("Politics.FactionGainedStatusEvent", vassalMove, targetFaction.GetCurrentLeader());

            // Read before any league change, so the favour goes to whoever leads the receiving
            // faction now.
            var nextVassalLeader = targetFaction.GetLegalLeader();

            if (context == GiveContext.Gift)
                GiveVassalFavour.TriggerMoralActs(
                    vassalMove, blamedCharacter, nextVassalLeader);

            // Runs against the vassal's current league while the vassal is still a member of it.
            PoliticsDom.League.DisbandLeagueIfOneOrNoVassal(vassalFaction.League);

            // If the target has no league, or is not its league's master, a new league is created
            // for it. This must happen before the move, because the next step reads
            // targetFaction.League.
            if (targetFaction.League == null || !targetFaction.IsMasterFaction())
            {
                PoliticsDom.League.CreateNewLeague(targetFaction, blamedCharacter, true);
            }

            CoreDom.EdgeChanges.ChangeLeagueOfFaction(vassalFaction,
                targetFaction.League, true);

            Game.Events.CloseUpdate(vassalMove);
        }

        /// <summary>
        /// Records a refusal to take the vassal. If the player is the vassal's archon, it adds as a
        /// description the key of the lowest factor last seen by the first offer weight.
        /// </summary>
        private void RefuseFaction(Faction vassalFaction,
                                   Faction targetFaction)
        {
            var refusal = Game.Events
                             .OpenUpdate("Politics.GiveVassal.RefusalUpdate",
                                         Evaluator.ContextWhileOpen.Normal,
                                         Evaluator.StoryAbstraction.TightDependent);
            refusal.SetLocation(targetFaction.CapitalSystem, null);
            refusal.AddRelatedCharacter(targetFaction.GetCurrentLeader(),
                                        Evaluator.MinimumImportance.High, "Leader");
            refusal.AddRelatedCharacter(vassalFaction.GetCurrentArchon(),
                                        Evaluator.MinimumImportance.PlayerOnly);

            if (vassalFaction.GetCurrentArchon() == Game.PlayerCharacter)
                refusal.AddDescription(
                    ((AI.CalculationTree.DecisionFactorSum)OfferFactionWeightList[0]).GetKeyOfLastLowestFactor());

            Game.Events.CloseUpdate(refusal);
        }


        /// <summary>
        /// A claim can be pressed directly only if all of the following hold. It must be a master
        /// claim pressed by a current archon. The archon's faction must be a master of the claimed
        /// faction and not the claimed faction itself. The transfer from claimed to claiming
        /// faction must not be constrained by war.
        /// </summary>
        bool Claims.IClaimPressingActionFactory.CanPressDirectly(Character actor, Claims.Claim claim)
        {
            var masterClaim = claim as Claims.MasterClaim;
            if (masterClaim != null
                && actor.IsArchon()
                && actor.IsCurrent())
            {
                var actorFaction = actor.GetFaction();
                return actorFaction != masterClaim.ClaimedFaction
                       && CoreDom.Traversal.IsMaster(actorFaction, masterClaim.ClaimedFaction)
                       && !actorFaction.Get<Simulation.Politics.Wars.Components.FactionWars>()
                                       .IsConstrainedFromTransferring(masterClaim.ClaimedFaction, masterClaim.ClaimingFaction);
            }
            return false;
        }

        /// <summary>
        /// Pressing a master claim successfully costs the pressing actor the vassal, so the actor
        /// is the loser.
        /// </summary>
        Character Claims.IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claims.Claim claim)
        {
            return actor;
        }


        /// <summary>
        /// Expects a MasterClaim. Accepting moves the claimed faction from the accepting
        /// character's faction to the claiming faction as Forced, with the constant weight 1.
        /// </summary>
        DecisionChoice Claims.IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claims.Claim claim)
        {
            var masterClaim = claim as Claims.MasterClaim;

            return new DecisionChoice(
                Game,
                "Politics.GiveVassal.DemandedChoice",
                () => Do(acceptingCharacter.GetFaction(), masterClaim.ClaimedFaction,
                         masterClaim.ClaimingFaction, blamedCharacter, GiveContext.Forced),
                new DecisionChoice.Config
                {
                    ParameterDictionary = new Dictionary<string, object>
                    {
                        { "ClaimedFaction", masterClaim.ClaimedFaction },
                        { "ClaimingFaction", masterClaim.ClaimingFaction }
                    },
                    WeightCalculation = AcceptClaimDemandWeight
                });
        }

        /// <summary>
        /// Championing gives the claimed faction away as a Gift, so the favour act fires inside Do.
        /// </summary>
        void Claims.IClaimPressingActionFactory.Champion(Character actor, Claims.Claim claim)
        {
            var masterClaim = claim as Claims.MasterClaim;

            Do(actor.GetFaction(),
               masterClaim.ClaimedFaction, masterClaim.ClaimingFaction,
               actor, GiveContext.Gift);
        }

        /// <summary>
        /// Returns no separate moral acts, because the Gift path in Champion already triggers
        /// GiveVassalFavour.
        /// </summary>
        IEnumerable<Simulation.Morality.MoralAct> Claims.IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claims.Claim claim)
        {
            return Enumerable.Empty<Simulation.Morality.MoralAct>();
        }
    }
}
