using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// A kind of branch that will trigger a sub-storylet with arbitrary outcomes
	/// </summary>
	class BranchSubStorylet : Branch
	{
		private TriggerStoryEventNode StoryTrigger;

		public BranchSubStorylet()
		{
			AddFixedChild(StoryTrigger = new TriggerStoryEventNode());
		}

		public override void Do()
		{
			// Called with no update or decision.
			StoryTrigger.Do(null, null);
		}
	}
}
