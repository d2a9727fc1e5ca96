/*
 * Filters houses by asking the gatherings domain whether each one can host. The domain is looked
 * up from the game whenever references update and stays null while no game is attached, so
 * OnRefsUpdated must have run with a game before PassesFilter is called.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

	internal class CanHostGatheringFilter : Filter<House>
	{
		private GatheringsDom GatheringsDom;

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			this.GatheringsDom = this.Game == null ? null : this.Game.Domains.Get<GatheringsDom>();
		}

		public override bool PassesFilter(House house)
		{
			return this.GatheringsDom.CanDo(house);
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Filter.CanHostGathering");
		}
	}
}
