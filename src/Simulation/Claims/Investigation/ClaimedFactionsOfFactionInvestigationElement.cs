/*
 * Lets an investigation uncover factions that the subject faction holds master claims over and
 * that are not yet visible. Discovery needs at least one hidden claimed faction, difficulty is
 * fixed at Medium, and Discover reveals them one per call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Investigation
{
	internal class ClaimedFactionsOfFactionInvestigationElement : InvestigationElement<Faction>
	{
		public ClaimedFactionsOfFactionInvestigationElement(Game game)
			: base(game)
		{
		}

		protected override bool CanBeDiscovered(Faction subject)
		{
			return subject.Get<FactionClaims>().MasterAsMasterClaims.Any((MasterClaim c) => !VisibilityDom.IsVisible(c.ClaimedFaction));
		}

		protected override InvestigationDifficulty GetDifficulty(Character investigator, Faction subject)
		{
			return InvestigationDifficulty.Medium;
		}

		protected override EventUpdateChangeRecord Discover(Faction subject, IList<Character> appendInfoChars)
		{
			// Stops at the first hidden claimed faction in list order. The record names the
			// subject faction first and the claimed faction second, and the method returns null
			// when none is hidden.
			foreach (MasterClaim masterAsMasterClaim in subject.Get<FactionClaims>().MasterAsMasterClaims)
			{
				if (!VisibilityDom.IsVisible(masterAsMasterClaim.ClaimedFaction))
				{
					VisibilityDom.EnsureAwarenessOf(masterAsMasterClaim.ClaimedFaction);
					return EventUpdateChangeRecord.Get(Game, "Security.Investigation.ClaimedFactionsOfFactionRecord", subject, masterAsMasterClaim.ClaimedFaction);
				}
			}
			return null;
		}
	}
}
