/*
 * Story filter that passes a character only when a target faction is set in OtherLink and WarDom's
 * peace rules let that character offer peace to it.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Creator {
	internal class CanOfferPeaceFilter : FilterOnRelationship<Character, Faction> {
		private WarDom WarDom;
		
		protected override void OnRefsUpdated() {
			base.OnRefsUpdated();
			if (this.Game != null)
				this.WarDom = this.Game.Domains.Get<WarDom>();
		}

		public override bool PassesFilter( Character character ) {
			var other = this.OtherLink.Get();
			return other != null && this.WarDom.OfferPeace.CanOfferPeace( character, other );
		}

		public override string GetDescriptionScript() {
			// Returns null instead of a partial description when no target faction is set.
			return this.OtherLink.HasValue ? "able to offer peace to " + this.OtherLink.GetDescriptionScript() : null;
		}
	}
}
