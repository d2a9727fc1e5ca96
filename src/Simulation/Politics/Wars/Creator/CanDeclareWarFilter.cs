/*
 * Story filter that passes a faction only when a faction is set in OtherLink and the first faction
 * may act against it. It may do so by rebelling, when the other faction is its master, or through
 * WarDom's declare-war check.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Creator {
	internal class CanDeclareWarFilter : FilterOnRelationship<Faction, Faction> {
		private WarDom WarDom;
		private PoliticsDom PoliticsDom;

		protected override void OnRefsUpdated() {
			base.OnRefsUpdated();
			this.WarDom = this.Game?.Domains.Get<WarDom>();
			PoliticsDom = Game?.Domains.Get<PoliticsDom>();
		}

		public override bool PassesFilter( Faction faction ) {
			var otherFaction = this.OtherLink.Get();
			if (otherFaction == null)
				return false;
			// A vassal facing its own master is first judged by the leader-rebellion rule. If
			// rebellion is not allowed, the code still falls through to the ordinary war check
			// below.
			if (faction.GetMasterFaction() == otherFaction && PoliticsDom.LeaderRebellion.CanRebel( faction.GetCurrentLeader() ))
				return true;
			return this.WarDom.DeclareWar.CanDeclareWar( faction, otherFaction, true );
		}

		public override string GetDescriptionScript() {
			return "able to declare war on " + this.OtherLink.GetDescriptionScript();
		}
	}
}
