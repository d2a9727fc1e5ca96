using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
	/// <summary>
	/// A sub event that starts out with a sequenced branching effect, for reusing a branch
	/// </summary>
	class StorySubBranching : Storylet
	{
		public StorySubBranching()
			: base(SubEventConfig)
		{
			HelpInfo = @"This sub event can be used when you have a branch that you want to use multiple
times in an event or set of events. For example if multiple choices lead to a random
roll between A and B and outcome events for A and B, then you would use this sub
event to avoid writing A, B, and the branch logic multiple times.";
			// Starts with one Sequenced Branching effect, so the sub-event opens ready to hold a
			// reusable branch.
			EffectCollection.AddChild("Sequenced Branching");
		}

		/// <summary>
		/// Its flags differ from StorySubEvent's config in the eighth, tenth and twelfth positions.
		/// </summary>
		private static Config SubEventConfig = new Config(null, null, false, "MTTH", null, 1f, null, false, false, false, true, true);
	}
}
