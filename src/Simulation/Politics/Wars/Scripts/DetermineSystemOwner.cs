/*
 * Settles who owns a star system after it is taken in war. When the owner is a master faction with
 * nearby factions in its league, the system's archon decides between keeping the system and
 * granting it to one of them. Each choice is weighted by one of two calculation trees built once
 * in the constructor. Otherwise the owner keeps the system and only moral consequences are
 * recorded. Every path scores the unjustified-annexation acts against the faction that would end
 * up owning the system, and only the grant path changes ownership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts
{
    class DetermineSystemOwner
    {
        private readonly Game Game;
        private readonly EmotionDom EmotionDom;
        private readonly CoreDom CoreDom;
        private readonly PoliticsDom PoliticsDom;
        private readonly MoralityDom MoralityDom;
        private readonly SocialStatusDom SocialStatusDom;
        /// <summary>
        /// Shared by every choice and outcome below; GetMoralActs takes the deciding character, the
        /// system, the faction that ends up owning it and the losing faction.
        /// </summary>
        private readonly UnjustifiedAnnexationCrime UnjustifiedAnnexationCrime;

        /// <summary>
        /// Both trees read their inputs from the decision context under "Actor", "StarSystem" and,
        /// for grants, "Vassal".
        /// </summary>
        private readonly ICalculationNode KeepSystemWeight;
        private readonly ICalculationNode GrantSystemWeight;

        public DetermineSystemOwner(Game game)
        {
            Game = game;
            EmotionDom = Game.Domains.Get<EmotionDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
            UnjustifiedAnnexationCrime = new UnjustifiedAnnexationCrime(Game);
            // Keep weight is the square of 0.6 plus a size term plus a claim term. The size term
            // maps the vassal limit's next fraction penalty, 0 to 1, onto 2.5 down to 0.5, so a
            // larger penalty makes keeping less attractive. An owning claim on the system adds up
            // to 0.25. With no penalty and no claim: (0.6 + 2.5)² = 9.61; with full penalty and a
            // claim: (0.6 + 0.5 + 0.25)² ≈ 1.82.
            KeepSystemWeight =
                new Square(
                    new Sum(
                        new ConstantValue(0.6f),
                        new GetValueCalc(
                            "Adjusted Penalty from Increased Faction Size",
                            c =>
                            {
                                Faction faction = c.GetFaction("Actor");
                                return Game.Domains.Get<PoliticsDom>().VassalLimit.GetNextFractionPenalty(faction).LinearMapClamp(0f, 1f, 2.5f, 0.5f);
                            }),
                        new LinearMap(new HasOwningClaim("Actor", "StarSystem"), 0f, 1f, 0f, 0.25f)));
            // Grant weight squares four terms for the faction in "Vassal". Mutual approval is
            // mapped from -2..2 onto 0..1 and kinship from 0..0.85 onto 0..0.25. Relative size is
            // mapped from 0..2 onto 2..0, so smaller vassals score higher, and an owning claim
            // adds 0.2. Example: neutral approval (0.5), no kinship, a vassal half the master's
            // size (1.5) and no claim give (0.5 + 0 + 1.5)² = 4.
            GrantSystemWeight =
                new Square(
                    new Sum(
                        new LinearMap(new AdjSumMutualApprovals(Game, "Actor", "Vassal"), -2f, 2f, 0f, 1f),
                        new LinearMap(new AdjKinshipFactor(Game, "Actor", "Vassal"), 0f, 0.85f, 0f, 0.25f),
                        new LinearMapClamp(
                            new GetValueCalc(
                                "Vassal Size Relative to Master",
                                c =>
                                {
                                    Faction master = c.GetFaction("Actor");
                                    Faction vassal = c.GetFaction("Vassal");
                                    // Float division: a vassal with 3 systems under a master with
                                    // 6 yields 0.5.
                                    return vassal.SystemList.Count() / (float)master.SystemList.Count();
                                }),
                            0f, 2f, 2f, 0f),
                        new LinearMap(new HasOwningClaim("Vassal", "StarSystem"), 0f, 1f, 0f, 0.2f)));
        }

        public void Do(StarSystem starSystem, Faction losingFaction)
        {
            // Only master factions get a choice, and it is the archon, not the current leader, who
            // decides.
            if (starSystem.Faction.IsMasterFaction())
            {
                Character decidingLeader = starSystem.GetCurrentArchon();
                // The query is lazy and is enumerated twice, once by Any and once by the loop
                // below.
                IEnumerable<Faction> possibleVassalFactions =
                    starSystem.Get<StarProximity>().NearbyFactionList.Where(
                        f => f != starSystem.Faction && f.League == starSystem.Faction.League);
                // A master with no eligible neighbour keeps the system below, as any other faction
                // does.
                if (possibleVassalFactions.Any())
                {
                    EventUpdate update = Game.Events.OpenUpdate("Politics.Wars.SystemConquered.ChooseOwnerDecisionUpdate");
                    update.SetLocation(starSystem);
                    Decision decision =
                        new Decision(
                            starSystem.GetCurrentArchon(),
                            weightContext: new RefList() { { "StarSystem", starSystem } });
                    // The keep choice is marked DoNotFilter, unlike the grant choices, and its
                    // moral outcomes treat the owner itself as the annexing faction.
                    decision.AddChoice(
                        new DecisionChoice(Game, "Politics.Wars.SystemConquered.KeepSystemChoice",
                            () => MasterKeepSystem(starSystem, losingFaction),
                            new DecisionChoice.Config()
                            {
                                DoNotFilter = true,
                                ParameterDictionary = new Dictionary<string, object>() { { "StarSystem", starSystem } },
                                MoralActOutcomes = MoralityDom.GetOutcomes(UnjustifiedAnnexationCrime.GetMoralActs(decidingLeader,
                                    starSystem,
                                    starSystem.Faction,
                                    losingFaction)),
                                SuggestedInfo = new SuggestedInfo(starSystem, typeof(SystemClaimsPanel)),
                                WeightCalculation = KeepSystemWeight
                            }));
                    // foreach gives each iteration its own vassal variable, so every callback
                    // grants to the faction its choice was built for.
                    foreach (Faction vassal in possibleVassalFactions)
                    {
                        decision.AddChoice(
                            new DecisionChoice(Game, "Politics.Wars.SystemConquered.GrantToVassalChoice",
                                () => GrantSystem(starSystem, vassal, losingFaction),
                                new DecisionChoice.Config()
                                {
                                    ParameterDictionary =
                                        new Dictionary<string, object>() { { "StarSystem", starSystem }, { "Vassal", vassal } },
                                    RelatedCharacter = vassal.GetCurrentLeader(),
                                    MoralActOutcomes = MoralityDom.GetOutcomes(UnjustifiedAnnexationCrime.GetMoralActs(decidingLeader,
                                        starSystem,
                                        vassal,
                                        losingFaction)),
                                    SuggestedInfo = new SuggestedInfo(starSystem, typeof(SystemClaimsPanel)),
                                    WeightCalculation = GrantSystemWeight,
                                    ExtendContext = new RefList() { { "Vassal", vassal } }
                                }));
                    }
                    // Returning here keeps the master path from also running NonMasterKeepSystem;
                    // the selected choice's callback does the work.
                    Game.Events.CloseAsDecision(update, decision);
                    return;
                }
            }
            NonMasterKeepSystem(starSystem, losingFaction);
        }

        /// <summary>
        /// Callback of the keep choice. Ownership is unchanged, so it only logs the decision and
        /// fires the annexation acts with the owner as annexer and the archon as leader.
        /// </summary>
        private void MasterKeepSystem(StarSystem starSystem, Faction losingFaction)
        {
            EventUpdate update = Game.Events.OpenUpdate("Politics.Wars.SystemConquered.KeepSystemUpdate");
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(starSystem.GetCurrentArchon(), MinimumImportance.High, "Leader");
            MoralityDom.TriggerMoralActs(update, UnjustifiedAnnexationCrime.GetMoralActs(starSystem.GetCurrentArchon(),
                starSystem,
                starSystem.Faction,
                losingFaction));
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Uses the current leader, not the archon. No event is opened unless some outcome has
        /// nonzero strength, so an annexation with no moral weight, or with no outcomes at all,
        /// leaves no record.
        /// </summary>
        private void NonMasterKeepSystem(StarSystem starSystem, Faction losingFaction)
        {
            if (MoralityDom.GetOutcomes(UnjustifiedAnnexationCrime.GetMoralActs(starSystem.GetCurrentLeader(),
                starSystem,
                starSystem.Faction,
                losingFaction)).Any(o => o.Strength != 0))
            {
                EventUpdate update = Game.Events.OpenUpdate("Politics.Wars.SystemConquered.UnjustifiedAnnexationUpdate");
                update.SetLocation(starSystem);
                update.AddRelatedCharacter(starSystem.GetCurrentLeader(), MinimumImportance.High, "Leader");
                MoralityDom.TriggerMoralActs(update, UnjustifiedAnnexationCrime.GetMoralActs(starSystem.GetCurrentLeader(), starSystem, starSystem.Faction, losingFaction));
                Game.Events.CloseUpdate(update);
            }
        }

        /// <summary>
        /// Callback of a grant choice. Acts, emotions and the status event are recorded before
        /// ChangeFactionOfStarSystem runs, so SystemList.Count() is the vassal's size before the
        /// grant: a vassal with 2 systems reports 2, not 3.
        /// </summary>
        private void GrantSystem(StarSystem starSystem, Faction vassalFaction, Faction losingFaction)
        {
            Character decidingLeader = starSystem.GetCurrentArchon();
            EventUpdate update = Game.Events.OpenUpdate("Politics.Wars.SystemConquered.GrantSystemUpdate", StoryAbstraction.LeakyDependent);
            update.SetLocation(starSystem);
            update.AddRelatedCharacter(decidingLeader, MinimumImportance.High, "Leader");
            update.AddRelatedCharacter(vassalFaction.GetCurrentLeader(), MinimumImportance.High, "Vassal");
            MoralityDom.TriggerMoralActs(update, UnjustifiedAnnexationCrime.GetMoralActs(decidingLeader,
                starSystem,
                vassalFaction,
                losingFaction));
            // Every leader of the vassal faction gets the emotion, each holding the granting
            // archon solely responsible.
            foreach (Character character in vassalFaction.LeaderList)
            {
                EmotionDom.AddEmotion(new SystemGainedEmotion(Game,
                    update,
                    character,
                    ResponsibleParty.Solely(decidingLeader, 1f),
                    vassalFaction.SystemList.Count(),
                    starSystem.Yield(),
                    1f));
            }
            SocialStatusDom.AddEvent(SystemGainedStatusEvent.Get(Game, update, vassalFaction.GetCurrentLeader(), starSystem));
            // The transfer itself comes last, while the update is still open.
            CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, vassalFaction, true);
            Game.Events.CloseUpdate(update);
        }
    }
}
