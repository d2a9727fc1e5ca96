using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
	/// <summary>
	/// A base class for story events related to a league
	/// </summary>
	[HideFromEditor()]
	class StoryEventRelatedToLeagueBase : Storylet, IParamedStoryEvent<League>
	{
		/// <summary>
		/// Child 0 of StoryNodeContext; it holds the league the event is evaluated against.
		/// </summary>
		private RelatedLeague RelatedLeague;

		public StoryEventRelatedToLeagueBase()
			: this(false)
		{
		}

		public StoryEventRelatedToLeagueBase(bool isMTTHinYears = false)
			: base(null, null, isMTTHinYears)
		{
			RelatedLeague = new RelatedLeague();
			// Non-removable so the league slot that Do writes into always exists.
			StoryNodeContext.AddNonRemovableChild(RelatedLeague);
		}

		protected override void OnRefsUpdated()
		{
			// The first child of this node must be a RelatedLeague. In older serialized
			//  versions, however, we didn't know about that dependency, so if we are refreshing
			//  references on such an object, we might need to set it manually
			if (StoryNodeContext.NumChildren > 0)
			{
				// A null result from the cast makes the next Do throw on the Entity assignment.
				RelatedLeague = StoryNodeContext.GetChild(0) as RelatedLeague;
			}
		}

		/// <summary>
		/// The league must be set first, because the conditions read it through RelatedLeague.
		/// </summary>
		public void Do(League league)
		{
			RelatedLeague.Entity = league;
			TestConditionsAndTriggerStochastically();
		}

		/// <summary>
		/// Debug path: it bypasses the stochastic trigger.
		/// </summary>
		public void DoDebug(League league)
		{
			RelatedLeague.Entity = league;
			TestConditionsAndTrigger(isTraceDebugEnabled: true);
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a league,
	/// and which is not throttled
	/// </summary>
	class StoryEventRelatedToLeague : StoryEventRelatedToLeagueBase
	{
		/// <summary>
		/// Passing true makes the MTTH count in years.
		/// </summary>
		public StoryEventRelatedToLeague()
			: base(true)
		{
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a league,
	/// and which is throttled
	/// </summary>
	class ThrottledStoryEventRelatedToLeague : StoryEventRelatedToLeagueBase
	{
		private const string _HelpInfo = @"This story event related to a league is 'throttled'. This means that the
event will automatically trigger less frequently for league that are outside
the player's visibility. For performance reasons, this type of story event 
should usually be preferred, except when some kind of per-turn check or activity 
is necessary (such as to clean up a flag).";

		/// <summary>
		/// Same years-based MTTH as the unthrottled form; only the help text differs here.
		/// </summary>
		public ThrottledStoryEventRelatedToLeague()
			: base(true)
		{
			HelpInfo = _HelpInfo;
		}
	}
}
