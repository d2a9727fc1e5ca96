/*
 * Supplies the common base for effects that are collections of child nodes. It gives them a
 * readable default name, a Normal ordering that subclasses may change through the protected
 * setter, and a Reset with an empty body that they can override.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// An effect that contains a set of child elements
	/// </summary>
	abstract class ComplexStoryNodeEffect<T> : StoryCollectionNode<T>, IStoryNodeEffect where T : class, IStoryNode
	{

		public StoryNodeEffectOrdering Ordering { get; protected set; }

		public ComplexStoryNodeEffect(string name = null, string helpInfo = null)
			: base(name, helpInfo)
		{
			// When no name is passed, the name is derived from the runtime type, so each subclass
			// gets its own name rather than the base class's.
			if (name == null)
			{
				Name = CreatorHelper.GetReadableName(GetType(), "NodeEffect", "Effect");
			}
			Ordering = StoryNodeEffectOrdering.Normal;
		}

		public abstract void Do(EventUpdate update, Decision decision);

		public abstract string GetDescriptionScript();

		public virtual void Reset()
		{
		}
	}
}
