/*
 * Story effect in which one faction offers peace to another. Do walks from the offering faction to
 * its FactionWars component and finds the explicit war it has with the target. It then hands that
 * war and the offering faction to WarDom's peace offer. A missing link, component or war ends the
 * effect silently.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Creator {
	internal class DoOfferPeaceEffect : StoryNodeEffect {
		private WarDom WarDom;
		private readonly Link<Faction> OfferingFactionLink;
		private readonly Link<Faction> TargetFactionLink;

		public DoOfferPeaceEffect() : base( null, null ) {
			this.AddFixedChild( this.OfferingFactionLink = new Link<Faction>( "Offering Faction", false ) );
			this.AddFixedChild( this.TargetFactionLink = new Link<Faction>( "Target Faction", false ) );
		}

		protected override void OnRefsUpdated() {
			base.OnRefsUpdated();
			if (this.Game != null)
				this.WarDom = this.Game.Domains.Get<WarDom>();
		}

		public override void Do( EventUpdate update, Decision decision ) {
			var offeringFaction = this.OfferingFactionLink.Get();
			if (offeringFaction == null)
				return;
			var target = this.TargetFactionLink.Get();
			if (target == null)
				return;
			var factionWars = offeringFaction.Get<FactionWars>();
			if (factionWars == null)
				return;
			var war = factionWars.GetExplicitWarWith( target );
			if (war == null)
				return;
			
			this.WarDom.OfferPeace.Do( war, offeringFaction );
		}

		public override string GetDescriptionScript() {
			// Returns null instead of a partial description when either faction is unset.
			if (!this.OfferingFactionLink.HasValue || !this.TargetFactionLink.HasValue)
				return null;
			return this.OfferingFactionLink.GetDescriptionScript() + " offers peace to " +
				   this.TargetFactionLink.GetDescriptionScript();
		}
	}
}
