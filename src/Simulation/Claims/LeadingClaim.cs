/*
 * Models a character's claim to lead a faction. It logs a change record when it is created,
 * strengthened, weakened or removed. When the claimant is already the faction's legal leader at
 * construction, the claim marks itself exercised. Another LeadingClaim on the same faction counts
 * as competing with it. The exercised claim is found through the legal leader's CharacterClaims.
 * Questions about control and war are answered from the faction's capital and its owning claims.
 * Copying the claim into the player's house also gives the player visibility of everything the
 * faction claims.
 */
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
	internal class LeadingClaim : CharacterClaim, IClaimOnFaction
	{
		/// ------------------------------------------------------------------------------------
		private static readonly ILog Log = LogManager.GetLogger(typeof(LeadingClaim));

		/// ------------------------------------------------------------------------------------
		[PersistableProperty]
		public Faction ClaimedFaction { get; private set; }

		/// ------------------------------------------------------------------------------------
		public override int CrimeMitigationStrength
		{
			// This is a fixed value of 4, lower than the 6 that MasterClaim returns.
			get { return 4; }
		}

		/// ------------------------------------------------------------------------------------
		public override Character CurrentExerciser
		{
			get { return ClaimedFaction.GetLegalLeader(); }
		}

		/// ------------------------------------------------------------------------------------
		public override Claim CurrentExercisedClaim
		{
			get
			{
				// Returns null when the faction has no legal leader, or when that leader has no
				// CharacterClaims component.
				var exerciser = ClaimedFaction.GetLegalLeader();

				if (exerciser == null)
					return null;

				var claims = exerciser.Get<CharacterClaims>();

				if (claims == null)
					return null;

				return claims.GetLeadingClaim(ClaimedFaction);
			}
		}

		/// ------------------------------------------------------------------------------------
		public override bool IsClaimedEntityVisible
		{
			get { return VisibilityDom.IsVisible(ClaimedFaction); }
		}

		/// ------------------------------------------------------------------------------------
		public override Entity ClaimedEntity { get { return ClaimedFaction; } }
		/// <summary>
		/// The claiming entity is the character, while the claimed entity is the faction.
		/// </summary>
		public override Entity ClaimingEntity { get { return Claimant; } }

		/// ------------------------------------------------------------------------------------
		public LeadingClaim(Game game, Character claimant, Faction claimedFaction,
			ClaimStrength strength)
			: base(game, claimant, strength)
		{
			// The faction is assigned first, so the claim is complete when it is passed to the
			// change record and to the leader check below.
			ClaimedFaction = claimedFaction;

			Game.Events.AddChangeRecord("Claims.AddLeadingRecord", claimant, this);

			// If this gives the character a right to exercise the claim
			// (i.e. leader), then mark that.
			if (ClaimedFaction.GetLegalLeader() == claimant)
				MarkAsExercised();
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			return "Rule of " + ClaimedFaction + " (" + Strength +
				"), claimant is " + Claimant;
		}

		/// ------------------------------------------------------------------------------------
		public override void AppendTo(LazyText text, ClaimStrength strength,
			TextContext context)
		{
			text.Append("Rule of ", ClaimedFaction, " (", strength.EnumToString(), " Claim", ")");
		}

		/// ------------------------------------------------------------------------------------
		public override void AppendTo(LazyText text, TextContext context)
		{
			AppendTo(text, Strength, context);
		}

		/// ------------------------------------------------------------------------------------
		public override void AppendToSentenceEnding(LazyText text, TextContext context)
		{
			text.Append(Claimant, "'s claim to rule ", ClaimedFaction);
		}

		/// ------------------------------------------------------------------------------------
		public override void Strengthen()
		{
			// A change is recorded only when the claim is below Strong. base.Strengthen is still
			// called in every case.
			if (Strength < ClaimStrength.Strong)
				Game.Events.AddChangeRecord("Claims.StrengthenLeadingRecord",
					Claimant, ClaimedFaction);

			base.Strengthen();
		}

		/// ------------------------------------------------------------------------------------
		public override void Weaken()
		{
			// A change is recorded only when the claim is above Weak. base.Weaken is still called
			// in every case.
			if (Strength > ClaimStrength.Weak)
				Game.Events.AddChangeRecord("Claims.WeakenLeadingRecord", Claimant, ClaimedFaction);

			base.Weaken();
		}

		/// ------------------------------------------------------------------------------------
		public override void Remove()
		{
			Game.Events.AddChangeRecord("Claims.RemoveLeadingRecord", Claimant, ClaimedFaction);
			// Removal goes through the claimant's CharacterClaims rather than through base.Remove.
			Claimant.Get<CharacterClaims>().RemoveLeadingClaim(this);
		}

		/// ------------------------------------------------------------------------------------
		public override bool IsCompetingClaim(Claim claim)
		{
			// A claim never competes with itself.
			if (claim == this)
				return false;

			var claimOnFaction = claim as LeadingClaim;
			// Only another LeadingClaim on the same faction competes. A MasterClaim on that
			// faction does not.
			return (claimOnFaction != null && claimOnFaction.ClaimedFaction == ClaimedFaction);
		}

		/// ------------------------------------------------------------------------------------
		public override bool RelatesToControlOf(StarSystem starSystem)
		{
			// True for the faction's capital, and for any system where the system's
			// StarSystemClaims lists an owning claim by the claimed faction.
			return ClaimedFaction.CapitalSystem == starSystem ||
				starSystem.Get<StarSystemClaims>().GetOwningClaimStrength(ClaimedFaction) != ClaimStrength.None;
		}

		/// ------------------------------------------------------------------------------------
		public override bool CanAchieveInWar(War war)
		{
			// A war against the claimed faction can always achieve this claim.
			if (war.DefendingFaction == ClaimedFaction)
				return true;

			// For a faction that is no longer alive, a war qualifies when the defender holds any
			// system the dead faction still has an owning claim on. If the defender is a master
			// faction, the systems of its whole league count. For example, if the dead faction
			// claims system S and a league member holds S, the war qualifies.
			if (!ClaimedFaction.IsAlive())
			{
				var claimedClaims = ClaimedFaction.Get<FactionClaims>();

				var subjectSystems = war.DefendingFaction.IsMasterFaction() ?
					war.DefendingFaction.League.FactionList.SelectMany(f => f.SystemList) :
					war.DefendingFaction.SystemList;

				return subjectSystems.Any(s => claimedClaims.GetOwningClaimStrength(s) != ClaimStrength.None);

			}

			// Any other war against a living faction cannot achieve this claim.
			return false;
		}

		/// ------------------------------------------------------------------------------------
		public override void GiveCopy(Character targetCharacter, bool weakCopy)
		{
			var claims = targetCharacter.Get<CharacterClaims>();

			// A target with no CharacterClaims component receives nothing.
			if (claims != null)
			{
				// weakCopy gives the copy a strength one enum step below this claim's strength.
				claims.AddLeadingClaim(ClaimedFaction,
					weakCopy ? (Strength - 1) : Strength);

				// Visibility is granted only when the copy goes to a member of the player's house.
				if (targetCharacter.House == Game.PlayerHouse)
				{
					// The other house should also have visibility of the faction and the systems
					// in that faction in order for them to properly champion.
					GiveVisibilityOf(ClaimedFaction);
					var factionClaims = ClaimedFaction.Get<FactionClaims>();

					foreach (var claim in factionClaims.OwningClaims)
						GiveVisibilityOf(claim.ClaimedSystem);

					foreach (var claim in factionClaims.MasterAsMasterClaims)
						GiveVisibilityOf(claim.ClaimedFaction);
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		public override void EnsureChampionHasVisibility(Character champion)
		{
			base.EnsureChampionHasVisibility(champion);

			// Only a player champion needs awareness of the faction; other champions get only the
			// base behavior.
			if (champion.IsPlayerCharacter())
				VisibilityDom.EnsureAwarenessOf(ClaimedFaction);
		}

		/// ------------------------------------------------------------------------------------
		public override bool CheckChampionHasVisibility(Character champion)
		{
			// Non-player champions pass once the base check passes. Player champions must also be
			// able to see the faction.
			return base.CheckChampionHasVisibility(champion) &&
				(!champion.IsPlayerCharacter() || VisibilityDom.IsVisible(ClaimedFaction));
		}

		/// ------------------------------------------------------------------------------------
		private void GiveVisibilityOf(StarSystem starSystem)
		{
			// The debug message is written only for entities not yet visible. EnsureAwarenessOf is
			// called every time.
			if (Log.IsDebugEnabled && !VisibilityDom.IsVisible(starSystem))
			{
				Log.Debug("Giving player visibility of " + starSystem +
					" (because they could now champion " + ToString() + ")");
			}

			VisibilityDom.EnsureAwarenessOf(starSystem);
		}

		/// ------------------------------------------------------------------------------------
		private void GiveVisibilityOf(Faction faction)
		{
			if (Log.IsDebugEnabled && !VisibilityDom.IsVisible(faction))
			{
				Log.Debug("Giving player visibility of " + faction +
					" (because they could now champion " + ToString() + ")");
			}
			VisibilityDom.EnsureAwarenessOf(faction);
		}
	}
}
