/*
 * Runs a vassal leader's rebellion against their league's archon. It starts either directly or by
 * pressing a claim through the IClaimPressingActionFactory members that the constructor registers
 * with ClaimsDom. The public Rebel first canvasses the other vassal factions, nearest to the
 * growing rebel bloc first. It reads each answer from JoinDecisionLastAsked, which JoinRebellion
 * and RefuseToJoinRebellion set while the negotiation runs. The private Rebel then opens one event
 * update, records the loss for the archons, makes the lone rebel independent or forms a new league
 * under it, raises the rebels' claims over joined vassals and starts the war.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Morality;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    class LeaderRebellion : IClaimPressingActionFactory
    {
        /// <summary>
        /// Initial name of the update opened by the private Rebel; it is replaced by the League
        /// name below when other factions join and a new league is formed.
        /// </summary>
        private const string PoliticsDomLog_DoChampionRebellionUpdate = "Politics.LeaderRebellionUpdate.Independent";
        private const string PoliticsDomLog_DoLeaderRebellionUpdate_League = "Politics.LeaderRebellionUpdate.League";
        private static readonly ILog Log = LogManager.GetLogger(typeof(LeaderRebellion));

        /// <summary>
        /// Action names reported to the claims system for the demand and champion variants of
        /// pressing a claim by rebellion.
        /// </summary>
        string IClaimPressingActionFactory.DemandActionName
        {
            get { return "Politics.LeaderRebellion.DemandAction"; }
        }

        string IClaimPressingActionFactory.ChampionActionName
        {
            get { return "Politics.LeaderRebellion.ChampionAction"; }
        }

        /************************************************************************************************
         * Public members.
         * PoliticsDomain companion class that deals with leaders rebelling against archons and other leaders.
         * ***********************************************************************************************/

        public LeaderRebellion(Game game)
        {
            // Every domain is looked up once here; ClaimsDom is dereferenced straight away, so it
            // must be available from Game.Domains when this object is built.
            Game = game;
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            WarDom = Game.Domains.Get<WarDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
            NegotiationDom = Game.Domains.Get<NegotiationDom>();

            // Registers this instance as a claim pressing factory, which is how the explicit
            // IClaimPressingActionFactory members below are reached.
            ClaimsDom.AddClaimPressingFactory(this);

            // The voluntary crime applies when the leader champions the rebellion, and the forced
            // one when the current archon is charged instead; see the two branches at the end of
            // the private Rebel.
            LeaderRebellionCrime = new LeaderRebellionCrime(Game);
            ForcedLeaderRebellionCrime = new ForcedLeaderRebellionCrime(Game);
            // The summed terms pass through a Heaviside step, and a 0.001 constant is the list's
            // second entry. The nodes read the context keys Actor, OldArchon, NewArchon and
            // RebelFactionList, so any evaluation must supply all four.
            JoinRebellionWeightList = new List<ICalculationNode>()
            {
                new Heaviside(new Sum(new ICalculationNode[]
                {
                    new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "OldArchon"), -1f, -0.1f, 1f, 0.9f, 0f, -1.1f),
                    new LinearMapClamp(new ApprovalTo(Game, "OldArchon", "Actor"), -1f, 1f, 0.5f, -0.5f),
                    new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "NewArchon"), -1f, 0.1f, 1f, -1.1f, 0f, 0.9f),
                    new LinearMapClamp(new ApprovalTo(Game, "NewArchon", "Actor"), -1f, 1f, -0.5f, 0.5f),
                    new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "OldArchon", false), 0f, 0.85f, 0f, -0.5f),
                    new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "NewArchon", false), 0f, 0.85f, 0f, 0.5f),
                    // Besides the morality checks a leader with rebel friends nearby is more likely to join a rebellion.
                    new IfThenElse("Is Nearby To Another Rebel", c =>
                    {
                        // RebelFactionList must hold a List<Faction> or the cast throws; being
                        // near any listed rebel scores 0, otherwise this term subtracts 0.25.
                        var a = c.GetFaction("Actor");
                        var factionProx = a.Get<FactionProximity>();
                        var rebelFactionList = (List<Faction>)c["RebelFactionList"];
                        return rebelFactionList.Any(f => factionProx.NearbyFactionList.Contains(f));
                    }, new ConstantValue(0f), new ConstantValue(-0.25f)),
                    // Makes it so a character that wants the job of Archon themselves can't join a rebellion.
                    new LinearMap(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrengthFromChoice("Actor"), "Actor", null, -0.20f, 0.2f, 0.6f, 3f, 1f, 0.25f), -1f, 0f, -0.25f, 0f),
                    // Likely to hold a grudge against the archon that sent you to jail.
                    new LinearMap(new FactorPoliticalComfortHeuristic(Game, new AdjChargedAgainst(Game, "Actor", "OldArchon"), "Actor", null, -0.20f, 0.2f, 0.6f, 3f, 1f, 0.25f), -1f, 0f, 0.25f, 0f),
                })),
                new ConstantValue(0.001f)
            };
            // Four factors read the context entries Actor and Archon, are multiplied, then
            // squared, so halving one factor quarters the weight: 0.5 x 1 x 1 x 1 = 0.5, squared
            // to 0.25. Archon is supplied through ExtendContext in GetAcceptDemandChoice.
            AcceptClaimDemandWeight = new Square(new Multiply(new ICalculationNode[]
            {
                new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Archon"), -2f, 0f, 2f, 4f, 1f, 0.25f),
                new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Archon", false), 0f, 0.85f, 1f, 0.5f),
                new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Archon", "Actor"), -1f, 0f, 1f, 0.25f, 1f, 2f),
                new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Archon", "Archon"), -1f, 0f, 1f, 2f, 1f, 0.25f),
            }));
        }

        /* Called from event player.
         * Used by leader to rebel against archon in diplomatic options. */
        public bool CanRebel(Character actor)
        {
            // Anything other than Valid counts as false.
            return CanRebel(actor, null) == VisibleValidity.Valid;
        }

        /* Called from event player.
         * Used by hiding a button if you can't do it. */
        public VisibleValidity CanRebel(Character actor, LazyText invalidReason)
        {
            // A null or dead actor hides the option rather than showing it as unavailable.
            if (actor == null || !actor.IsAlive())
            {
                return VisibleValidity.InvalidHide;
            }
            // Only a current leader who is not also the archon may rebel.
            if (!actor.IsCurrent() || !actor.IsLeader() || actor.IsArchon())
            {
                // Leader is outdated
                // Leader is not IsLeader
                // The character is the archon.
                return VisibleValidity.InvalidHide;
            }
            return VisibleValidity.Valid;
        }

        /* Called from event player.
         * Used by leader to rebel against archon in diplomatic options.
         */
        public void Rebel(Character leader)
        {
            // A self-started rebellion has no championed claim and treats the leader as the rebel
            // champion, so the voluntary crime applies and the rebel faction declares the war.
            if (CanRebel(leader))
            {
                Rebel(leader, null, true, null);
            }
        }

        /// <summary>
        /// Canvasses the league's other vassals before handing over to the private Rebel.
        /// championedClaim may be null, isRebelChampion chooses which side is the aggressor, and
        /// threatenedOutcomes, when given, is used in place of freshly triggered moral acts.
        /// </summary>
        public void Rebel(Character leader, Claim championedClaim, bool isRebelChampion, IEnumerable<MoralActOutcome> threatenedOutcomes = null)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Rebellion starting by " + leader + (championedClaim == null ? "" : (isRebelChampion ? ", championing" : ", leader is championing") + " " + championedClaim));
            }

            // The caller's child edge setting is saved so the negotiations and depose reactions
            // below can be nested as dependents; it is restored before the core rebellion opens
            // its update.
            StoryAbstraction nextChildAbstraction = Game.Events.NextChildAbstraction;
            Game.Events.SetNextChildEdge(StoryAbstraction.TightDependent);

            Character leaderLeader = leader;
            House leaderHouse = leaderLeader.House;
            Faction rebelFaction = leaderHouse.GetFaction();
            League league = rebelFaction.League;

            // Either cast may be null. A RulingClaim drives depose reactions for joining factions,
            // and a LeadingClaim keeps its claimed faction from being asked.
            var midClaim = championedClaim as RulingClaim;
            var masterClaim = championedClaim as LeadingClaim;

            var rebelFactionList = new List<Faction>() { rebelFaction };
            // Candidates are every other faction of the league except the master faction, which is
            // the side being rebelled against.
            var clearFactionList = league.FactionList.Where(f => f != rebelFaction && f != league.MasterFaction).ToList();

            // Each pass re-sorts the candidates, asks the nearest one and removes it, so there is
            // exactly one pass per candidate.
            while (clearFactionList.Count > 0)
            {
                // This is a sorted process that ensures that we work outwards from the capital.
                clearFactionList.Sort((f1, f2) =>
                {
                    // The primary key is the step distance to the closest faction already in the
                    // rebel bloc, so a vassal that joins pulls its neighbours forward. If B is
                    // three steps from the rebel capital but one from A, then once A joins, B
                    // ranks like any vassal one step away.
                    int d1 = rebelFactionList.Select(r => r.CapitalSystem.GetStepDistance(f1.CapitalSystem)).Min(), d2 = rebelFactionList.Select(r => r.CapitalSystem.GetStepDistance(f2.CapitalSystem)).Min();
                    if (d1 < d2)
                    {
                        return -1;
                    }
                    else if (d1 > d2)
                    {
                        return 1;
                    }
                    else
                    {
                        // Ties are broken by distance to the original rebel faction's capital;
                        // factions equal on both keys are left to List.Sort, which is not a stable
                        // sort.
                        int d1b = rebelFaction.CapitalSystem.GetStepDistance(f1.CapitalSystem), d2b = rebelFaction.CapitalSystem.GetStepDistance(f2.CapitalSystem);
                        if (d1b < d2b)
                        {
                            return -1;
                        }
                        else if (d1b > d2b)
                        {
                            return 1;
                        }
                    }
                    return 0;
                });
                bool joined = false;
                // After sorting, index 0 is the nearest remaining candidate, and the same index is
                // removed at the end of the pass.
                var vassalFaction = clearFactionList[0];
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Considering " + vassalFaction);
                }
                var vassalLeader = vassalFaction.GetCurrentLeader();
                // A faction that the championed LeadingClaim targets is never asked, so it never
                // joins.
                if (masterClaim == null || masterClaim.ClaimedFaction != vassalFaction)
                {
                    // When the leader is not the rebel champion, a vassal whose leader controls
                    // the championed claim is skipped as well.
                    if (isRebelChampion || championedClaim == null || championedClaim.ClaimantController != vassalLeader)
                    {
                        if (Log.IsDebugEnabled)
                        {
                            Log.Debug("Let's ask " + vassalFaction);
                        }
                        // The pooled lists are returned when the using blocks end, so they are
                        // only valid while this request runs.
                        using (var pooledNonRebelList = PooledList<Character>.Get(league.FactionList.Count))
                        using (var pooledRebelList = PooledList<Character>.Get(rebelFactionList.Count))
                        {
                            // The rebel list holds leaders of factions that have already joined,
                            // leaving out the rebellion's own leader.
                            for (int i = 0; i < rebelFactionList.Count; ++i)
                            {
                                if (rebelFactionList[i] != rebelFaction)
                                {
                                    pooledRebelList.Add(rebelFactionList[i].GetCurrentLeader());
                                }
                            }
                            // Non-rebels are factions already asked that refused, plus the master
                            // faction; factions still in the clear list, including the one being
                            // asked, are left out.
                            for (int i = 0; i < league.FactionList.Count; ++i)
                            {
                                if (!rebelFactionList.Contains(league.FactionList[i]) && !clearFactionList.Contains(league.FactionList[i]))
                                {
                                    pooledNonRebelList.Add(league.FactionList[i].GetCurrentLeader());
                                }
                            }

                            NegotiationDom.MakeRequestOrDemand(leaderLeader, vassalLeader, Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables.JoinRebellionNegotiable.Get(Game, vassalLeader, leaderLeader, pooledNonRebelList, pooledRebelList), false);
                            // JoinDecisionLastAsked is set only by JoinRebellion and
                            // RefuseToJoinRebellion, so one of them must run during
                            // MakeRequestOrDemand for this pass to see its own answer.
                            joined = JoinDecisionLastAsked;
                        }
                    }
                }
                if (joined)
                {
                    rebelFactionList.Add(vassalFaction);
                    // If the championed RulingClaim targets a system of the faction that just
                    // joined, that system's legal ruler reacts to being deposed by the claimant,
                    // as a leaky dependent event.
                    if (midClaim != null && midClaim.ClaimedSystem.Faction == vassalFaction)
                    {
                        Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
                        PoliticsDom.DeposeRuler.ReactToDepose(midClaim.ClaimedSystem.GetLegalRuler(), midClaim.Claimant, leaderLeader);
                    }
                }
                clearFactionList.RemoveAt(0);
            }
            // Index 0 is always the leading rebel faction, since it was added first and later
            // factions are only appended.
            rebelFactionList.RemoveAt(0);   // Remove rebel faction as it's covered in code below.

            Game.Events.SetNextChildEdge(nextChildAbstraction);
            Rebel(rebelFaction, rebelFactionList, championedClaim, isRebelChampion, threatenedOutcomes);
        }

        /// <summary>
        /// Records a yes for the join request that Rebel is currently making.
        /// </summary>
        public void JoinRebellion()
        {
            JoinDecisionLastAsked = true;
        }

        /// <summary>
        /// Records a no for the join request that Rebel is currently making.
        /// </summary>
        public void RefuseToJoinRebellion()
        {
            JoinDecisionLastAsked = false;
        }

        /* Called from Rebel Leader.
        * Core rebellion code. Split from Rebel Leader for use in diplomatic relations. */
        private void Rebel(Faction rebellionLeadingFaction, List<Faction> otherRebelFactionList, Claim championedClaim, bool isRebelChampion, IEnumerable<MoralActOutcome> threatenedOutcomes = null)
        {
            // otherRebelFactionList excludes the leading faction and may be empty. Every event
            // raised here is a child of the update opened below, which is closed only at the end.
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Rebellion starting by " + rebellionLeadingFaction + (championedClaim == null ? "" : (isRebelChampion ? ", championing" : ", leader is championing") + " " + championedClaim));
            }

            StarSystem starSystem = rebellionLeadingFaction.CapitalSystem;
            League league = rebellionLeadingFaction.League;
            Character legalArchon = league.GetLegalArchon();
            Character currentArchon = league.GetCurrentArchon();
            Character leaderLeader = rebellionLeadingFaction.GetCurrentLeader();
            Character leaderLegalLeader = rebellionLeadingFaction.GetLegalLeader();

            var containingUpdate = Game.Events.OpenUpdate(PoliticsDomLog_DoChampionRebellionUpdate, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            containingUpdate.SetLocation(starSystem, null);
            containingUpdate.AddRelatedCharacter(leaderLeader, MinimumImportance.Medium, "RebelLeader");
            containingUpdate.AddRelatedCharacter(currentArchon, MinimumImportance.Medium, "Archon");
            if (championedClaim != null)
            {
                ClaimsDom.TrackPressedClaim(containingUpdate, championedClaim);
            }

            // Example: in a league of 20 systems where the leader holds 3 and the joined rebels
            // hold 2, each archon gets 20 and 15, the count of league systems outside the rebel
            // factions.
            var totalSystems = league.FactionList.Sum(f => f.SystemList.Count());
            var totalSystemsAfterRebellion = rebellionLeadingFaction.SystemList.Count() + otherRebelFactionList.Sum(f => f.SystemList.Count());
            foreach (var archon in league.GetArchons())
            {
                EmotionDom.AddEmotion(new FactionLostEmotion(Game, containingUpdate, archon, ResponsibleParty.Solely(leaderLeader, 1f), totalSystems, totalSystems - totalSystemsAfterRebellion));
            }
            SocialStatusDom.AddEvent("Politics.FactionLostStatusEvent", containingUpdate, currentArchon);

            League rebelLeague = null;
            // With no joiners, the leading faction leaves to stand alone, and the old league is
            // disbanded first if it has one vassal or fewer.
            if (otherRebelFactionList.Count == 0)
            {
                PoliticsDom.League.DisbandLeagueIfOneOrNoVassal(rebellionLeadingFaction.League);
                CoreDom.EdgeChanges.ChangeLeagueOfFaction(rebellionLeadingFaction, null);
                EmotionDom.AddEventEmotion(containingUpdate, "Politics.BecomeIndependentLeaderThroughRebellionEmotion", rebellionLeadingFaction.LeaderList, ResponsibleParty.Solely(leaderLeader, 1f), 1f);
            }
            else
            {
                // If others join this faction for this rebellion, we need to create the new league right here.
                rebelLeague = PoliticsDom.League.CreateNewLeague(rebellionLeadingFaction, null);
                // With joiners, the update is renamed to the league variant and given the
                // RebelLeague parameter.
                containingUpdate.UpdateName = PoliticsDomLog_DoLeaderRebellionUpdate_League;
                containingUpdate.SetParameter("RebelLeague", rebelLeague);
            }

            if (otherRebelFactionList != null)
            {
                // This loop only runs when at least one faction joined, which is exactly when
                // rebelLeague was created, so MasterFaction is never read from null.
                for (int i = 0; i < otherRebelFactionList.Count; ++i)
                {
                    if (otherRebelFactionList[i] != rebellionLeadingFaction)
                    {
                        var otherRebelFaction = otherRebelFactionList[i];
                        Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
                        // Each joiner's allegiance moves to the new league's master faction as a
                        // leaky dependent child of this update.
                        PoliticsDom.ChangeFactionAllegiance.ChangeAllegiance(otherRebelFaction, rebelLeague.MasterFaction);
                    }
                }
            }

            // Claims are adjusted after allegiances change and before the war starts.
            StrengthenRebelClaims(containingUpdate, rebellionLeadingFaction, otherRebelFactionList, legalArchon);

            // As rebel champion, the leader commits the voluntary crime against the legal archon
            // and the rebel faction attacks. Otherwise the current archon is charged with the
            // forced crime against the rebel's legal leader, and the master faction is the
            // attacker.
            if (isRebelChampion)
            {
                IEnumerable<MoralActOutcome> masterMoralActOutcomes;
                if (threatenedOutcomes == null)
                {
                    masterMoralActOutcomes = LeaderRebellionCrime.TriggerMoralActs(containingUpdate, leaderLeader, legalArchon, championedClaim);
                }
                else
                {
                    masterMoralActOutcomes = threatenedOutcomes;
                    // Supplied threatened outcomes are turned into actual ones instead of
                    // triggering the moral acts again.
                    LeaderRebellionCrime.ThreatToActual(masterMoralActOutcomes);
                }
                // double sided sanctions may trigger more transgressor consequential outcomes (debt and exile) than we can follow through with (wars and travel contracts) so grab just the first one.
                var initialMoralActOutcome = masterMoralActOutcomes.FirstOrDefault(o => o.ResultingDebt != null);
                // When no outcome carries a debt, both the outcome and the debt passed to StartWar
                // are null.
                WarDom.StartWar(rebellionLeadingFaction, league.MasterFaction, initialMoralActOutcome, initialMoralActOutcome == null ? null : initialMoralActOutcome.ResultingDebt, championedClaim);
            }
            else
            {
                IEnumerable<MoralActOutcome> masterMoralActOutcomes;
                if (threatenedOutcomes == null)
                {
                    masterMoralActOutcomes = ForcedLeaderRebellionCrime.TriggerMoralActs(containingUpdate, currentArchon, leaderLegalLeader, championedClaim);
                }
                else
                {
                    masterMoralActOutcomes = threatenedOutcomes;
                    ForcedLeaderRebellionCrime.ThreatToActual(masterMoralActOutcomes);
                }
                // double sided sanctions may trigger more transgressor consequential outcomes (debt and exile) than we can follow through with (wars and travel contracts) so grab just the first one.
                var initialMoralActOutcome = masterMoralActOutcomes.FirstOrDefault(o => o.ResultingDebt != null);
                WarDom.StartWar(league.MasterFaction, rebellionLeadingFaction, initialMoralActOutcome, initialMoralActOutcome == null ? null : initialMoralActOutcome.ResultingDebt, championedClaim);
            }

            // Closing last keeps the war and every other child event inside this update.
            Game.Events.CloseUpdate(containingUpdate);
        }

        /// <summary>
        /// A joined vassal qualifies when the legal archon's master claim on it is stronger than
        /// the rebel master's, and its legal leader holds some leading claim on it. The rebel claim
        /// is then raised exactly one step above its current strength rather than matched to the
        /// archon's. Claims that are equal or stronger are left unchanged.
        /// </summary>
        private void StrengthenRebelClaims(EventUpdate containingUpdate, Faction rebelMasterFaction, List<Faction> otherRebelFactionList, Character legalArchon)
        {
            var archonFactionClaims = legalArchon.GetFaction().Get<FactionClaims>();
            var rebelMasterFactionClaims = rebelMasterFaction.GetFaction().Get<FactionClaims>();
            foreach (var vassalFaction in otherRebelFactionList)
            {
                var archonClaimStrength = archonFactionClaims.GetMasterAsMasterClaimStrength(vassalFaction);
                var rebelClaimStrength = rebelMasterFactionClaims.GetMasterAsMasterClaimStrength(vassalFaction);
                if ((archonClaimStrength > rebelClaimStrength) && (vassalFaction.GetLegalLeader().Get<CharacterClaims>().GetLeadingClaimStrength(vassalFaction) != ClaimStrength.None))
                {
                    rebelMasterFactionClaims.AddMasterClaim(vassalFaction, rebelClaimStrength + 1);
                }
            }
        }

        /* Called from event player.
        * Used by hiding a button if you can't do it. */
        bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
        {
            // Direct pressing needs a current, non-archon leader of a vassal faction.
            var actorFaction = actor.GetFaction();
            if (actor.IsLeader() && actor.IsCurrent() && !actor.IsArchon() && actorFaction.IsVassalFaction())
            {
                var league = actor.GetLeague();
                var masterClaim = claim as MasterClaim;
                // A master claim held by the actor's faction over a different faction of the same
                // league qualifies.
                if (masterClaim != null && masterClaim.ClaimingFaction == actorFaction && masterClaim.ClaimedFaction != actorFaction && league.FactionList.Contains(masterClaim.ClaimedFaction))
                {
                    return true;
                }
                var leadingClaim = claim as LeadingClaim;
                // A leading claim over the league's master faction also qualifies; any other claim
                // returns false.
                if (leadingClaim != null && leadingClaim.ClaimedFaction == league.MasterFaction)
                {
                    return true;
                }
            }
            return false;
        }

        Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
        {
            // A successful press always costs the actor's current archon.
            return actor.GetCurrentArchon();
        }

        /* Called from Event Player.
       * Used by Accept Claim Demand. */
        DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claim claim)
        {
            // Choosing this option starts a championed rebellion backed by the claim. Its moral
            // outcomes are computed against the legal archon, while the Archon entry used by the
            // weight is the current archon.
            return new DecisionChoice(Game, "Politics.LeaderRebellion.DemandedChoice", ()=> Rebel(acceptingCharacter, claim, true), new DecisionChoice.Config
            {
                ParameterDictionary = new Dictionary<string, object>()
                {
                    { "Actor", acceptingCharacter },
                    { "Claim", claim }
                },
                MoralActOutcomes = LeaderRebellionCrime.GetOutcomes(acceptingCharacter, acceptingCharacter.GetLegalArchon(), claim),
                WeightCalculation = AcceptClaimDemandWeight,
                ExtendContext = new RefList()
                {
                    { "Archon", acceptingCharacter.GetCurrentArchon() }
                }
            });
        }

        /* Called from event player.
         * Used by Punish Defiance. */
        void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
        {
            // Starts the same championed rebellion as accepting a demand, canvassing the vassals
            // first.
            Rebel(actor, claim, true);
        }

        /// <summary>
        /// Uses the same crime and the same legal archon that the championed Rebel path triggers.
        /// </summary>
        IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
        {
            return LeaderRebellionCrime.GetMoralActs(actor, actor.GetLegalArchon(), claim);
        }

        public readonly LeaderRebellionCrime LeaderRebellionCrime;
        public readonly ForcedLeaderRebellionCrime ForcedLeaderRebellionCrime;
        private readonly Game Game;
        private readonly PoliticsDom PoliticsDom;
        private readonly WarDom WarDom;
        private readonly CoreDom CoreDom;
        private readonly ClaimsDom ClaimsDom;
        private readonly EmotionDom EmotionDom;
        private readonly MoralityDom MoralityDom;
        private readonly OpinionDom OpinionDom;
        private readonly SocialStatusDom SocialStatusDom;
        private readonly NegotiationDom NegotiationDom;
        private readonly List<ICalculationNode> JoinRebellionWeightList;
        private readonly ICalculationNode AcceptClaimDemandWeight;
        /// <summary>
        /// Last answer given to a join request; it starts false and keeps its value between
        /// requests.
        /// </summary>
        private bool JoinDecisionLastAsked;
    }
}
