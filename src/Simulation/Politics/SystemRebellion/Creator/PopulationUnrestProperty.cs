/*
 * Story property that reads a star system's unrest from its unrest component. It gives the base a
 * value range of 0 to 100 and takes its description from Parameters.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Creator
{
	class PopulationUnrestProperty : NumericProperty<StarSystem>
	{
		public PopulationUnrestProperty()
			: base(null, "The current level of unrest on this system", 0, 100)
		{
		}

		public override float GetValue(StarSystem starSystem)
		{
			var compo = starSystem.Get<Unrest.SystemUnrestComponent>();
			// A system without an unrest component reads as 0 unrest instead of failing.
			return compo != null ? compo.Unrest : 0;
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Property.PopulationUnrest");
		}
	}
}
