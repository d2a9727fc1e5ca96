using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using log4net;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
	/// <summary>
	/// A base class for story events related to a house
	/// </summary>
	[HideFromEditor()]
	class StoryEventRelatedToHouseBase : Storylet, IParamedStoryEvent<House>
	{
		/// <summary>
		/// Child 0 of StoryNodeContext; it holds the house the event is evaluated against.
		/// </summary>
		private RelatedHouse RelatedHouse;

		public StoryEventRelatedToHouseBase()
			: this(false)
		{
		}

		public StoryEventRelatedToHouseBase(bool isMTTHinYears = false)
			: base(null, null, isMTTHinYears)
		{
			RelatedHouse = new RelatedHouse();
			// Non-removable so the house slot that Do writes into always exists.
			StoryNodeContext.AddNonRemovableChild(RelatedHouse);
		}

		protected override void OnRefsUpdated()
		{
			// The first child of this node must be a RelatedHouse. In older serialized
			//  versions, however, we didn't know about that dependency, so if we are refreshing
			//  references on such an object, we might need to set it manually
			if (StoryNodeContext.NumChildren > 0)
			{
				// A null result from the cast makes the next Do throw on the Entity assignment.
				RelatedHouse = StoryNodeContext.GetChild(0) as RelatedHouse;
			}
		}

		/// <summary>
		/// The house must be set first, because the conditions read it through RelatedHouse.
		/// </summary>
		public void Do(House house)
		{
			RelatedHouse.Entity = house;
			TestConditionsAndTriggerStochastically();
		}

		/// <summary>
		/// Debug path: it bypasses the stochastic trigger.
		/// </summary>
		public void DoDebug(House house)
		{
			RelatedHouse.Entity = house;
			TestConditionsAndTrigger(isTraceDebugEnabled: true);
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a House,
	/// and which is not throttled
	/// </summary>
	class StoryEventRelatedToHouse : StoryEventRelatedToHouseBase
	{
		/// <summary>
		/// Passing true makes the MTTH count in years.
		/// </summary>
		public StoryEventRelatedToHouse()
			: base(true)
		{
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a House,
	/// and which is throttled
	/// </summary>
	class ThrottledStoryEventRelatedToHouse : StoryEventRelatedToHouseBase
	{
		private const string _HelpInfo = @"This story event related to a house is 'throttled'. This means that the
event will automatically trigger less frequently for houses that are outside
the player's visibility. For performance reasons, this type of story event 
should usually be preferred, except when some kind of per-turn check or activity 
is necessary (such as to clean up a flag).";

		/// <summary>
		/// Same years-based MTTH as the unthrottled form; only the help text differs here.
		/// </summary>
		public ThrottledStoryEventRelatedToHouse()
			: base(true)
		{
			HelpInfo = _HelpInfo;
		}
	}
}
