/*
 * Story effect that makes one faction go to war with another, both picked through fixed child
 * links. When the target is the declaring faction's master, Do and GetOutcomes both route to
 * leader rebellion instead of war. This keeps the moral preview in line with what Do performs.
 * Otherwise both run the same CanDeclareWar check before declaring war or reporting the war
 * crime's outcomes.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Creator {
	internal class DoDeclareWarEffect : StoryNodeEffect, IMoralActGenerator {
		public Link<Faction> FactionLink;
		public Link<Faction> TargetFactionLink;
		private WarDom WarDom;
		private PoliticsDom PoliticsDom;

		/// <summary>
		/// Both links are added as fixed children, so the slots exist even while unset. Do and
		/// GetOutcomes return early on an empty link.
		/// </summary>
		public DoDeclareWarEffect() : base( null, null ) {
			this.AddFixedChild( this.FactionLink = new Link<Faction>( "Declaring Faction", false ) );
			this.AddFixedChild( this.TargetFactionLink = new Link<Faction>( "Target Faction", false ) );
		}

		protected override void OnRefsUpdated() {
			base.OnRefsUpdated();
			this.WarDom = this.Game?.Domains.Get<WarDom>();
			PoliticsDom = Game?.Domains.Get<PoliticsDom>();
		}

		public override void Do( EventUpdate update, Decision decision ) {
			var faction = this.FactionLink.Get();
			if (faction == null)
				return;
			var target = this.TargetFactionLink.Get();
			if (target == null)
				return;

			if (faction.GetMasterFaction() == target) {
				PoliticsDom.LeaderRebellion.Rebel( faction.GetCurrentLeader() );
				return;
			}

			if (this.WarDom.DeclareWar.CanDeclareWar( faction, target, true )) {
				this.WarDom.DeclareWar.Do( faction, target );
			}
		}

		public override string GetDescriptionScript() {
			return this.FactionLink.GetDescriptionScript() + " declares war on " +
				   this.TargetFactionLink.GetDescriptionScript();
		}

		/// <summary>
		/// Fills outcomeList with the moral outcomes this effect would cause for the current links,
		/// without changing game state. It adds nothing when either link is empty or the war check
		/// fails.
		/// </summary>
		public void GetOutcomes( Character actor, List<MoralActOutcome> outcomeList ) {
			var faction = this.FactionLink.Get();
			if (faction == null)
				return;
			var target = this.TargetFactionLink.Get();
			if (target == null)
				return;
			
			if (faction.GetMasterFaction() == target) {
				// The rebellion crime is measured between the two factions' current leaders.
				outcomeList.AddRange(
					PoliticsDom.LeaderRebellion.LeaderRebellionCrime.GetOutcomes(
						faction.GetCurrentLeader(),
						target.GetCurrentLeader(),
						null,
						false ) );
				return;
			}

			if (this.WarDom.DeclareWar.CanDeclareWar( faction, target, true )) {
				outcomeList.AddRange( this.WarDom.DeclareWarCrime.GetOutcomes( faction, target, null, null ) );
			}
		}
	}
}
