/*
 * A PassedMatcher specialised to fleets and hidden from the editor. It is built with a null base
 * argument and overrides Populate with an empty body, so it gathers no fleet itself during an
 * event update.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	[HideFromEditor]
	internal class PassedFleetMatcher : PassedMatcher<Simulation.Military.Fleet>
	{
	//================================= // Constructor // ================================//
		
		public PassedFleetMatcher() : base(null)
		{
		}

//================================ // Population // =================================//

		public override void Populate (EventUpdate update)
		{
			//Nothing to do - the variable should have been set as part of the
			//combat context.
		}
	}
}
