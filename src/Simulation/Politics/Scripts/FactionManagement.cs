/*
 * Creates, merges, splinters and unleagues factions by applying edge changes to the faction,
 * league and system graph held by the core domain. CreateNewFaction and SplinterFaction wrap their
 * changes in an event update that is opened first and closed last. SplinterFaction calls back into
 * CreateNewFaction and RemoveFromLeagueIfRelevant through PoliticsDom.Faction, so the same changes
 * run for each split-off system. MergeMasked repeats the Merge steps on the masked view, reading
 * through MaskedTraversal and writing through MaskedEdgeChanges. Merge instead uses the live
 * graph, ends or hands over wars, and ends by publishing merge events.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using log4net;
    using Telmetra.StarDynasties.Engine.Claims;
    using Telmetra.StarDynasties.Engine.Data.Entities;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using Telmetra.StarDynasties.Engine.Simulation.Claims;
    using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
    using Telmetra.StarDynasties.Engine.Text;

    /// <summary>
    /// Commonly used Faction related changes.
    /// </summary>
    internal class FactionManagement {
        /// <summary>
        /// The game
        /// </summary>
        private Game                         Game;

        /// <summary>
        /// The core dom
        /// </summary>
        private CoreDom                      CoreDom;

        /// <summary>
        /// The faction dom
        /// </summary>
        private PoliticsDom                  PoliticsDom;

        /// <summary>
        /// Receives the HeadRankChangedEmotion raised by CreateNewFaction.
        /// </summary>
        private EmotionDom                   EmotionDom;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactionManagement"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        public FactionManagement(Game game) {
            // Each domain is looked up once here, and every method below uses these cached
            // references.
            this.Game       = game;
            this.CoreDom    = this.Game.Domains.Get<CoreDom>();
            this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
        }

        /// <summary>
        /// Creates a new faction on the given system.
        /// </summary>
        /// <param name="capitalSystem">The capital system.</param>
        /// <returns></returns>
        internal Faction CreateNewFaction(StarSystem capitalSystem, League targetLeague = null, Character blamedCharacter = null) {
            if(IsDetailedLoggingEnabled && Log.IsDebugEnabled) { Log.Debug("Creating a new faction on " + capitalSystem + (targetLeague != null ? " and making it a member of " + targetLeague : "")); }
            // The capital's ruling house must not be null. Its head and its rank are read before
            // any edge change, so the emotion below compares against the rank the house held
            // before this faction existed.
            House   originalHouse  = capitalSystem.RulingHouse;
            Character              originalOwner          = originalHouse.LegalHead;
            Character              originalOwningParty    = targetLeague?.GetCurrentArchon();
            HouseType              originalHouseType = originalHouse.GetHouseType();

            Faction         faction     = CoreDom.NodeChanges.CreateFaction();
            // The third argument is true only when the system's current league differs from the
            // target. For example, it is false when both are null or when the system already sits
            // in targetLeague.
            CoreDom.EdgeChanges.ChangeFactionOfStarSystem(capitalSystem, faction, capitalSystem.GetLeague() != targetLeague);
            CoreDom.EdgeChanges.SetCapitalSystem(capitalSystem);
            PoliticsDom.SetName(faction);

            // Without a target league, the new faction is left outside any league.
            if(targetLeague != null) {
                this.CoreDom.EdgeChanges.ChangeLeagueOfFaction(faction, targetLeague);
            }

            // The update stays open until the emotion below is added, so the emotion is raised
            // while the update is open. The ".Vassal" event name is used whenever a league is
            // given.
            EventUpdate update = this.Game.Events.OpenUpdate(targetLeague == null ? "NewFactionUpdate" : "NewFactionUpdate.Vassal", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.ImportanceAlgorithm = UpdateImportanceAlgo.Minimum;
            update.SetLocation(capitalSystem);
            update.AddRelatedCharacter(originalOwner, MinimumImportance.Medium);
            if(targetLeague != null) {
                update.AddRelatedCharacter(targetLeague.GetCurrentArchon(), MinimumImportance.High);
            }
            update.SetParameter("Faction", faction);

            // No emotion is raised when the house already had the Leading type. Blame goes solely
            // to blamedCharacter, or to nobody when it is null.
            if(originalHouseType != HouseType.Leading) {
                EmotionDom.AddEmotion(new HeadRankChangedEmotion(this.Game, update, originalOwner, blamedCharacter == null ? null : ResponsibleParty.Solely(blamedCharacter), originalHouseType, HouseType.Leading));
            }
            this.Game.Events.CloseUpdate(update);

            return faction;
        }


        /// <summary>
        /// Merge secondary faction into primary, maintaining all system ownership, masking leadership.
        /// </summary>
        /// <param name="primaryFaction"></param>
        /// <param name="secondaryFaction"></param>
        internal void MergeMasked(Faction primaryFaction, Faction secondaryFaction) {
            if(IsDetailedLoggingEnabled && Log.IsDebugEnabled) { Log.Debug("Merging " + secondaryFaction + " into " + primaryFaction); }
            League  primaryLeague  = this.CoreDom.MaskedTraversal.GetLeague(primaryFaction);
            League  secondaryLeague  = this.CoreDom.MaskedTraversal.GetLeague(secondaryFaction);
            Faction primaryMaster  = this.CoreDom.MaskedTraversal.GetMasterFaction(primaryLeague);
            Faction secondaryMaster = this.CoreDom.MaskedTraversal.GetMasterFaction(secondaryLeague);

            // League membership changes only when the secondary faction leads its league. If both
            // lead, the secondary's whole league is folded into the primary's. If only the
            // secondary leads, the primary joins the secondary's league and takes over as its
            // master.
            if(secondaryFaction == secondaryMaster) {
                if(primaryFaction == primaryMaster) {
                    // The factions are copied into a pooled list because each league change alters
                    // the league's faction list. The secondary faction is skipped in the loop and
                    // moved on its own afterwards.
                    using(PooledList<Faction> pooledFactions = this.CoreDom.MaskedTraversal.GetFactions(secondaryLeague).ToPooledList()) {
                        for(Int32 i = 0; i < pooledFactions.Count; i++) {
                            if(pooledFactions[i] != secondaryFaction) {
                                this.CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(pooledFactions[i], primaryLeague);
                            }
                        }
                    }
                    this.CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(secondaryFaction, primaryLeague);
                } else {
                    // A primary that is already in the secondary's league is not moved again. It
                    // is only promoted to master.
                    if(primaryLeague != secondaryLeague) {
                        this.CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(primaryFaction, secondaryLeague);
                    }
                    this.CoreDom.MaskedEdgeChanges.SetMasterFaction(primaryFaction);
                }
            }

            IList<StarSystem> systems = this.CoreDom.MaskedTraversal.GetSystems(secondaryFaction);
            if(IsDetailedLoggingEnabled && Log.IsDebugEnabled) { Log.Debug("Moving systems of " + secondaryFaction + " (" + systems.Count + ") into " + primaryFaction); }
            // The loop walks backwards because moving a system to the primary faction can shrink
            // the list being read.
            for(Int32 i = systems.Count - 1; i >= 0; i--) {
                CoreDom.MaskedEdgeChanges.ChangeFactionOfStarSystem(systems[i], primaryFaction);
            }

            FactionWars primaryFactionWars   = primaryFaction.Get<FactionWars>();
            FactionWars secondaryFactionWars = secondaryFaction.Get<FactionWars>();
            IList<Faction> atWarWithList      = secondaryFactionWars.MaskedAtWarWithList;
            for(Int32 i = atWarWithList.Count - 1; i >= 0; i--) {
                // A war is dropped when its enemy is the primary faction, the primary's master, or
                // a faction the primary is master of. Every other enemy becomes an enemy of the
                // primary as well.
                if(atWarWithList[i] == primaryFaction || atWarWithList[i] == primaryMaster || this.CoreDom.MaskedTraversal.IsMaster(primaryFaction, atWarWithList[i])) {
                    secondaryFactionWars.RemoveAtWarMasked(atWarWithList[i]);
                } else {
                    primaryFactionWars.AddAtWarMasked(atWarWithList[i]);
                }
            }

            FactionClaims primaryClaims   = primaryFaction.Get<FactionClaims>();
            FactionClaims secondaryClaims = secondaryFaction.Get<FactionClaims>();
            // Only claims on systems now held by the primary are handled. The primary gains a weak
            // claim if it has none on that system, and the secondary's claim is set one strength
            // step lower. The loop runs backwards because SetOwningClaimMasked may change the
            // list.
            for(Int32 i = secondaryClaims.MaskedOwningClaimList.Count - 1; i >= 0; i--) {
                MaskedClaim owningClaim = secondaryClaims.MaskedOwningClaimList[i];
                if(this.CoreDom.MaskedTraversal.GetFaction(owningClaim.Claimed as StarSystem) == primaryFaction) {
                    Boolean alreadyClaimed = false;
                    for(Int32 j = 0; j < primaryClaims.MaskedOwningClaimList.Count; j++) {
                        if(primaryClaims.MaskedOwningClaimList[j].Claimed == owningClaim.Claimed) {
                            alreadyClaimed = true;
                            break;
                        }
                    }
                    if(!alreadyClaimed) {
                        primaryClaims.SetOwningClaimMasked(owningClaim.Claimed as StarSystem, ClaimStrength.Weak);
                    }
                    secondaryClaims.SetOwningClaimMasked(owningClaim.Claimed as StarSystem, owningClaim.Strength - 1);
                }
            }

            // The legal leader of the primary faction is given a weak leading claim over the
            // secondary faction, unless such a claim already exists.
            Character secondaryLeader = this.CoreDom.MaskedTraversal.GetLegalLeader(primaryFaction);
            CharacterClaims secondaryLeaderClaims = secondaryLeader.Get<CharacterClaims>();
            Boolean hasLeadershipClaim = false;
            for(Int32 i = 0; i < secondaryLeaderClaims.MaskedLeadingClaimList.Count; i++) {
                if(secondaryLeaderClaims.MaskedLeadingClaimList[i].Claimed == secondaryFaction) {
                    hasLeadershipClaim = true;
                    break;
                }
            }
            if(!hasLeadershipClaim) {
                secondaryLeader.Get<CharacterClaims>().SetLeadingClaimMasked(secondaryFaction, ClaimStrength.Weak);
            }
            // The merged-away faction is finally detached from any league.
            this.CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(secondaryFaction, null);
        }


        /// <summary>
        /// Merge secondary faction into primary.
        /// </summary>
        /// <param name="primaryFaction"></param>
        /// <param name="secondaryFaction"></param>
        internal void Merge(Faction primaryFaction, Faction secondaryFaction, Boolean isCoercive) {
            // The same league rules as MergeMasked apply, but on the live graph. Each list is
            // copied with ToList before it is iterated, because the changes modify it.
            if(secondaryFaction.IsMasterFaction()) {
                if(primaryFaction.IsMasterFaction()) {
                    foreach(Faction faction in secondaryFaction.League.FactionList.ToList()) {
                        if(faction != secondaryFaction) {
                            this.CoreDom.EdgeChanges.ChangeLeagueOfFaction(faction, primaryFaction.League, false);
                        }
                    }
                    this.CoreDom.EdgeChanges.ChangeLeagueOfFaction(secondaryFaction, primaryFaction.League);
                } else {
                    if(primaryFaction.League != secondaryFaction.League) {
                        this.CoreDom.EdgeChanges.ChangeLeagueOfFaction(primaryFaction, secondaryFaction.League);
                    }
                    this.CoreDom.EdgeChanges.SetMasterFaction(primaryFaction);
                }
            }

            foreach(StarSystem system in secondaryFaction.SystemList.ToList()) {
                this.CoreDom.EdgeChanges.ChangeFactionOfStarSystem(system, primaryFaction);
            }

            foreach(War atWar in secondaryFaction.Get<FactionWars>().ExplicitWars.ToList()) {
                Faction opposite = atWar.GetOpposingFaction(secondaryFaction);
                // Wars against the primary, its master or one of its vassals end outright. Any
                // other war is handed to the primary faction.
                if(opposite == primaryFaction || opposite == primaryFaction.GetMasterFaction() || this.CoreDom.Traversal.IsMaster(primaryFaction, opposite)) {
                    atWar.End();
                } else {
                    atWar.ReplaceFaction(secondaryFaction, primaryFaction);

                    //If not passively pressing a claim.
                    if(atWar.ChampionedClaim != null) {
                        // The inherited war drops its claim. If the defender holds no grievance
                        // either, the war is ended at once, passing the side now opposing the
                        // primary.
                        atWar.DisassociateClaim();
                        if(atWar.DefenderGrievance == null) {
                            atWar.End(atWar.GetOpposingFaction(primaryFaction), War.EndCelebration.MinorIfMostGains);
                        }
                    }
                }
            }

            // A coercive merge grants no claims. A voluntary one gives the primary weak claims on
            // the secondary's claimed systems that it now holds, weakens the secondary's own
            // claims on them, and gives the primary's leader a weak leading claim on the
            // secondary.
            if(!isCoercive) {
                FactionClaims primaryClaims = primaryFaction.Get<FactionClaims>();

                // Add system claims.
                foreach(OwningClaim claim in secondaryFaction.Get<FactionClaims>().OwningClaims.Where(c => c.ClaimedSystem.GetFaction() == primaryFaction).ToList()) {
                    primaryClaims.AddOwningClaim(claim.ClaimedSystem, ClaimStrength.Weak);
                    claim.Weaken();
                }

                // Add leader claims.
                primaryFaction.GetLegalLeader().Get<CharacterClaims>().AddLeadingClaim(secondaryFaction, ClaimStrength.Weak);
            }

            // League removal happens before the events are published, so handlers see the
            // secondary faction already out of its league.
            this.RemoveFromLeagueIfRelevant(secondaryFaction);

            FactionMergePostEventArgs eventArgs = new FactionMergePostEventArgs(primaryFaction, secondaryFaction);
            // The event goes first to the primary faction's own event, then to the domain-wide
            // one.
            primaryFaction.Get<FactionMergePostEvent>().Publish(eventArgs);
            this.PoliticsDom.FactionMergePostEvent.Publish(eventArgs);
        }


        /// <summary>
        /// Takes the given faction, and splinters it by removing all but the capital system and the associated factions and
        /// creating an independent faction for all splintered systems.
        /// </summary>
        /// <param name="splinteringFaction"></param>
        /// <param name="location"></param>
        /// <param name="removeFromLeague"></param>
        /// <param name="relatedCharacters"></param>
        public void SplinterFaction(Faction splinteringFaction, StarSystem location, Boolean removeFromLeague, params Character[] relatedCharacters) {
            if(Log.IsDebugEnabled) { Log.Debug("Splintering " + splinteringFaction + " into independent systems"); }
            // The league is captured first, so each split-off system joins the league the faction
            // had before any removal below.
            League formerLeague = splinteringFaction.League;
            EventUpdate update = this.Game.Events.OpenUpdate("Politics.Wars.FragmentFactionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(location);
            for(Int32 i = 0; i < relatedCharacters.Length; i++) {
                update.AddRelatedCharacter(relatedCharacters[i], MinimumImportance.High);
            }
            update.SetParameter("Faction", splinteringFaction);

            // The system list is copied because CreateNewFaction moves each system out of it.
            // Every non-capital system becomes its own faction in formerLeague, or an independent
            // one when formerLeague is null. Each call opens and closes its own update while this
            // fragment update is still open.
            foreach(StarSystem starSystem in splinteringFaction.SystemList.ToList()) {
                if(starSystem != splinteringFaction.CapitalSystem) {
                    this.PoliticsDom.Faction.CreateNewFaction(starSystem, formerLeague);
                }
            }
            if(removeFromLeague) {
                this.PoliticsDom.Faction.RemoveFromLeagueIfRelevant(splinteringFaction);
            }
            // All remaining wars end only after the systems are gone.
            splinteringFaction.Get<FactionWars>().EndAllWars(true, War.EndCelebration.MajorIfMostGains);

            this.Game.Events.CloseUpdate(update);
        }


        /// <summary>
        /// Removes the faction from league if relevant.
        /// </summary>
        /// <param name="faction">The faction.</param>
        public void RemoveFromLeagueIfRelevant(Faction faction) {
            // This does nothing for a faction with no league. The league is saved before the link
            // is cleared, so it can then be disbanded if it has no vassals left.
            if(faction.League != null) {
                League      formerLeague = faction.League;
                this.CoreDom.EdgeChanges.ChangeLeagueOfFaction(faction, null);
                this.PoliticsDom.League.DisbandLeagueIfNoVassals(formerLeague);
            }
        }

        /// <summary>
        /// The debug lines that check this flag stay silent while it is false, even when debug
        /// logging is on.
        /// </summary>
        private static readonly Boolean IsDetailedLoggingEnabled = false;

        private static readonly ILog    Log = LogManager.GetLogger(typeof(FactionManagement));
    }
}
