/*
 * Declares an empty story event class; all its behaviour comes from its base class.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Creator
{
	class StoryEventWhenCharacterDies : StoryEventRelatedToCharacterBase
	{
	}
}
