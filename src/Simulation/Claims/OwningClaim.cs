/*
 * Represents a faction's right to own a star system on top of the Claim base class, with the
 * faction and system kept as persisted properties. The claimant controller and the current
 * exerciser are resolved through GetLegalLeader on the faction and on the system. The claim now
 * being exercised is looked up in the owning faction's FactionClaims component. The constructor,
 * Strengthen, Weaken and Remove each add a change record to Game.Events. Visibility checks for a
 * player champion cover both the faction and the system.
 */
using System;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    /// <summary>
    /// A claim that a particular faction has the right to ownership of a star system
    /// </summary>
    internal class OwningClaim : Claim, IFactionClaim
    {
        [PersistableProperty]
        public Faction ClaimingFaction { get; private set; }

        [PersistableProperty]
        public StarSystem ClaimedSystem { get; private set; }

        #region implemented abstract members of Claim
        /// <summary>
        /// Fixed at 4 for ownership claims, against 2 for RulingClaim.
        /// </summary>
        public override int CrimeMitigationStrength { get { return 4; } }

        public override Character ClaimantController
        {
            get
            {
                return ClaimingFaction.GetLegalLeader();
            }
        }

        public override Character CurrentExerciser
        {
            get
            {
                return ClaimedSystem.GetLegalLeader();
            }
        }

        public override Claim CurrentExercisedClaim
        {
            get
            {
                // A system with no faction has no exercised ownership claim, so null is returned
                // instead of querying a missing faction.
                if(ClaimedSystem.Faction == null)
                {
                    return null;
                }
                else
                {
                    // The exercised claim is whatever owning claim the system's current faction
                    // records for it in its FactionClaims component.
                    return ClaimedSystem.Faction.Get<Components.FactionClaims>().GetOwningClaim(ClaimedSystem);
                }
            }
        }

        public override bool IsClaimedEntityVisible { get { return VisibilityDom.IsVisible(ClaimedSystem); } }

        public override Entity ClaimedEntity
        {
            get
            {
                return ClaimedSystem;
            }
        }

        public override Entity ClaimingEntity
        {
            get
            {
                return ClaimingFaction;
            }
        }
        #endregion

        public OwningClaim(Game game, Faction claimingFaction, StarSystem claimedStarSystem, ClaimStrength strength) : base(game, strength)
        {
            // Both references are required because the other members dereference them without
            // checks.
            if (claimingFaction == null || claimedStarSystem == null)
            {
                throw new ArgumentException();
            }
            // The record gets the constructor's faction argument and this claim, because the
            // properties are only assigned on the following lines.
            Game.Events.AddChangeRecord("Claims.AddOwningRecord", claimingFaction, this);
            ClaimingFaction = claimingFaction;
            ClaimedSystem = claimedStarSystem;
        }

        public override string ToString()
        {
            return "Ownership of " + ClaimedSystem.ToString() + " (" + Strength.ToString() + "), claiming faction is " + ClaimingFaction.ToString();
        }

        public override void AppendTo(Text.LazyText text, Text.TextContext context)
        {
            text.Append("Ownership of ", ClaimedSystem, " (", Memory.MemoryHelper.EnumToString(Strength), " Claim)");
        }

        public override void AppendTooltipTextBody(Text.LazyText text, Text.TextContext context)
        {
            base.AppendTooltipTextBody(text, context);
            // The weakening countdown is shown only while the claiming faction does not hold the
            // system; the year count comes from the system's StarSystemClaims component.
            if(ClaimedSystem.Faction != ClaimingFaction)
            {
                text.Append(Environment.NewLine + Environment.NewLine);
                text.Append("Claim will weaken in <v>", ClaimedSystem.Get<Components.StarSystemClaims>().GetYearsToWeakenOwningClaim(this), "</v> years");
            }
        }

        public override void AppendToSentenceEnding(Text.LazyText text, Text.TextContext context)
        {
            text.Append(ClaimingFaction, "'s claim to own ", ClaimedSystem);
        }

        public override void Strengthen()
        {
            // The record is added only while strength is below Strong; base.Strengthen runs in
            // every case.
            if(Strength < ClaimStrength.Strong)
            {
                Game.Events.AddChangeRecord("Claims.StrengthenOwningRecord", ClaimingFaction, ClaimedSystem);
            }
            base.Strengthen();
        }

        public override void Weaken()
        {
            // The record is added only while strength is above Weak; base.Weaken runs in every
            // case.
            if(Strength > ClaimStrength.Weak)
            {
                Game.Events.AddChangeRecord("Claims.WeakenOwningRecord", ClaimingFaction, ClaimedSystem);
            }
            base.Weaken();
        }

        /// <summary>
        /// Records the removal, then has the claiming faction's FactionClaims drop this claim; base
        /// Remove is not called.
        /// </summary>
        public override void Remove()
        {
            Game.Events.AddChangeRecord("Claims.RemoveOwningRecord", ClaimingFaction, ClaimedSystem);
            ClaimingFaction.Get<Components.FactionClaims>().RemoveOwningClaim(this);
        }

        #region implemented abstract members of Claim

        /// <summary>
        /// A claim never competes with itself; only other OwningClaims on the same system compete,
        /// so a RulingClaim on that system does not.
        /// </summary>
        public override bool IsCompetingClaim(Claim claim)
        {
            if(claim != this)
            {
                OwningClaim cc = claim as OwningClaim;
                return cc != null && cc.ClaimedSystem == ClaimedSystem;
            }
            return false;
        }

        public override bool RelatesToControlOf(StarSystem starSystem)
        {
            return ClaimedSystem == starSystem;
        }

        /// <summary>
        /// Achievable when the war's defender is the system's current faction, or when the defender
        /// belongs to a league and the system's league is that same one.
        /// </summary>
        public override bool CanAchieveInWar(Simulation.Politics.Wars.War war)
        {
            return war.DefendingFaction == ClaimedSystem.Faction ||
                (war.DefendingFaction.League != null &&
                ClaimedSystem.GetLeague() == war.DefendingFaction.League);
        }
        #endregion

        #region implemented abstract members of Claim
        /// <summary>
        /// After the base step, a player champion is made aware of both the claiming faction and
        /// the system; other champions get only the base step.
        /// </summary>
        public override void EnsureChampionHasVisibility (Character champion)
        {
            base.EnsureChampionHasVisibility (champion);
            if (champion.IsPlayerCharacter())
            {
                VisibilityDom.EnsureAwarenessOf(ClaimingFaction);
                VisibilityDom.EnsureAwarenessOf(ClaimedSystem);
            }
        }

        /// <summary>
        /// Mirrors EnsureChampionHasVisibility: non-player champions need only the base check,
        /// player champions also need both the faction and the system visible.
        /// </summary>
        public override bool CheckChampionHasVisibility (Character champion)
        {
            return base.CheckChampionHasVisibility (champion) &&
                (!champion.IsPlayerCharacter() ||
                (
                    VisibilityDom.IsVisible(ClaimingFaction) &&
                    VisibilityDom.IsVisible(ClaimedSystem)
                ));
        }
        #endregion
    }
}
