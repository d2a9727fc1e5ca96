/*
 * Lets an investigation uncover characters who hold claims to lead the subject faction and are not
 * yet visible. Difficulty depends on whether the investigator already knows the first hidden
 * claimant. Discover reveals one claimant per call and adds it to the caller's list of characters
 * for extra info.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimantsToLeadFactionInvestigationElement : InvestigationElement<Faction>
	{
		public ClaimantsToLeadFactionInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(Faction subject)
		{
			return subject.Get<FactionClaims>().LeadingClaims.Any((LeadingClaim c) => !VisibilityDom.IsVisible(c.Claimant));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
		{
			// Only the first hidden claimant counts. The result is High if the investigator is
			// unaware of it, and None if they already know it or nothing is hidden.
			LeadingClaim leadingClaim = subject.Get<FactionClaims>().LeadingClaims.FirstOrDefault((LeadingClaim c) => !VisibilityDom.IsVisible(c.Claimant));
			if (leadingClaim != null && !investigator.IsAwareOf(leadingClaim.Claimant))
			{
				return InvestigationDifficulty.High;
			}
			return InvestigationDifficulty.None;
		}

		protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
		{
			foreach (LeadingClaim leadingClaim in subject.Get<FactionClaims>().LeadingClaims)
			{
				if (!VisibilityDom.IsVisible(leadingClaim.Claimant))
				{
					// Awareness goes to the player character here, and the claimant is appended to
					// appendInfoChars before the record is built; null is returned when no
					// claimant is hidden.
					VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, leadingClaim.Claimant);
					appendInfoChars.Add(leadingClaim.Claimant);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimantsToLeadFactionRecord", leadingClaim.Claimant, subject);
				}
			}
			return null;
		}
	}
}
