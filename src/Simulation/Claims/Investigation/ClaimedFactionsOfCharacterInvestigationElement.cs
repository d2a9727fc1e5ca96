/*
 * Lets an investigation uncover factions the subject character claims to lead that are not yet
 * visible. Any hidden claimed faction makes the element discoverable at Medium difficulty, and
 * Discover reveals the first such faction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimedFactionsOfCharacterInvestigationElement : InvestigationElement<Character>
	{
		public ClaimedFactionsOfCharacterInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(Character subject)
		{
			return subject.Get<CharacterClaims>().LeadingClaims.Any((LeadingClaim c) => !VisibilityDom.IsVisible(c.ClaimedFaction));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, Character subject)
		{
			return InvestigationDifficulty.Medium;
		}

		protected override EventUpdateChangeRecord Discover(Character subject, IList<Character> appendInfoChars)
		{
			// Reveals one faction per call, in list order, and returns null when all claimed
			// factions already pass the visibility check. The record takes the character first and
			// the faction second.
			foreach (LeadingClaim leadingClaim in subject.Get<CharacterClaims>().LeadingClaims)
			{
				if (!VisibilityDom.IsVisible(leadingClaim.ClaimedFaction))
				{
					VisibilityDom.EnsureAwarenessOf(leadingClaim.ClaimedFaction);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimedFactionsOfCharacterRecord", subject, leadingClaim.ClaimedFaction);
				}
			}
			return null;
		}
	}
}
