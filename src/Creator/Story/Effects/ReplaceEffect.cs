/*
 * Wraps one child effect and runs it while the event system's next child edge is set to Replace,
 * then restores the previous edge.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Evaluator;
using System;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// A story node effect container that suppresses the updates from its children
	/// </summary>
	class ReplaceEffect : StoryNodeEffectCollection, IStoryNodeEffect
	{
		public StoryNodeEffectOrdering Ordering
		{
			get { return StoryNodeEffectOrdering.Later; }
		}

		public ReplaceEffect()
			: base("Replace Effect", "Executes an effect without generating any of its normal updates", 1)
		{ 
		}

		public void Do(EventUpdate update, Decision decision)
		{
			// Only the first dynamic child is run; if it is not an IStoryNodeEffect, the call does
			// nothing.
			IStoryNodeEffect effect = GetDynamicChild(0) as IStoryNodeEffect;
			if (effect != null)
			{
				// Saving and restoring the previous edge keeps the Replace setting from carrying
				// over into effects that run after this one.
				StoryAbstraction childStoryAbstraction = Game.Events.NextChildAbstraction;
				Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
				effect.Do(update, decision);
				Game.Events.SetNextChildEdge(childStoryAbstraction);
			}
		}
	}
}
