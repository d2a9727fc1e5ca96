/*
 * Lets an investigation uncover factions that hold master claims over the subject faction and are
 * not yet visible. CanBeDiscovered checks for any such hidden claimant, GetDifficulty is fixed at
 * Medium, and Discover reveals one claimant per call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimantsToBeMasterOfFactionInvestigationElement : InvestigationElement<Faction>
	{
		public ClaimantsToBeMasterOfFactionInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(Faction subject)
		{
			// True when at least one claiming faction fails the visibility check; an empty claim
			// list gives false.
			return subject.Get<FactionClaims>().MasterAsVassalClaims.Any((MasterClaim c) => !VisibilityDom.IsVisible(c.ClaimingFaction));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
		{
			return InvestigationDifficulty.Medium;
		}

		protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
		{
			// Takes the first hidden claimant in list order and returns at once, so one Discover
			// call reveals at most one faction. Null is returned if no claimant is hidden.
			foreach (MasterClaim masterAsVassalClaim in subject.Get<FactionClaims>().MasterAsVassalClaims)
			{
				if (!VisibilityDom.IsVisible(masterAsVassalClaim.ClaimingFaction))
				{
					VisibilityDom.EnsureAwarenessOf(masterAsVassalClaim.ClaimingFaction);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimantsToBeMasterOfFactionRecord", masterAsVassalClaim.ClaimingFaction, subject);
				}
			}
			return null;
		}
	}
}
