/*
 * Marks the after-battle story event type. It adds nothing to StoryEventInCombatBase beyond help
 * text, and the HideFromEditor attribute keeps it out of the editor. PostCombatPhase uses it as
 * its generic argument, so the type selects which story events that phase gathers into its own
 * StoryEventsList.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator.Events
{
	[HideFromEditor]
	internal class StoryEventInCombatAfter : StoryEventInCombatBase
	{
//================================= // Constructor // ================================//
		
		public StoryEventInCombatAfter() : base()
		{
			HelpInfo = "This story event is potentially triggered after a battle, just after the \r\n" +
				       "outcome is announced, but before the context-appropriate flow continues.";
		}
	}
}
