/*
 * Story filter that passes a character only when the politics domain allows moving it into the
 * house that the filter's other link resolves to.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
	class CanChangeHouseFilter : FilterOnRelationship<Character, House>
	{
		PoliticsDom PoliticsDom;

		public CanChangeHouseFilter()
			: base(null)
		{
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			// The domain is cached here and is null without a Game, so PassesFilter depends on
			// this having run with a Game set.
			PoliticsDom = Game == null ? null : Game.Domains.Get<PoliticsDom>();
		}

		public override bool PassesFilter(Character character)
		{
			return PoliticsDom.House.CanChangeHouse(character, OtherLink.Get());
		}

		public override string GetDescriptionScript()
		{
			return Parameters.Format("Prediction.Filter.CanChangeHouse", "House", OtherLink.GetDescriptionScript());
		}
	}
}
