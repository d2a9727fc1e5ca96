/*
 * A story effect that marks one fleet as retreating. Do reads the fleet from its single link child
 * and sets IsRetreating to true. The description appends " retreats" to the link's own description
 * script.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	internal class DoFleetRetreatsEffect : StoryNodeEffect
	{
	//================================ // Member Variables // ==============================//

		private Link<Fleet> FleetLink;
		
//================================= // Methods // ====================================//
		
		public DoFleetRetreatsEffect() : base(null, null)
		{
		//Redefine children
			HelpInfo = "The given fleet will retreat from the battle";

			AddFixedChild(FleetLink = new Link<Fleet>("Fleet"));
		}

//================================= // Story Methods // ==============================//

		public override void Do(EventUpdate update, Decision decision)
		{
			Fleet fleet = FleetLink.Get();
			// A null fleet is ignored, so running the effect with an unresolved link changes
			// nothing.
			if(fleet != null)
				fleet.IsRetreating = true;
		}
		
//============================ // Description Methods // ==============================//

		public override string GetDescriptionScript()
		{
			return FleetLink.GetDescriptionScript() + " retreats";
		}
	}
}
