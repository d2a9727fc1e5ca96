/*
 * A storylet whose variable context changes between editing and running. SetRefs takes its context
 * from the parent story through the overridable GetEditorContext. Do swaps in a SavedContext,
 * rebinds references against it, then fills the update. The update receives the context variables,
 * the related characters, and finally runs the delayed effects in their sorted order.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Update;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved
{
	[HideFromEditor]
	internal class DelayedStorylet : StoryletBase
	{
		#region Overrides of StoryletBase
		private string _StoryName;
		public override string StoryName { get { return _StoryName; } }

		private IVariableContainer InternalContext;
		public override IVariableContainer Context
		{
			get { return InternalContext; }
		}
		#endregion

		private RelatedCharacterCollection RelatedCharacterCollection;
		private DelayedEffectCollection DelayedEffects;

		public DelayedStorylet(string editorName = null, string storyName = null) : base(editorName, null)
		{
			this._StoryName = storyName;
			AddFixedChild(RelatedCharacterCollection = new RelatedCharacterCollection(
				"Additional Related Characters",
				"Note that for an update to be visible to the player, it MUST be related " +
				"to a character they know"));
			AddFixedChild(DelayedEffects = new DelayedEffectCollection());
		}

		public override void SetRefs(StoryletBase story, Game game)
		{
			// The context is set before base.SetRefs, so whatever that call does with Context sees
			// the new one.
			InternalContext = GetEditorContext(story.Context);
			base.SetRefs(story, game);
		}

		protected virtual IVariableContainer GetEditorContext(IVariableContainer parentContext)
		{
			return parentContext;
		}

		public void Do(SavedContext savedContext, EventUpdate update)
		{
			InternalContext = savedContext;
			// base.SetRefs is called rather than this.SetRefs. The override would replace the
			// saved context with GetEditorContext(story.Context). The stored ParentStory and Game
			// are reused.
			base.SetRefs(ParentStory, Game);
			// Parameters and related characters are written to the update before any effect runs.
			this.Context.Populate(update);
			RelatedCharacterCollection.Populate(update);
			DelayedEffects.Do(update);
		}

		internal class DelayedEffectCollection : StoryCollectionNode<IStoryNodeEffect>
		{
			private static StoryChildNodeFactory<IStoryNodeEffect> DelayedStoryNodeEffectFactory = new StoryChildNodeFactory<IStoryNodeEffect>(
				true, typeof (IStoryContainingEffect));

			public DelayedEffectCollection() : base("Story Effects")
			{
				Serialization.IdentifierName = "EffectCollection";
				Serialization.DynamicChildName = "Effect";
				Serialization.DynamicChildFactory = DelayedStoryNodeEffectFactory;
			}

			public override void AddChild(string nodeType)
			{
				base.AddChild(nodeType);
				// After each addition the effects are re-sorted by Ordering, ascending, so effects
				// with Ordering 2 and 0 end up as 0 then 2, whatever order they were added in.
				SortDynamicChildren((n1, n2) =>
				{
					var e1 = n1 as IStoryNodeEffect;
					var e2 = n2 as IStoryNodeEffect;
					return (int)e1.Ordering - (int)e2.Ordering;
				});
			}

			public void Do(EventUpdate update)
			{
				for (int i = 0; i < NumDynamicChildren; i++)
				{
					var effect = GetDynamicChild(i) as IStoryNodeEffect;
					// Each effect runs with null as its second argument.
					effect.Do(update, null);
				}
			}
		}
	}
}
