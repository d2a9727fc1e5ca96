/*
 * Character story event for coming of age, adding no members to its base.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator
{
	class StoryEventWhenCharacterComesOfAge : StoryEventRelatedToCharacterBase
	{
		public StoryEventWhenCharacterComesOfAge() : base()
		{
		}
	}
}
