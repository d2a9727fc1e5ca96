/*
 * Filters characters for story content by whether ClaimsDom's press-claim demand logic says they
 * can accept the war demand of the faction chosen through the relationship link. OnRefsUpdated
 * caches the claims domain from the current Game. PassesFilter and GetDescriptionScript read the
 * linked faction through OtherLink.
 */
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters
{
	[UseReadableName("Can Accept War Demand")]
	internal class CanAcceptWarDemandFilterOnCharacter : FilterOnRelationship<Character, Faction>
	{
		private ClaimsDom ClaimsDom;

		public CanAcceptWarDemandFilterOnCharacter()
			: base("Attacking Faction")
		{
			HelpInfo = "Is this ruler being attacked by the given faction on the basis of a claim, and \r\nif so, can they accept the demand and end the war?";
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			// Null when no Game is attached. PassesFilter dereferences this field, so refs must be
			// updated with a live Game before any filtering.
			ClaimsDom = ((Game == null) ? null : Game.Domains.Get<ClaimsDom>());
		}

		public override bool PassesFilter(Character character)
		{
			return ClaimsDom.PressClaimDemand.CanAcceptWarDemand(character, OtherLink.Get());
		}

		public override string GetDescriptionScript()
		{
			return "able to end the war with " + OtherLink.GetDescriptionScript() + " by accepting their demand";
		}
	}
}
