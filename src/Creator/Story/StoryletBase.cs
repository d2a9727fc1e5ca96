using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Evaluator;

using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
	[HideFromEditor]
	internal abstract class StoryletBase : StoryParentNode, IUniqueNameScope
	{
		
		//
		// Member data
		//
		
		public StoryletBase ParentStory { get; private set; }
		
		
		//
		// Member data access
		//
		
		public abstract string StoryName { get; }

		public abstract IVariableContainer Context { get; }

		
		
		
		//
		// Constructors
		//

		public StoryletBase(string name = null, string helpInfo = null) : base(name, helpInfo)
		{
		}
		
		
		//
		// Overrideable callbacks
		//
		
		//Override the base call to track the parent node 
		public override void SetRefs(StoryletBase story, Game game)
		{
			// A storylet passed itself is a root and keeps ParentStory unchanged. Any other story
			// becomes the parent, and OnParentUpdated runs before the children get their refs.
			if (story != this)
			{
				ParentStory = story;
				OnParentUpdated();
			}
			// Children always receive this storylet, not the outer story, so a nested storylet's
			// nodes resolve against their own storylet.
			base.SetRefs(this, game);
		}
		
		/// <summary>
		/// Text keys are dotted paths from the root story down. For example, parent "Raid" with
		/// child "Escape" gives "Raid.Escape".
		/// </summary>
		public virtual string GetTextKeysPrefix()
		{
			if (ParentStory == null)
			{
				return StoryName;
			}
			else
			{
				return ParentStory.GetTextKeysPrefix() + "." + StoryName;
			}
		}
		
		//Allows subclasses to update child elements when the parent story has been set, e.g. removes the MTTH calculation from a storylet nested in a parent story
		public virtual void OnParentUpdated()
		{
		}

		//Utility function that allows non-storylet based IUniqueNameScopes (such as Storyletset) to define what they mean by non-unique
		public virtual bool IsUnique(string name, object nameOwner)
		{
			return true;
		}
	}
}
