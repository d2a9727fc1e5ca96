using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
	/// <summary>
	/// A base class for story events related to a StarSystem
	/// </summary>
	[HideFromEditor()]
	class StoryEventRelatedToStarSystemBase : Storylet, IParamedStoryEvent<StarSystem>
	{
		/// <summary>
		/// Typed as RelatedEntity&lt;StarSystem&gt;, so the cast in OnRefsUpdated accepts any such
		/// child, not only RelatedStarSystem.
		/// </summary>
		private RelatedEntity<StarSystem> RelatedStarSystem;

		public StoryEventRelatedToStarSystemBase()
			: this(false)
		{
		}

		public StoryEventRelatedToStarSystemBase(bool isMTTHinYears = false)
			: base(null, null, isMTTHinYears)
		{
			RelatedStarSystem = new RelatedStarSystem();
			// Non-removable so the star system slot that Do writes into always exists.
			StoryNodeContext.AddNonRemovableChild(RelatedStarSystem);
		}

		protected override void OnRefsUpdated()
		{
			// The first child of this node must be a RelatedStarSystem. In older serialized
			//  versions, however, we didn't know about that dependency, so if we are refreshing
			//  references on such an object, we might need to set it manually
			if (StoryNodeContext.NumChildren > 0)
			{
				// A null result from the cast makes the next Do throw on the Entity assignment.
				RelatedStarSystem = StoryNodeContext.GetChild(0) as RelatedEntity<StarSystem>;
			}
		}

		/// <summary>
		/// The star system must be set first, because the conditions read it through
		/// RelatedStarSystem.
		/// </summary>
		public void Do(StarSystem starSystem)
		{
			RelatedStarSystem.Entity = starSystem;
			TestConditionsAndTriggerStochastically();
		}

		/// <summary>
		/// Debug path: it bypasses the stochastic trigger.
		/// </summary>
		public void DoDebug(StarSystem starSystem)
		{
			RelatedStarSystem.Entity = starSystem;
			TestConditionsAndTrigger(isTraceDebugEnabled: true);
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a StarSystem
	/// and which is not throttled
	/// </summary>
	class StoryEventRelatedToStarSystem : StoryEventRelatedToStarSystemBase
	{
		/// <summary>
		/// Passing true makes the MTTH count in years.
		/// </summary>
		public StoryEventRelatedToStarSystem()
			: base(true)
		{
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a StarSystem,
	/// and which is throttled
	/// </summary>
	class ThrottledStoryEventRelatedToStarSystem : StoryEventRelatedToStarSystemBase
	{
		private const string _HelpInfo = @"This story event related to a star system is 'throttled'. This means that the
event will automatically trigger less frequently for star systems that are outside
the player's visibility. For performance reasons, this type of story event 
should usually be preferred, except when some kind of per-turn check or activity 
is necessary (such as to clean up a flag).

Note also that Throttled Story Events Related To A Star System will only activate 
for star systems that are populated.";

		/// <summary>
		/// Same years-based MTTH as the unthrottled form; only the help text differs here.
		/// </summary>
		public ThrottledStoryEventRelatedToStarSystem()
			: base(true)
		{
			HelpInfo = _HelpInfo;
		}
	}
}
