/*
 * Lets an investigation uncover factions with claims to own the subject star system that are not
 * yet visible. CanBeDiscovered tests for any hidden claiming faction, difficulty is always Medium,
 * and Discover reveals the first hidden faction and returns its record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimantsToOwnSystemInvestigationElement : InvestigationElement<StarSystem>
	{
		public ClaimantsToOwnSystemInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(StarSystem subject)
		{
			return subject.Get<StarSystemClaims>().OwningClaims.Any((OwningClaim c) => !VisibilityDom.IsVisible(c.ClaimingFaction));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject)
		{
			return InvestigationDifficulty.Medium;
		}

		protected override EventUpdateChangeRecord Discover(StarSystem subject, IList<Character> appendInfoChars)
		{
			// Returns after the first hidden faction, so revealing several takes repeated
			// discoveries. Null means every claimant already passed the visibility check.
			foreach (OwningClaim owningClaim in subject.Get<StarSystemClaims>().OwningClaims)
			{
				if (!VisibilityDom.IsVisible(owningClaim.ClaimingFaction))
				{
					VisibilityDom.EnsureAwarenessOf(owningClaim.ClaimingFaction);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimantsToOwnSystemRecord", owningClaim.ClaimingFaction, subject);
				}
			}
			return null;
		}
	}
}
