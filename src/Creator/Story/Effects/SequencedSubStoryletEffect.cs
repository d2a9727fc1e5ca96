/*
 * An effect that triggers another story event only in the sequenced pass. Its effect-pass Do does
 * nothing, and the parameterless Do, reached through ISequencedStorylet, runs the trigger node
 * with no update or decision.
 */
using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	class SequencedSubStoryletEffect : StoryNodeEffect, ISequencedStorylet
	{
		readonly TriggerStoryEventNode TriggerNode;

		public SequencedSubStoryletEffect() : base(null, null)
		{
			Ordering = StoryNodeEffectOrdering.Final;
			AddFixedChild(TriggerNode = new TriggerStoryEventNode());
		}

		/// <summary>
		/// The collection's DoExceptChained skips ISequencedStorylet effects, so this body is not
		/// reached from that pass.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision)
		{
		}

		public override string GetDescriptionScript()
		{
			return null;
		}

		public void Do()
		{
			TriggerNode.Do(null, null);
		}
	}
}
