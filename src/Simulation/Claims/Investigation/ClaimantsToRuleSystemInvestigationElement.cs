/*
 * Lets an investigation uncover characters with claims to rule the subject star system that are
 * not yet visible. GetDifficulty depends on the first hidden claimant and on whether the
 * investigator is aware of it. Discover reveals that claimant to the player character and lists it
 * in appendInfoChars.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimantsToRuleSystemInvestigationElement : InvestigationElement<StarSystem>
	{
		public ClaimantsToRuleSystemInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(StarSystem subject)
		{
			return subject.Get<StarSystemClaims>().RulingClaims.Any((RulingClaim c) => !VisibilityDom.IsVisible(c.Claimant));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, StarSystem subject)
		{
			// Example: with two hidden claimants where the investigator knows only the second, the
			// first is picked, so the result is High. If the investigator knows the first, the
			// result is None.
			RulingClaim rulingClaim = subject.Get<StarSystemClaims>().RulingClaims.FirstOrDefault((RulingClaim c) => !VisibilityDom.IsVisible(c.Claimant));
			if (rulingClaim != null && !investigator.IsAwareOf(rulingClaim.Claimant))
			{
				return InvestigationDifficulty.High;
			}
			return InvestigationDifficulty.None;
		}

		protected override EventUpdateChangeRecord Discover(StarSystem subject, IList<Character> appendInfoChars)
		{
			foreach (RulingClaim rulingClaim in subject.Get<StarSystemClaims>().RulingClaims)
			{
				if (!VisibilityDom.IsVisible(rulingClaim.Claimant))
				{
					// Awareness goes explicitly to Game.PlayerCharacter, and the claimant is added
					// to the caller's list before the record is returned.
					VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, rulingClaim.Claimant);
					appendInfoChars.Add(rulingClaim.Claimant);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimantsToRuleSystemRecord", rulingClaim.Claimant, subject);
				}
			}
			return null;
		}
	}
}
