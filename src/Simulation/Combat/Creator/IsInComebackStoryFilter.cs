/*
 * A fleet filter that caches the game's CombatDom on each reference update, setting it to null
 * when no Game is attached. Its description script is null, so it adds no text to descriptions.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	internal class IsInComebackStoryFilter : Filter<Fleet>
	{
		//=========================== // External Refs [Filled] // ============================//

		private CombatDom CombatDom;

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
		//---------
			this.CombatDom = this.Game == null ? null : this.Game.Domains.Get<CombatDom>();
		}

		public override bool PassesFilter(Fleet fleet)
		{
			return false;			
		}
		
		public override string GetDescriptionScript()
		{
			return null;
		}
	}
}
