/*
 * Keeps one faction's claims: owning claims on star systems, master claims it holds over other
 * factions, master claims others hold over it, and leading claims whose claimants are matched
 * against the faction's legal leader. Each turn PreTurnEvent grants or strengthens the legal
 * head's leading claim and the league master's claim on this faction, based on elapsed years, and
 * then weakens old claims held over this faction by factions that no longer master it. Owning and
 * master claims are registered on both sides, in StarSystemClaims or in the claimed faction's
 * VassalClaimList, and the add and remove methods keep the two in step. Masked lists hold an
 * editable copy of the owning and master claims, built from the real lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Components
{
    /// <summary>
    /// Attached to factions through AttachOnCreate. OnAttach must run before the masked lists or
    /// the cached domains are used, and OnStart subscribes to legal leader changes.
    /// </summary>
    [AttachOnCreate(typeof(Faction), false)]
    internal class FactionClaims : FactionComponent, IPersistable, IPreTurnEventAlsoWhenDisabled, IDebugActionWithTargetFactory, IEntityEventSubscriber<LegalLeaderChangedEventArgs>
    {
        /// <summary>
        /// Thresholds in whole years. A weak claim needs more than the value and a strong one more
        /// than twice it, so faction claims need 26 and 51 truncated years.
        /// </summary>
        private const int YearsToStrengthenFactionClaim = 25;
        private const int YearsToStrengthenHouseClaim = 25;
        /// <summary>
        /// Head tenure threshold for leading claims: over 10 years for weak and over 20 for strong.
        /// </summary>
        private const int YearsToStrengthenHeadClaim = 10;

        /// <summary>
        /// Leading claims on this faction. This class changes the list only through
        /// AddLeadingClaimLocal, RemoveLeadingClaimLocal and persistence, and keeps no
        /// back-reference of its own.
        /// </summary>
        private List<LeadingClaim> LeadingClaimList = new List<LeadingClaim>();
        /// <summary>
        /// Owning claims on star systems. Each one is also registered in the claimed system's
        /// StarSystemClaims.
        /// </summary>
        private List<OwningClaim> OwningClaimList = new List<OwningClaim>();
        /// <summary>
        /// Master claims this faction holds over other factions.
        /// </summary>
        private List<MasterClaim> MasterClaimList = new List<MasterClaim>();
        /// <summary>
        /// Master claims other factions hold over this one. The same objects sit in the claimant's
        /// MasterClaimList, and the claimant's AddMasterClaim and RemoveMasterClaim edit this list
        /// directly.
        /// </summary>
        private List<MasterClaim> VassalClaimList = new List<MasterClaim>();

        /// <summary>
        /// Domains cached in OnAttach; null before it.
        /// </summary>
        private CoreDom CoreDom;
        private EmotionDom EmotionDom;
        private SocialStatusDom SocialStatusDom;

        /// <summary>
        /// Editable copies of the owning and master claims, created in OnAttach and not persisted.
        /// Edits through the Set...Masked methods change only these lists.
        /// </summary>
        public IList<MaskedClaim> MaskedOwningClaimList { get; private set; }
        public IList<MaskedClaim> MaskedMasterClaimList { get; private set; }

        /// <summary>
        /// Persisted views: each getter hands out the live list, while the setter copies the loaded
        /// sequence into a new list, so later changes to the source don't reach it.
        /// </summary>
        [PersistableProperty]
        public IEnumerable<LeadingClaim> LeadingClaims
        {
            get { return LeadingClaimList; }
            set { LeadingClaimList = new List<LeadingClaim>(value); }
        }
        [PersistableProperty]
        public IEnumerable<OwningClaim> OwningClaims
        {
            get { return OwningClaimList; }
            set { OwningClaimList = new List<OwningClaim>(value); }
        }
        [PersistableProperty]
        public IEnumerable<MasterClaim> MasterAsMasterClaims
        {
            get { return MasterClaimList; }
            set { MasterClaimList = new List<MasterClaim>(value); }
        }
        [PersistableProperty]
        public IEnumerable<MasterClaim> MasterAsVassalClaims
        {
            get { return VassalClaimList; }
            set { VassalClaimList = new List<MasterClaim>(value); }
        }

        /// <summary>
        /// Holds owning and master-as-master claims only, leaving out leading and vassal-side
        /// claims. It is deferred, so it reflects the lists at the moment of enumeration.
        /// </summary>
        public IEnumerable<Claim> AllClaims
        {
            get
            {
                return OwningClaimList.Cast<Claim>().Concat(MasterClaimList.Cast<Claim>());
            }
        }

        /// <summary>
        /// The masked lists are built here, so any masked getter or setter called before attach
        /// would hit null.
        /// </summary>
        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

            MaskedOwningClaimList = new MaskedOwningClaims(Game, this);
            MaskedMasterClaimList = new MaskedMasterClaims(Game, this);
        }

        public override void OnStart()
        {
            // Subscribes so HandleEvent runs when the faction's legal leader changes.
            Faction.Get<LegalLeaderChangedEvent>().Subscribe(this);
        }

        /// <summary>
        /// IsEnabled gates only the claim gains; vassal claims still decay for a disabled faction.
        /// Within one turn, acquisition runs before decay.
        /// </summary>
        public void PreTurnEvent()
        {
            if (Faction.IsEnabled)
            {
                AcquireLeadingClaim();
                AcquireMasterClaim();
            }

            LoseVassalClaims();
        }

        /// <summary>
        /// Lazily yields up to two actions for a target: one for its star system's owning claim and
        /// one for its faction's master claim. Each action follows the same rule: give a weak claim
        /// when there is none, strengthen a weak claim, and weaken anything else. The lookup
        /// happens when enumeration reaches it, and each lambda captures that claim object.
        /// </summary>
        public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
        {
            StarSystem targetStarSystem = targetEntity.GetStarSystem();

            if (targetStarSystem != null)
            {
                OwningClaim owningClaim = GetOwningClaim(targetStarSystem);

                if (owningClaim == null)
                {
                    yield return new DebugAction("Claims: Give Owning Claim: " + targetStarSystem.GetName(), () => AddOwningClaim(targetStarSystem, ClaimStrength.Weak));
                }
                else if (owningClaim.Strength == ClaimStrength.Weak)
                {
                    yield return new DebugAction("Claims: Strengthen Owning Claim: " + targetStarSystem.GetName(), () => owningClaim.Strengthen());
                }
                else
                {
                    yield return new DebugAction("Claims: Weaken Owning Claim: " + targetStarSystem.GetName(), () => owningClaim.Weaken());
                }
            }

            Faction targetFaction = targetEntity.GetFaction();

            if (targetFaction != null)
            {
                MasterClaim masterClaim = GetMasterAsMasterClaim(targetFaction);

                if (masterClaim == null)
                {
                    yield return new DebugAction("Claims: Give Master Claim On: " + targetFaction.GetName(), () => AddMasterClaim(targetFaction, ClaimStrength.Weak));
                }
                else if (masterClaim.Strength == ClaimStrength.Weak)
                {
                    yield return new DebugAction("Claims: Strengthen Master Claim On: " + targetFaction.GetName(), () => masterClaim.Strengthen());
                }
                else
                {
                    yield return new DebugAction("Claims: Weaken Master Claim On: " + targetFaction.GetName(), () => masterClaim.Weaken());
                }
            }
        }

        /// <summary>
        /// Marks as exercised the first leading claim whose claimant is the new legal leader. Other
        /// claims are left alone, and no match does nothing.
        /// </summary>
        public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
        {
            LeadingClaim leadingClaim = LeadingClaimList.FirstOrDefault(c => c.Claimant == eventArgs.NewLegalLeader);

            if (leadingClaim != null)
            {
                leadingClaim.MarkAsExercised();
            }
        }

        #region Leading Claim
        /// <summary>
        /// Edits only this list; the caller keeps the claimant's side in step.
        /// </summary>
        internal void AddLeadingClaimLocal(LeadingClaim claim)
        {
            LeadingClaimList.Add(claim);
        }

        internal void RemoveLeadingClaimLocal(LeadingClaim claim)
        {
            LeadingClaimList.Remove(claim);
        }
        #endregion

        #region Owning Masked
        /// <summary>
        /// Replaces the masked entry for the system, removes it when the strength is None, or
        /// appends a new entry when the system is absent. None for an absent system does nothing.
        /// E.g. masked [A Weak]: set(A, Strong) gives [A Strong]; set(B, None) leaves it unchanged.
        /// </summary>
        public void SetOwningClaimMasked(StarSystem claimedSystem, ClaimStrength claimStrength)
        {
            for (int i = 0; i < MaskedOwningClaimList.Count; i++)
            {
                if (MaskedOwningClaimList[i].Claimed == claimedSystem)
                {
                    if (claimStrength == ClaimStrength.None)
                    {
                        MaskedOwningClaimList.RemoveAt(i);
                    }
                    else
                    {
                        MaskedOwningClaimList[i] = new MaskedClaim(claimedSystem, claimStrength);
                    }

                    return;
                }
            }

            if (claimStrength != ClaimStrength.None)
            {
                MaskedOwningClaimList.Add(new MaskedClaim(claimedSystem, claimStrength));
            }
        }
        #endregion

        #region Owning
        /// <summary>
        /// Never weakens a claim. None is ignored, a new claim is registered both here and on the
        /// system, an existing weaker claim gets one Strengthen call, and an equal or stronger
        /// claim stays as is. E.g. existing Weak with Strong requested gives one Strengthen;
        /// existing Strong with Weak requested gives no change.
        /// </summary>
        public void AddOwningClaim(StarSystem claimedSystem, ClaimStrength claimStrength)
        {
            if (claimStrength != ClaimStrength.None)
            {
                OwningClaim owningClaim = GetOwningClaim(claimedSystem);

                if (owningClaim == null)
                {
                    owningClaim = new OwningClaim(Game, Faction, claimedSystem, claimStrength);
                    OwningClaimList.Add(owningClaim);

                    owningClaim.ClaimedSystem.Get<StarSystemClaims>().AddOwningClaimLocal(owningClaim);
                }
                else if (owningClaim.Strength < claimStrength)
                {
                    owningClaim.Strengthen();
                }
            }
        }

        /// <summary>
        /// Unregisters from the system only if the claim was in this list, so removing a foreign or
        /// already-removed claim does nothing.
        /// </summary>
        public void RemoveOwningClaim(OwningClaim claim)
        {
            if (OwningClaimList.Remove(claim))
            {
                claim.ClaimedSystem.Get<StarSystemClaims>().RemoveOwningClaimLocal(claim);
            }
        }

        /// <summary>
        /// Linear search returning the first match, or null when this faction has no claim on the
        /// system.
        /// </summary>
        public OwningClaim GetOwningClaim(StarSystem claimedSystem)
        {
            for (int i = 0; i < OwningClaimList.Count; i++)
            {
                OwningClaim owningClaim = OwningClaimList[i];

                if (owningClaim.ClaimedSystem == claimedSystem)
                {
                    return owningClaim;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the masked copy, which can differ from GetOwningClaimStrength after Set...Masked
        /// edits. Returns None when the system is absent.
        /// </summary>
        public ClaimStrength GetOwningClaimStrengthMasked(StarSystem claimedSystem)
        {
            for (int i = 0; i < MaskedOwningClaimList.Count; i++)
            {
                MaskedClaim claim = MaskedOwningClaimList[i];

                if (claim.Claimed == claimedSystem)
                {
                    return claim.Strength;
                }
            }

            return ClaimStrength.None;
        }

        public ClaimStrength GetOwningClaimStrength(StarSystem claimedSystem)
        {
            OwningClaim owningClaim = GetOwningClaim(claimedSystem);

            return owningClaim == null ? ClaimStrength.None : owningClaim.Strength;
        }
        #endregion

        #region Master Masked As Master
        /// <summary>
        /// Same replace, remove or append rule as SetOwningClaimMasked, keyed by the claimed
        /// faction.
        /// </summary>
        public void SetMasterClaimMasked(Faction claimedFaction, ClaimStrength claimStrength)
        {
            for (int i = 0; i < MaskedMasterClaimList.Count; i++)
            {
                if (MaskedMasterClaimList[i].Claimed == claimedFaction)
                {
                    if (claimStrength == ClaimStrength.None)
                    {
                        MaskedMasterClaimList.RemoveAt(i);
                    }
                    else
                    {
                        MaskedMasterClaimList[i] = new MaskedClaim(claimedFaction, claimStrength);
                    }

                    return;
                }
            }

            if (claimStrength != ClaimStrength.None)
            {
                MaskedMasterClaimList.Add(new MaskedClaim(claimedFaction, claimStrength));
            }
        }
        #endregion

        #region Master As Master
        /// <summary>
        /// Mirrors AddOwningClaim, but the back-reference goes straight into the claimed faction's
        /// VassalClaimList, so that faction must carry a FactionClaims component.
        /// </summary>
        public void AddMasterClaim(Faction claimedFaction, ClaimStrength claimStrength)
        {
            if (claimStrength != ClaimStrength.None)
            {
                MasterClaim masterClaim = GetMasterAsMasterClaim(claimedFaction);

                if (masterClaim == null)
                {
                    masterClaim = new MasterClaim(Game, Faction, claimedFaction, claimStrength);
                    MasterClaimList.Add(masterClaim);

                    masterClaim.ClaimedFaction.Get<FactionClaims>().VassalClaimList.Add(masterClaim);
                }
                else if (masterClaim.Strength < claimStrength)
                {
                    masterClaim.Strengthen();
                }
            }
        }

        /// <summary>
        /// Removes the claim from the claimed faction's vassal list only when it was in this
        /// faction's list.
        /// </summary>
        public void RemoveMasterClaim(MasterClaim claim)
        {
            if (MasterClaimList.Remove(claim))
            {
                claim.ClaimedFaction.Get<FactionClaims>().VassalClaimList.Remove(claim);
            }
        }

        public MasterClaim GetMasterAsMasterClaim(Faction claimedFaction)
        {
            for (int i = 0; i < MasterClaimList.Count; i++)
            {
                MasterClaim masterClaim = MasterClaimList[i];

                if (masterClaim.ClaimedFaction == claimedFaction)
                {
                    return masterClaim;
                }
            }

            return null;
        }

        public ClaimStrength GetMasterAsMasterClaimStrengthMasked(Faction claimedFaction)
        {
            for (int i = 0; i < MaskedMasterClaimList.Count; i++)
            {
                MaskedClaim masterClaim = MaskedMasterClaimList[i];

                if (masterClaim.Claimed == claimedFaction)
                {
                    return masterClaim.Strength;
                }
            }

            return ClaimStrength.None;
        }

        public ClaimStrength GetMasterAsMasterClaimStrength(Faction claimedFaction)
        {
            MasterClaim claim = GetMasterAsMasterClaim(claimedFaction);

            return claim == null? ClaimStrength.None : claim.Strength;
        }
        #endregion

        #region Master As Vassal
        /// <summary>
        /// Looks up, from the vassal side, the claim a given faction holds over this one; null if
        /// there is none.
        /// </summary>
        public MasterClaim GetMasterAsVassalClaim(Faction claimingFaction)
        {
            for (int i = 0; i < VassalClaimList.Count; i++)
            {
                MasterClaim masterClaim = VassalClaimList[i];

                if (masterClaim.ClaimingFaction == claimingFaction)
                {
                    return masterClaim;
                }
            }

            return null;
        }

        public ClaimStrength GetMasterAsVassalClaimStrength(Faction claimingFaction)
        {
            MasterClaim claim = GetMasterAsVassalClaim(claimingFaction);

            return claim == null ? ClaimStrength.None : claim.Strength;
        }
        #endregion

        /// <summary>
        /// Returns owning claims on systems outside Faction.SystemList plus master claims on
        /// factions whose master is not this faction. It is deferred like AllClaims. E.g. a claim
        /// on a system the faction still holds is excluded.
        /// </summary>
        public IEnumerable<Claim> GetUnusedClaims()
        {
            return OwningClaimList.Where(c => !Faction.SystemList.Contains(c.ClaimedSystem))
                .Cast<Claim>().Concat(MasterClaimList.Where(c => c.ClaimedFaction.GetMasterFaction() != Faction));
        }

        #region YearsToStrengthenLeadingClaim
        /// <summary>
        /// Returns -1 when there is no leading house or legal head, 0 when the head's claim is
        /// already strong, and otherwise the years still needed, clamped at zero. This uses
        /// fractional years, while AcquireLeadingClaim truncates and compares with &gt;, so the
        /// grant comes on the first turn the whole-year count passes the threshold.
        /// </summary>
        public float GetYearsToStrengthenLeadingClaim()
        {
            //In certain anarchic situations it is possible that no one has sufficient authority over the system to deem someone to be Ruling House any longer.
            House rulingHouse = Faction.GetLeadingHouse();

            if (rulingHouse == null)
            {
                return -1;
            }

            //If in some yet more anarchic situation there is no individual currently leading the house any longer, there is none and we are done.
            Character leader = rulingHouse.LegalHead;

            if (leader == null)
            {
                return -1;
            }

            // Strength is read from the head's own CharacterClaims, not from LeadingClaimList.
            ClaimStrength currentStrength = leader.Get<CharacterClaims>().GetLeadingClaimStrength(Faction);

            if (currentStrength == ClaimStrength.Strong)
            {
                return 0;
            }

            // The faction clock restarts when either the capital or the capital's ruling house
            // last changed; the later of the two ticks is used.
            int capitalLastModifiedTick = Math.Max(Faction.CapitalSystem_LastModifiedTime.Tick, Faction.CapitalSystem.RulingHouse_LastModifiedTime.Tick);

            float yearsSinceFirstExercisedPossibleClaim = TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - capitalLastModifiedTick);
            float yearsSinceLeaderSucceeded = TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - rulingHouse.LegalHead_LastModifiedTime.Tick);
            
            //If the current claim is weak, the leader has already gained a weak claim 10 years after taking office and 25 years after the beginning of the faction.
            //Therefore, we need to wait for times longer than that in order to gain a strong claim.
            if (currentStrength == ClaimStrength.None)
            {
                // Both clocks must pass. E.g. faction clock 20 years and head tenure 4 years give
                // max(25−20, 10−4) = 6 years.
                return Math.Max(0, Math.Max(YearsToStrengthenFactionClaim - yearsSinceFirstExercisedPossibleClaim, YearsToStrengthenHeadClaim - yearsSinceLeaderSucceeded));
            }
            else
            {
                // Weak to strong doubles both thresholds. E.g. 20 and 4 years give max(50−20,
                // 20−4) = 30.
                return Math.Max(0, Math.Max(YearsToStrengthenFactionClaim * 2 - yearsSinceFirstExercisedPossibleClaim, YearsToStrengthenHeadClaim * 2 - yearsSinceLeaderSucceeded));
            }
        }
        #endregion

        /// <summary>
        /// Grants or strengthens the legal head's leading claim on this faction. Nothing happens
        /// until the faction clock exceeds 25 whole years. Strong needs tenure over 20 and a
        /// faction clock over 50; otherwise tenure over 10 gives weak. E.g. faction 60 and head 15
        /// give Weak; faction 60 and head 21 give Strong; faction 30 and head 30 give Weak.
        /// </summary>
        private void AcquireLeadingClaim()
        {
            int capitalLastModifiedTick = Math.Max(Faction.CapitalSystem_LastModifiedTime.Tick, Faction.CapitalSystem.RulingHouse_LastModifiedTime.Tick);

            // The cast truncates, so 25.9 years counts as 25 and fails the > test.
            int yearsSinceFirstExercisedPossibleClaim = (int) TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - capitalLastModifiedTick);

            if (yearsSinceFirstExercisedPossibleClaim > YearsToStrengthenFactionClaim)
            {
                ClaimStrength claimStrength = ClaimStrength.None;
                House rulingHouse = Faction.GetLeadingHouse();

                // With no house or head there is no one to receive a claim, so the method stops.
                if (rulingHouse == null || rulingHouse.LegalHead == null)
                {
                    return;
                }

                int yearsSinceLeaderSucceeded = (int)TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - rulingHouse.LegalHead_LastModifiedTime.Tick);

                // Checked first, so a head who meets both conditions gets Strong.
                if (yearsSinceLeaderSucceeded > YearsToStrengthenHeadClaim * 2 && yearsSinceFirstExercisedPossibleClaim > YearsToStrengthenFactionClaim * 2)
                {
                    claimStrength = ClaimStrength.Strong;
                }
                else if (yearsSinceLeaderSucceeded > YearsToStrengthenHeadClaim)
                {
                    claimStrength = ClaimStrength.Weak;
                }

                if (claimStrength > ClaimStrength.None)
                {
                    Character leader = rulingHouse.LegalHead;
                    CharacterClaims leaderClaims = leader.Get<CharacterClaims>();
                    // The existing claim picks the path. With none, the claim is added at the
                    // computed strength, possibly Strong at once. A weaker claim gets one
                    // Strengthen, and an equal one is left alone.
                    LeadingClaim leadingClaim = leaderClaims.GetLeadingClaim(Faction);
 
                    if (leadingClaim == null)
                    {
                        // The tutorial is shown only for the player's faction, before the claim
                        // changes.
                        if (Faction.IsPlayerFaction())
                        {
                            Game.Domains.Get<TutorialDom>().EnsureShown<ClaimsTutorial>();
                        }

                        leaderClaims.AddLeadingClaim(Faction, claimStrength);

                        // The event key follows the branch, so a new claim uses the .Weak update
                        // even when claimStrength is Strong.
                        EventUpdate update = Game.Events.OpenUpdate("Claims.LeaderGainsClaimUpdate.Weak", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                        update.SetLocation(Faction.CapitalSystem);
                        update.AddRelatedCharacter(leader, MinimumImportance.High, "Character");
                        // Re-fetched from the head's claims so the update carries the stored claim
                        // object.
                        update.SetParameter("Claim", leaderClaims.GetLeadingClaim(Faction));

                        // The emotion and status entries take the open update, so they must be
                        // added before CloseUpdate.
                        EmotionDom.AddEventEmotion(update, "Claims.GainedLeadingClaimEmotion", leader);

                        // The status event is added only when IsCurrent holds for the leader; the
                        // emotion is added either way.
                        if (leader.IsCurrent())
                        {
                            SocialStatusDom.AddEvent("Claims.GainClaimStatusEvent", update, leader);
                        }

                        Game.Events.CloseUpdate(update);
                    }
                    else if (leadingClaim.Strength < claimStrength)
                    {
                        if (Faction.IsPlayerFaction())
                        {
                            Game.Domains.Get<TutorialDom>().EnsureShown<ClaimsTutorial>();
                        }

                        leadingClaim.Strengthen();

                        // Strengthening uses the .Strong update key and passes the existing claim
                        // object.
                        EventUpdate update = Game.Events.OpenUpdate("Claims.LeaderGainsClaimUpdate.Strong", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                        update.SetLocation(Faction.CapitalSystem);
                        update.AddRelatedCharacter(leader, MinimumImportance.High, "Character");
                        update.SetParameter("Claim", leadingClaim);

                        EmotionDom.AddEventEmotion(update, "Claims.GainedLeadingClaimEmotion", leader);

                        if (leader.IsCurrent())
                        {
                            SocialStatusDom.AddEvent("Claims.GainClaimStatusEvent", update, leader);
                        }

                        Game.Events.CloseUpdate(update);
                    }
                }
            }
        }

        #region YearsToStrengthenMasterClaim
        /// <summary>
        /// Returns -1 with no league or when this faction is the master, and 0 when the master's
        /// claim on it is strong. Otherwise it returns 25 or 50 minus the years since the league
        /// last changed. Unlike the leading variant the result is not clamped, so it can go
        /// negative. E.g. a weak claim after 30 years gives 20.
        /// </summary>
        public float GetYearsToStrengthenMasterClaim()
        {
            if (Faction.League == null || Faction.IsMasterFaction())
            {
                return -1;
            }

            // Read from the vassal side, as the claim the current master holds over this faction.
            ClaimStrength currentStrength = GetMasterAsVassalClaimStrength(Faction.GetMasterFaction());

            if (currentStrength == ClaimStrength.Strong)
            {
                return 0;
            }

            float yearsSinceJoiningLeague = TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - Faction.League_LastModifiedTime.Tick);

            if (currentStrength == ClaimStrength.None)
            {
                return YearsToStrengthenFactionClaim - yearsSinceJoiningLeague;
            }
            else
            {
                return YearsToStrengthenFactionClaim * 2 - yearsSinceJoiningLeague;
            }
        }
        #endregion

        /// <summary>
        /// Runs on the vassal but writes to the master faction's FactionClaims, which also places
        /// the claim in this faction's VassalClaimList. Over 25 whole years in the league gives
        /// Weak and over 50 gives Strong, so at 51 years a new claim starts Strong.
        /// </summary>
        private void AcquireMasterClaim()
        {
            if (Faction.League != null && Faction.IsVassalFaction())
            {
                int yearsSinceJoiningLeague = (int) TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - Faction.League_LastModifiedTime.Tick);

                if (yearsSinceJoiningLeague > YearsToStrengthenFactionClaim)
                {
                    ClaimStrength strength = yearsSinceJoiningLeague > YearsToStrengthenFactionClaim * 2 ? ClaimStrength.Strong : ClaimStrength.Weak;

                    Faction masterFaction = Faction.GetMasterFaction();
                    FactionClaims masterClaims = masterFaction.Get<FactionClaims>();
                    MasterClaim masterClaim = masterClaims.GetMasterAsMasterClaim(Faction);

                    if (masterClaim == null)
                    {
                        masterClaims.AddMasterClaim(Faction, strength);

                        // As with leading claims, a new claim always uses the .Weak key.
                        EventUpdate update = Game.Events.OpenUpdate("Claims.FactionGainsMasterClaimUpdate.Weak", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                        update.SetLocation(Faction.CapitalSystem);
                        update.AddRelatedCharacter(masterFaction.GetCurrentLeader(), MinimumImportance.High, null);
                        update.AddRelatedCharacter(Faction.GetCurrentLeader(), MinimumImportance.High, null);
                        update.SetParameter("MasterFaction", masterFaction);
                        update.SetParameter("VassalFaction", Faction);
                        update.SetParameter("Claim", masterClaims.GetMasterAsMasterClaim(Faction));

                        // Emotions go to the master faction's leaders; no social-status event is
                        // raised here.
                        EmotionDom.AddEventEmotion(update, "Claims.GainedMasterClaimEmotion", masterFaction.LeaderList);

                        Game.Events.CloseUpdate(update);
                    }
                    else if (masterClaim.Strength < strength)
                    {
                        masterClaim.Strengthen();

                        EventUpdate update = Game.Events.OpenUpdate("Claims.FactionGainsMasterClaimUpdate.Strong", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                        update.SetLocation(Faction.CapitalSystem);
                        update.AddRelatedCharacter(masterFaction.GetCurrentLeader(), MinimumImportance.High, null);
                        update.AddRelatedCharacter(Faction.GetCurrentLeader(), MinimumImportance.High, null);
                        update.SetParameter("MasterFaction", masterFaction);
                        update.SetParameter("VassalFaction", Faction);
                        update.SetParameter("Claim", masterClaim);

                        EmotionDom.AddEventEmotion(update, "Claims.GainedMasterClaimEmotion", masterFaction.LeaderList);
                        Game.Events.CloseUpdate(update);
                    }
                }
            }
        }

        #region YearsToWeakenClaim
        /// <summary>
        /// Years until LoseVassalClaims can weaken this claim: the larger of 50 minus the years
        /// since its strength changed and 50 minus the years since this faction was last subject to
        /// the claimant. The result is not clamped. E.g. a change 40 years ago and subjection 10
        /// years ago give max(10, 40) = 40.
        /// </summary>
        public float GetYearsToWeakenVassalClaim(MasterClaim vassalClaim)
        {
            // Truncated to whole years, matching LoseVassalClaims.
            float yearsSinceLastStrengthChange = (int)TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - vassalClaim.Strength_LastModifiedTime.Tick);

            // Without a league the reference is the last time the faction was not independent; in
            // a league it is the last time the claimant was its master.
            WorldTime lastTimeWhenSubject = (Faction.League == null ? Faction.GetLastTimeWhenNotIndependent() :
                Faction.League.GetLastTimeWhenMasterFactionWas(vassalClaim.ClaimingFaction));

            // A null time counts as exactly 50 years, which makes that term zero.
            float yearsWhenVassal = (lastTimeWhenSubject == null? YearsToStrengthenFactionClaim * 2 : TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - lastTimeWhenSubject.Tick));

            return Math.Max(YearsToStrengthenFactionClaim * 2 - yearsSinceLastStrengthChange, YearsToStrengthenFactionClaim * 2 - yearsWhenVassal);
        }

        /// <summary>
        /// Each turn this weakens by one step any claim held over this faction by a faction other
        /// than its current league master. Both the last strength change and the end of subjection
        /// must lie over 50 whole years back. Claims by the current master are never weakened here.
        /// </summary>
        private void LoseVassalClaims()
        {
            for (int i = 0; i < VassalClaimList.Count; i++)
            {
                MasterClaim masterClaim = VassalClaimList[i];

                if (Faction.League == null || masterClaim.ClaimingFaction != Faction.League.MasterFaction)
                {
                    int yearsSinceLastStrengthChange = (int)TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - masterClaim.Strength_LastModifiedTime.Tick);

                    if (yearsSinceLastStrengthChange > YearsToStrengthenFactionClaim * 2)
                    {
                        WorldTime lastTimeWhenSubject = (Faction.League == null ? Faction.GetLastTimeWhenNotIndependent() :
                            Faction.League.GetLastTimeWhenMasterFactionWas(masterClaim.ClaimingFaction));

                        // A null time becomes 51 so it passes the > 50 test.
                        int yearsWhenVassal = (lastTimeWhenSubject == null ? (YearsToStrengthenFactionClaim * 2 + 1) :
                            (int)TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick - lastTimeWhenSubject.Tick));

                        if (yearsWhenVassal > YearsToStrengthenFactionClaim * 2)
                        {
                            masterClaim.Weaken();

                            if (masterClaim.Strength == ClaimStrength.None)
                            {
                                // Steps i back so that, with the claim gone from the list at None,
                                // the claim shifted into slot i is not skipped.
                                i--;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Masked Claim Lists
        /// <summary>
        /// Seeds the masked owning list from OwningClaimList; each entry is a new MaskedClaim
        /// holding the claim's system and strength.
        /// </summary>
        private class MaskedOwningClaims : MaskedListBase<MaskedClaim>
        {
            private readonly FactionClaims FactionClaims;

            protected override int CountUnmasked
            {
                // Size of the real list behind this masked view.
                get { return FactionClaims.OwningClaimList.Count; }
            }

            public MaskedOwningClaims(Game game, FactionClaims factionClaims) : base(game)
            {
                FactionClaims = factionClaims;
            }

            protected override void Fill(IList<MaskedClaim> maskedList)
            {
                for (int i = 0; i < FactionClaims.OwningClaimList.Count; i++)
                {
                    maskedList.Add(GetValueUnmasked(i));
                }
            }

            protected override MaskedClaim GetValueUnmasked(int index)
            {
                return new MaskedClaim(FactionClaims.OwningClaimList[index].ClaimedSystem, FactionClaims.OwningClaimList[index].Strength);
            }
        }

        /// <summary>
        /// Same as MaskedOwningClaims, but over MasterClaimList and keyed by the claimed faction.
        /// </summary>
        private class MaskedMasterClaims : MaskedListBase<MaskedClaim>
        {
            private readonly FactionClaims FactionClaims;

            protected override int CountUnmasked
            {
                get { return FactionClaims.MasterClaimList.Count; }
            }

            public MaskedMasterClaims(Game game, FactionClaims factionClaims)
                : base(game)
            {
                FactionClaims = factionClaims;
            }

            protected override void Fill(IList<MaskedClaim> maskedList)
            {
                for (int i = 0; i < FactionClaims.MasterClaimList.Count; i++)
                {
                    maskedList.Add(GetValueUnmasked(i));
                }
            }

            protected override MaskedClaim GetValueUnmasked(int index)
            {
                return new MaskedClaim(FactionClaims.MasterClaimList[index].ClaimedFaction, FactionClaims.MasterClaimList[index].Strength);
            }
        }
        #endregion
    }
}
