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
	/// A base class for story events related to a Faction
	/// </summary>
	[HideFromEditor()]
	abstract class StoryEventRelatedToFactionBase : Storylet, IParamedStoryEvent<Faction>
	{
		/// <summary>
		/// Child 0 of StoryNodeContext; Do and DoDebug write the faction into it before testing
		/// conditions.
		/// </summary>
		private RelatedFaction RelatedFaction;

		public StoryEventRelatedToFactionBase()
			: this(false)
		{
		}

		public StoryEventRelatedToFactionBase(bool isMTTHinYears =  false)
			: base(null, null, isMTTHinYears)
		{
			RelatedFaction = new RelatedFaction();
			// Non-removable so the faction slot that Do writes into always exists.
			StoryNodeContext.AddNonRemovableChild(RelatedFaction);
		}

		protected override void OnRefsUpdated()
		{
			// The first child of this node must be a RelatedFaction. In older serialized
			//  versions, however, we didn't know about that dependency, so if we are refreshing
			//  references on such an object, we might need to set it manually
			if (StoryNodeContext.NumChildren > 0)
			{
				// A null result from the cast makes the next Do throw on the Entity assignment.
				RelatedFaction = StoryNodeContext.GetChild(0) as RelatedFaction;
			}
		}

		/// <summary>
		/// The faction must be set first, because the conditions read it through RelatedFaction.
		/// </summary>
		public void Do(Faction faction)
		{
			RelatedFaction.Entity = faction;
			TestConditionsAndTriggerStochastically();
		}

		/// <summary>
		/// Debug path: it bypasses the stochastic trigger.
		/// </summary>
		public void DoDebug(Faction faction)
		{
			RelatedFaction.Entity = faction;
			TestConditionsAndTrigger(isTraceDebugEnabled: true);
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a Faction,
	/// and which is not throttled
	/// </summary>
	class StoryEventRelatedToFaction : StoryEventRelatedToFactionBase
	{
		/// <summary>
		/// Passing true makes the MTTH count in years.
		/// </summary>
		public StoryEventRelatedToFaction()
			: base(true)
		{
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a Faction,
	/// and which is throttled
	/// </summary>
	class ThrottledStoryEventRelatedToFaction : StoryEventRelatedToFactionBase
	{
		private const string _HelpInfo = @"This story event related to a faction is 'throttled'. This means that the
event will automatically trigger less frequently for factions that are outside
the player's visibility. For performance reasons, this type of story event 
should usually be preferred, except when some kind of per-turn check or activity 
is necessary (such as to clean up a flag).";

		/// <summary>
		/// Same years-based MTTH as the unthrottled form; only the help text differs here.
		/// </summary>
		public ThrottledStoryEventRelatedToFaction()
			: base(true)
		{
			HelpInfo = _HelpInfo;
		}
	}
}
