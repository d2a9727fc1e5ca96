/*
 * Lets an investigation uncover star systems the subject faction claims to own that are not yet
 * visible. The availability check, the fixed Medium difficulty and the one-at-a-time discovery all
 * use the same hidden-system test over OwningClaims.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimedSystemsOfFactionInvestigationElement : InvestigationElement<Faction>
	{
		public ClaimedSystemsOfFactionInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(Faction subject)
		{
			return subject.Get<FactionClaims>().OwningClaims.Any((OwningClaim c) => !VisibilityDom.IsVisible(c.ClaimedSystem));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
		{
			return InvestigationDifficulty.Medium;
		}

		protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
		{
			// The first hidden system in list order wins and is reported with the faction first.
			// Null is returned when nothing is hidden.
			foreach (OwningClaim owningClaim in subject.Get<FactionClaims>().OwningClaims)
			{
				if (!VisibilityDom.IsVisible(owningClaim.ClaimedSystem))
				{
					VisibilityDom.EnsureAwarenessOf(owningClaim.ClaimedSystem);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimedSystemsOfFactionRecord", subject, owningClaim.ClaimedSystem);
				}
			}
			return null;
		}
	}
}
