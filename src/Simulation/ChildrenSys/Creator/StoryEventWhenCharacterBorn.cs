/*
 * Character story event for births that adds no members to its base.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator
{
	class StoryEventWhenCharacterBorn : StoryEventRelatedToCharacterBase
	{
		public StoryEventWhenCharacterBorn() : base()
		{
		}
	}
}
