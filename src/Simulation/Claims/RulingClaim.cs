/*
 * Represents a character's right to rule a star system on top of CharacterClaim, which supplies
 * the Claimant. The current exerciser is the system's legal ruler, and the exercised claim is
 * fetched from that ruler's CharacterClaims component. Construction adds a change record and marks
 * the claim exercised at once when the claimant already is the legal ruler. GiveCopy gives another
 * character a ruling claim on the same system, optionally one strength step lower, and makes the
 * system known to the player when that character is in the player's house. Visibility checks for a
 * player champion cover only the system.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    /// <summary>
    /// A claim that a character has the right to the rule of a star system
    /// </summary>
    internal class RulingClaim : CharacterClaim
    {
        /// <summary>
        /// Used only for the debug message in GiveVisibilityOf.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(RulingClaim));

        [PersistableProperty]
        public StarSystem ClaimedSystem { get; private set; }

        /// <summary>
        /// Fixed at 2 for ruling claims, below OwningClaim's 4.
        /// </summary>
        public override int CrimeMitigationStrength { get { return 2; } }

        public override Character CurrentExerciser
        {
            get
            {
                return ClaimedSystem.GetLegalRuler();
            }
        }

        public override Claim CurrentExercisedClaim
        {
            get
            {
                // Null is returned both when the system has no legal ruler and when that ruler has
                // no CharacterClaims component.
                Character exerciser = ClaimedSystem.GetLegalRuler();
                if (exerciser == null)
                {
                    return null;
                }
                Components.CharacterClaims claims = exerciser.Get<Components.CharacterClaims>();
                if (claims == null)
                {
                    return null;
                }
                return claims.GetRulingClaim(ClaimedSystem);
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
                return Claimant;
            }
        }

        public RulingClaim(Game game, Character claimant, StarSystem claimedStarSystem, ClaimStrength strength) : base(game, claimant, strength)
        {
            // The system is dereferenced without a check just below, so the constructor needs a
            // non-null system.
            ClaimedSystem = claimedStarSystem;

            Game.Events.AddChangeRecord("Claims.AddRulingRecord", claimant, this);
            // A claimant who already is the system's legal ruler starts with the claim marked
            // exercised.
            if (ClaimedSystem.GetLegalRuler() == claimant)
            {
                MarkAsExercised();
            }
        }
        
        public override string ToString()
        {
            return "Rule of " + ClaimedSystem.ToString() + " (" + Strength.ToString() + "), claimant is " + Claimant.ToString();
        }

        /// <summary>
        /// Takes the strength as a parameter so text can show a strength other than the current
        /// one; the two-argument overload passes Strength.
        /// </summary>
        public override void AppendTo(Text.LazyText text, ClaimStrength strength, Text.TextContext context)
        {
            text.Append("Rule of ", ClaimedSystem, " (", Memory.MemoryHelper.EnumToString(strength), " Claim", ")");
        }

        public override void AppendTo(Text.LazyText text, Text.TextContext context)
        {
            AppendTo(text, Strength, context);
        }

        public override void AppendToSentenceEnding(Text.LazyText text, Text.TextContext context)
        {
            text.Append(Claimant, "'s claim to rule ", ClaimedSystem);
        }

        public override void Strengthen()
        {
            // The record is added only while strength is below Strong; base.Strengthen runs in
            // every case.
            if (Strength < ClaimStrength.Strong)
            {
                Game.Events.AddChangeRecord("Claims.StrengthenRulingRecord", Claimant, ClaimedSystem);
            }
            base.Strengthen();
        }

        public override void Weaken()
        {
            // The record is added only while strength is above Weak; base.Weaken runs in every
            // case.
            if(Strength > ClaimStrength.Weak)
            {
                Game.Events.AddChangeRecord("Claims.WeakenRulingRecord", Claimant, ClaimedSystem);
            }
            base.Weaken();
        }

        /// <summary>
        /// Records the removal, then has the claimant's CharacterClaims drop this claim; base
        /// Remove is not called.
        /// </summary>
        public override void Remove()
        {
            Game.Events.AddChangeRecord("Claims.RemoveRulingRecord", Claimant, ClaimedSystem);
            Claimant.Get<Components.CharacterClaims>().RemoveRulingClaim(this);
        }

        #region implemented abstract members of Claim

        /// <summary>
        /// Only other RulingClaims on the same system compete; an ownership claim on that system
        /// does not.
        /// </summary>
        public override bool IsCompetingClaim(Claim claim)
        {
            if(claim != this)
            {
                RulingClaim cc = claim as RulingClaim;
                return cc != null && cc.ClaimedSystem == ClaimedSystem;
            }
            return false;
        }

        public override bool RelatesToControlOf(StarSystem starSystem)
        {
            return ClaimedSystem == starSystem;
        }

        /// <summary>
        /// Achievable when the war's defender is the system's faction, or when the defender is in a
        /// league that the system also belongs to.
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
        /// A target without a CharacterClaims component gets nothing. A weak copy subtracts one
        /// from the enum value, so its strength is the ClaimStrength value one below this claim's.
        /// </summary>
        public override void GiveCopy (Character targetCharacter, bool weakCopy)
        {
            Components.CharacterClaims claims = targetCharacter.Get<Components.CharacterClaims>();
            if(claims != null)
            {
                claims.AddRulingClaim(ClaimedSystem, weakCopy ? Strength -1 : Strength);
                // Only recipients in the player's house trigger awareness of the system.
                if (targetCharacter.House == Game.PlayerHouse)
                {
                    GiveVisibilityOf(ClaimedSystem);
                }
            }
        }
        #endregion

        #region implemented abstract members of Claim
        public override void EnsureChampionHasVisibility (Character champion)
        {
            base.EnsureChampionHasVisibility (champion);
            if (champion.IsPlayerCharacter())
            {
                VisibilityDom.EnsureAwarenessOf(ClaimedSystem);
            }
        }

        /// <summary>
        /// Non-player champions need only the base check; player champions also need the system
        /// visible.
        /// </summary>
        public override bool CheckChampionHasVisibility (Character champion)
        {
            return base.CheckChampionHasVisibility (champion) &&
                (!champion.IsPlayerCharacter() || VisibilityDom.IsVisible(ClaimedSystem));
        }
        #endregion
        /// <summary>
        /// The debug message is built only when debug logging is enabled and the system is not yet
        /// visible; EnsureAwarenessOf is called in every case.
        /// </summary>
        private void GiveVisibilityOf(StarSystem starSystem)
        {
            if (Log.IsDebugEnabled && !VisibilityDom.IsVisible(starSystem))
            {
                Log.Debug("Giving player visibility of " + starSystem + " (because they could now champion " + ToString() + ")");
            }
            VisibilityDom.EnsureAwarenessOf(starSystem);
        }
    }
}
