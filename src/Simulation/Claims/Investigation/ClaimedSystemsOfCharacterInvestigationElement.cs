/*
 * Lets an investigation uncover star systems the subject character claims to rule that are not yet
 * visible. Any hidden claimed system makes the element discoverable at Medium difficulty, and
 * Discover reveals the first one found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimedSystemsOfCharacterInvestigationElement : InvestigationElement<Character>
	{
		public ClaimedSystemsOfCharacterInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(Character subject)
		{
			return subject.Get<CharacterClaims>().RulingClaims.Any((RulingClaim c) => !VisibilityDom.IsVisible(c.ClaimedSystem));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, Character subject)
		{
			return InvestigationDifficulty.Medium;
		}

		protected override EventUpdateChangeRecord Discover(Character subject, IList<Character> appendInfoChars)
		{
			// Returns after one system, so a character with several hidden claims needs several
			// discoveries. Null is returned if every claimed system is already visible.
			foreach (RulingClaim rulingClaim in subject.Get<CharacterClaims>().RulingClaims)
			{
				if (!VisibilityDom.IsVisible(rulingClaim.ClaimedSystem))
				{
					VisibilityDom.EnsureAwarenessOf(rulingClaim.ClaimedSystem);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimedSystemsOfCharacterRecord", subject, rulingClaim.ClaimedSystem);
				}
			}
			return null;
		}
	}
}
