/*
 * Models one faction's claim to be master over another. The constructor requires both factions and
 * logs a change record. The claim's controller is the claiming faction's legal leader, and its
 * exerciser is the claimed faction's legal archon. The exercised claim is the current master
 * faction's own master claim over the claimed faction. Strength changes and removal log records
 * the same way LeadingClaim does. The tooltip adds how many years remain before the claim weakens,
 * shown while the claiming faction is not yet the actual master.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Text;
using Environment = System.Environment;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
	internal class MasterClaim : Claim, IClaimOnFaction, IFactionClaim
	{
		/// ------------------------------------------------------------------------------------
		[PersistableProperty]
		public Faction ClaimingFaction { get; private set; }

		/// ------------------------------------------------------------------------------------
		[PersistableProperty]
		public Faction ClaimedFaction { get; private set; }

		/// ------------------------------------------------------------------------------------
		public override int CrimeMitigationStrength
		{
			// This is a fixed value of 6, higher than LeadingClaim's 4.
			get { return 6; }
		}

		/// ------------------------------------------------------------------------------------
		public override Character ClaimantController
		{
			// The claim is controlled by whoever legally leads the claiming faction.
			get { return ClaimingFaction.GetLegalLeader(); }
		}

		/// ------------------------------------------------------------------------------------
		public override Character CurrentExerciser
		{
			get { return ClaimedFaction.GetLegalArchon(); }
		}

		/// ------------------------------------------------------------------------------------
		public override Claim CurrentExercisedClaim
		{
			get
			{
				var masterFaction = ClaimedFaction.GetMasterFaction();
				// Returns null when the claimed faction has no master faction. Otherwise it
				// returns that master's claim over the claimed faction.
				return masterFaction == null ? null : masterFaction.Get<FactionClaims>().
					GetMasterAsMasterClaim(ClaimedFaction);
			}
		}

		/// ------------------------------------------------------------------------------------
		public override bool IsClaimedEntityVisible
		{
			get { return VisibilityDom.IsVisible(ClaimedFaction); }
		}

		/// ------------------------------------------------------------------------------------
		public override Entity ClaimedEntity { get { return ClaimedFaction; } }
		public override Entity ClaimingEntity { get { return ClaimingFaction; } }

		/// ------------------------------------------------------------------------------------
		public MasterClaim(Game game, Faction claimingFaction, Faction claimedFaction,
			ClaimStrength strength)
			: base(game, strength)
		{
			// Throws before any change record is made when either faction is null.
			if (claimingFaction == null || claimedFaction == null)
				throw new ArgumentException();

			// The change record receives this claim before ClaimingFaction and ClaimedFaction are
			// assigned.
			Game.Events.AddChangeRecord("Claims.AddMasterRecord", claimingFaction, this);
			ClaimingFaction = claimingFaction;
			ClaimedFaction = claimedFaction;
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			return "Vassalage from " + ClaimedFaction + " (" + Strength +
				"), claiming faction is " + ClaimingFaction;
		}
		
		/// ------------------------------------------------------------------------------------
		public override void AppendTo(LazyText text, TextContext context)
		{
			text.Append("Vassalage from ", ClaimedFaction, " (", Strength.EnumToString(), " Claim)");
		}

		/// ------------------------------------------------------------------------------------
		public override void AppendTooltipTextBody(LazyText text, TextContext context)
		{
			base.AppendTooltipTextBody(text, context);

			// The weakening countdown is shown only while the claiming faction is not the claimed
			// faction's current master.
			if (ClaimedFaction.GetMasterFaction() != ClaimingFaction)
			{
				text.Append(Environment.NewLine + Environment.NewLine);

				// The year count comes from the claiming faction's FactionClaims and is wrapped in
				// the <v> tags that the tooltip text uses.
				text.Append("Claim will weaken in <v>", ClaimingFaction.Get<FactionClaims>().
					GetYearsToWeakenVassalClaim(this), "</v> years");
			}
		}

		/// ------------------------------------------------------------------------------------
		public override void AppendToSentenceEnding(LazyText text, TextContext context)
		{
			text.Append(ClaimingFaction, "'s claim to be the master of ", ClaimedFaction);
		}

		/// ------------------------------------------------------------------------------------
		public override void Strengthen()
		{
			if (Strength < ClaimStrength.Strong)
			{
				// A change is recorded only when the claim is below Strong. base.Strengthen runs
				// either way.
				Game.Events.AddChangeRecord("Claims.StrengthenMasterRecord",
					ClaimingFaction, ClaimedFaction);
			}
			
			base.Strengthen();
		}

		/// ------------------------------------------------------------------------------------
		public override void Weaken()
		{
			if (Strength > ClaimStrength.Weak)
			{
				// A change is recorded only when the claim is above Weak. base.Weaken runs either
				// way.
				Game.Events.AddChangeRecord("Claims.WeakenMasterRecord",
					ClaimingFaction, ClaimedFaction);
			}
			
			base.Weaken();
		}

		/// ------------------------------------------------------------------------------------
		public override void Remove()
		{
			Game.Events.AddChangeRecord("Claims.RemoveMasterRecord", ClaimingFaction, ClaimedFaction);
			// Removal goes through the claiming faction's FactionClaims.
			ClaimingFaction.Get<FactionClaims>().RemoveMasterClaim(this);
		}

		/// ------------------------------------------------------------------------------------
		public override bool IsCompetingClaim(Claim claim)
		{
			if (claim == this)
				return false;
			
			var claimOnFaction = claim as MasterClaim;
			// Only another MasterClaim over the same faction competes, and a claim never competes
			// with itself.
			return (claimOnFaction != null && claimOnFaction.ClaimedFaction == ClaimedFaction);
		}

		/// ------------------------------------------------------------------------------------
		public override bool RelatesToControlOf(StarSystem starSystem)
		{
			// Unlike LeadingClaim, the capital is not checked here; only systems with an owning
			// claim by the claimed faction count.
			return starSystem.Get<StarSystemClaims>().GetOwningClaimStrength(ClaimedFaction) !=
				ClaimStrength.None;
		}

		/// ------------------------------------------------------------------------------------
		public override bool CanAchieveInWar(War war)
		{
			if (war.DefendingFaction == ClaimedFaction)
				return true;

			// The dead-faction rule matches LeadingClaim. A war qualifies when the defender, or
			// the defender's whole league if it is a master faction, holds a system the dead
			// faction still has an owning claim on.
			if (!ClaimedFaction.IsAlive())
			{
				var claimedClaims = ClaimedFaction.Get<FactionClaims>();

				var subjectSystems = war.DefendingFaction.IsMasterFaction() ?
					war.DefendingFaction.League.FactionList.SelectMany(f => f.SystemList) :
					war.DefendingFaction.SystemList;

				return subjectSystems.Any(s => claimedClaims.GetOwningClaimStrength(s) != ClaimStrength.None);
			}

			return false;
		}
		/// ------------------------------------------------------------------------------------
		public override void EnsureChampionHasVisibility(Character champion)
		{
			base.EnsureChampionHasVisibility(champion);

			// A player champion is made aware of both factions, since the check below requires
			// both to be visible.
			if (champion.IsPlayerCharacter())
			{
				VisibilityDom.EnsureAwarenessOf(ClaimingFaction);
				VisibilityDom.EnsureAwarenessOf(ClaimedFaction);
			}
		}

		/// ------------------------------------------------------------------------------------
		public override bool CheckChampionHasVisibility(Character champion)
		{
			// Non-player champions need only the base check. Player champions must also see both
			// the claiming and the claimed faction.
			return base.CheckChampionHasVisibility(champion) &&
				(!champion.IsPlayerCharacter() || (VisibilityDom.IsVisible(ClaimingFaction) &&
				VisibilityDom.IsVisible(ClaimedFaction)));
		}
	}
}
