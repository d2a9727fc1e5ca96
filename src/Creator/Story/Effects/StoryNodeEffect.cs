using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary> 
	/// A story node that when file, has an affect on the story.  This includes things such as moving elements,
	/// interacting with structures in the world, granting currency and anything else.
	/// </summary>
	abstract class StoryNodeEffect : StoryParentNode, IStoryNodeEffect
	{
		public StoryNodeEffectOrdering Ordering { get; protected set; }

		/// <summary>
		/// When no name is given, one is derived from the type name using the "NodeEffect" and
		/// "Effect" suffixes.
		/// </summary>
		public StoryNodeEffect(string name = null, string helpInfo = null) : base(name, helpInfo)
		{
			if (name == null)
			{
				Name = CreatorHelper.GetReadableName(GetType(), "NodeEffect", "Effect");
			}
			// Normal is the default. Subclasses raise it to Later or Final so that they sort after
			// ordinary effects.
			Ordering = StoryNodeEffectOrdering.Normal;
		}

		public abstract void Do(EventUpdate update, Decision decision);
		public abstract string GetDescriptionScript();

		/// <summary>
		/// Does nothing by default. Override it only when an effect keeps state between runs.
		/// </summary>
		public virtual void Reset() {}
	}
}
