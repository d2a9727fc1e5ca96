using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Creator
{
	/// <summary>
	/// Story event run when the colony of a star system has been rebuilt.
	/// </summary>
	class StoryEventWhenStarSystemColonyRebuilt : StoryEventRelatedToStarSystemBase
	{
		public StoryEventWhenStarSystemColonyRebuilt() : base()
		{
		}
	}
}
