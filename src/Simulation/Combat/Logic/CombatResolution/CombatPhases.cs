using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Creator.Events;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic.CombatResolution
{
	/// <summary>
	/// This is the "during" phase. Only this phase supports comeback stories, in which selection is
	/// restricted to one side.
	/// </summary>
	internal class CombatPhase : CombatPhaseBase<StoryEventInCombatDuring>
	{
//============================ // Stories Management * // ============================//

		/// <summary>
		/// Flagged when we are seeking a comeback story - either one aimed at a given fleet, or
		/// any comeback story involving a given plan.
		/// </summary>
		private bool IsInComebackStory;
		/// <summary>
		/// If set, then only consider stories for the given side
		/// </summary>
		private CombatPlanForSide CombatPlanComebackSide;

//================================= // Constructor // ================================//

		public CombatPhase(Game game) : base(game)
		{
		}
		
//====================================== // Access // ====================================//

		/// <summary>
		/// The story probability depends on the validity of the story, and if the plan is one that
		/// calls for a comeback story.
		/// </summary>
		protected override float GetProb(StoryEventInCombatDuring storyEvent, CombatPlan plan, CombatPlanForSide planForSide)
		{
		//If not in comeback, then proceed normally
			if(!IsInComebackStory)
				return base.GetProb(storyEvent, plan, planForSide);

		//If not the last triggered comeback story, and we're designated to search for a comeback story for the given plan, then get the probability			
			if(storyEvent != LastTriggeredEvent && storyEvent.IsSuitableAsComebackStory(planForSide, CombatPlanComebackSide.Fleet))
				return storyEvent.GetProb(planForSide);
			else
				return 0;
		}

//================================= // Logic Methods // ==============================//

		/// <summary>
		/// Looks for a new story, based on failure cases in the given plan.  These stories are
		/// "comeback" stories, which typically add to the statistial matrix in the given plan,
		/// allowing it succeed when it had previously failed.  But they don't necessarily
		/// preclude the possibility that the recipient could still fail all comeback stories
		/// in this combat: in that case, the original failure (death, retreat, or permanent
		/// failed state) will be applied as twist.  They also don't guarantee success, so a
		/// story could still fail.
		/// </summary>
		public bool DoComebackStory(CombatPlan plan, bool isAttackingSide)
		{
			// These fields are set only for the duration of the Do call; GetProb and
			// IsInComebackStoryFor read them while it runs.
			IsInComebackStory = true;
			// The chosen side's plan is used to filter stories by that side's fleet.
			CombatPlanComebackSide = isAttackingSide ? plan.AttackingPlan : plan.DefendingPlan;

		//Now look for things
			bool result = Do(plan, true);

		//Clean up
			IsInComebackStory = false;
			// Reset so that ordinary phase runs, and IsInComebackStoryFor, stop seeing comeback
			// mode. If Do throws, this reset is skipped.
			CombatPlanComebackSide = null;
			
		//And return our result
			return result;
		}

		/// <summary>
		/// Relies on the &amp;&amp; short-circuit: CombatPlanComebackSide is null whenever
		/// IsInComebackStory is false.
		/// </summary>
		public bool IsInComebackStoryFor(Fleet fleet)
		{
			return IsInComebackStory && CombatPlanComebackSide.Fleet == fleet;
		}
	}

	/// <summary>
	/// The "before" phase. It makes all combatants aware of each other before any story runs.
	/// </summary>
	internal class PreCombatPhase : CombatPhaseBase<StoryEventInCombatBefore>
	{
//================================= // External Refs // ==============================//

		private readonly VisibilityDom VisibilityDom;

//================================= // Constructor // ================================//

		public PreCombatPhase(Game game) : base(game)
		{
		//Ext refs
			VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
		}

//============================= // Logic Methods [Override] // =========================//

		protected override void DoSpecific(CombatPlan plan)
		{
		//Visibility - ensure everyone knows about everyone else
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.Commander, plan.AttackingFleet.AllyList);
			// Each side's commander and allies are first made aware of one another.
			VisibilityDom.EnsureMutualAwareness(plan.DefendingFleet.Commander, plan.DefendingFleet.AllyList);

			// Then every pairing across sides among fleet leader, commander and ally list is
			// covered.
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.FleetLeader, plan.DefendingFleet.FleetLeader);
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.FleetLeader, plan.DefendingFleet.Commander);
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.FleetLeader, plan.DefendingFleet.AllyList);

			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.Commander, plan.DefendingFleet.FleetLeader);
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.Commander, plan.DefendingFleet.Commander);
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.Commander, plan.DefendingFleet.AllyList);
			
			// The ally-list-to-ally-list pairing makes every ally on one side aware of every ally
			// on the other.
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.AllyList, plan.DefendingFleet.FleetLeader);
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.AllyList, plan.DefendingFleet.Commander);
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.AllyList, plan.DefendingFleet.AllyList);

			// Finally, each side's commander is made aware of every participating house's own
			// commander.
			VisibilityDom.EnsureMutualAwareness(plan.AttackingFleet.Commander, plan.AttackingFleet.ParticipantHouseList.Select(h => plan.AttackingFleet.GetCommander(h)));
			VisibilityDom.EnsureMutualAwareness(plan.DefendingFleet.Commander, plan.DefendingFleet.ParticipantHouseList.Select(h => plan.DefendingFleet.GetCommander(h)));
		}
	}

	/// <summary>
	/// The "after" phase has no specific logic and relies only on the shared story selection.
	/// </summary>
	internal class PostCombatPhase : CombatPhaseBase<StoryEventInCombatAfter>
	{
//================================= // Constructor // ================================//

		public PostCombatPhase(Game game) : base(game)
		{
		}
	}

	/// <summary>
	/// Abstract phase controller that handles story logic for combats.  There are three different
	/// phases: before, during, and after combats.  Each phase triggers new chains of events based
	/// upon the state / outcome of the combat.
	/// </summary>
	internal abstract class CombatPhaseBase<T> where T : StoryEventInCombatBase
	{
//============================ // Core Fields [Auto Init] // ============================//

		protected readonly Game Game;

//=========================== // External Refs [Filled] // ============================//

		protected readonly CombatDom CombatDom;

//=========================== // Lists Management [Filled] // ==========================//

		private readonly StoryEventsList<T> StoryEventsList;

//========================= // Stories Management [Local] // =========================//

		protected T LastTriggeredEvent;

		/// <summary>
		/// A primed event gets its probability raised to 2 for the primed house, which puts it
		/// first in the order and always passes the random test, provided the story is valid there
		/// (nonzero probability).
		/// </summary>
		public T PrimedEvent { get; private set; }
		public House PrimedHouse { get; private set; }

//=========================== // Query Access [Override] // ===========================//

		/// <summary>
		/// All Story Events are potentially useful in a comeback
		/// </summary>
		public IList<T> EventList
		{ get { return StoryEventsList.EventList; } }

//================================== // Constructor // ================================//

		public CombatPhaseBase(Game game)
		{
		//---------

			this.Game = game;
			
		//--External--
			CombatDom = this.Game.Domains.Get<CombatDom> ();

		//--Lists--
			this.Game.Domains.Get<StoryEventsDom> ().Add (StoryEventsList = new StoryEventsList<T>(this.Game));
		}
		
//=============================== // Logic Methods // ===============================//

		/// <summary>
		/// To allow specialisation - each phase can handle some pre and post combat logic that is independent
		/// of the combat events themselves- good for standard changes to plans and fleets.
		/// </summary>
		protected virtual void DoSpecific(CombatPlan plan)
		{}

		/// <summary>
		/// The basic story probability is the same for all.  But pre/during/post events
		/// can customise the additional weightings, so they can be respectively prioritised and
		/// deprioritised for selection.
		/// </summary>
		protected virtual float GetProb(T storyEvent, CombatPlan plan, CombatPlanForSide planForSide)
		{
			// The probability is used both as the sort key and as the chance compared against a
			// draw in [0,1); values of 1 or more always trigger.
			return storyEvent.GetProb(planForSide);
		}

//============================= // Internal Methods // =============================//

		public void Prime(T storyEvent, House house)
		{
			PrimedEvent = storyEvent;
			PrimedHouse = house;
		}
		
		/// <summary>
		/// DoSpecific runs before the validity check, so the pre-combat awareness is applied even
		/// when no story is attempted.
		/// </summary>
		public bool Do(CombatPlan plan, bool isEnforcedTriggerMode = false)
		{
		//If something went wrong, abort now
			DoSpecific(plan);
			// Stories are attempted only when both commanders exist and are alive, and only when a
			// player character is involved.
			if(plan.AttackingFleet.Commander == null || !plan.AttackingFleet.Commander.IsAlive()
				|| plan.DefendingFleet.Commander == null || !plan.DefendingFleet.Commander.IsAlive()
				|| plan.IsPCInvolved() == false)
			{
				return false;
			}

		//Otherwise, look for and try to trigger a story
			return TriggerStoryEventStochastically(plan, isEnforcedTriggerMode);
		}

//============================= // Internal Methods // =============================//

		/// <summary>
		///    The method goes through all possible stories, allowing for the possibility to have
		///    multiple combat story candidates.  However, stories (both combat, and normally) are not necessarily
		///    "probability" based, in order to reduce clutter and noise.  Often, however, there will be
		///    more than one story and more than one version of that story (e.g. various plan outcomes)
		///    all candidates for a story.  So you still need to randomly order where candidates in such a situation.
		/// </summary>
		private readonly List<StoryEvaluationForSide> EvaluatedStoryList = new List<StoryEvaluationForSide>(25);

		/// <summary>
		/// The comparer sorts in descending probability. Ties return 0, so the earlier shuffle
		/// decides their order, as long as QuickSort keeps that shuffled order for equal items.
		/// </summary>
		private readonly StoryEvaluationForSideComparer EvaluatedStoryComparer = new StoryEvaluationForSideComparer();

		/// <summary>
		/// One candidate is a story paired with one side; the same story can appear twice, once for
		/// each side.
		/// </summary>
		private struct StoryEvaluationForSide
		{
			public readonly T StoryEvent;
			public readonly CombatPlanForSide CombatPlanForSide;
			public readonly float TriggerProb;

			public StoryEvaluationForSide(T storyEvent, CombatPlanForSide combatPlanForSide, float triggerProb)
			{
				StoryEvent = storyEvent;
				CombatPlanForSide = combatPlanForSide;
				TriggerProb = triggerProb;
			}
		}

		private class StoryEvaluationForSideComparer : IComparer<StoryEvaluationForSide>
		{
			public int Compare(StoryEvaluationForSide x, StoryEvaluationForSide y)
			{
				         // Higher probabilities sort first.
				         if(x.TriggerProb > y.TriggerProb)
					return -1;
				else if(x.TriggerProb == y.TriggerProb)
					return 0;
				else 
					return 1;
			}
		}
		
		private bool TriggerStoryEventStochastically(CombatPlan plan, bool isEnforcedTriggerMode)
		{
			// Turn this on to trace every candidate probability.
			const bool isTraceDebugging = false;
			// The shared list is cleared at the start and the end, so it never carries over
			// between calls.
			EvaluatedStoryList.Clear();

			IList<T> eventList = this.StoryEventsList.EventList;
			for(int toDo = 0; toDo < eventList.Count; toDo++)
			{
				T storyEvent = eventList[toDo];

				//Get two probabilities
				var prob1 = GetProb(storyEvent, plan, plan.AttackingPlan);
				var prob2 = GetProb(storyEvent, plan, plan.DefendingPlan);

				if(isTraceDebugging && Log.IsDebugEnabled)
				{	
					Log.Debug("Probability of {" + storyEvent.StoryName + "} for {" + plan.AttackingFleet?.ToString() + "}: " + prob1.ToString("n2"));
					Log.Debug("Probability of {" + storyEvent.StoryName + "} for {" + plan.DefendingFleet?.ToString() + "}: " + prob2.ToString("n2"));	
				}

				//If this story was primed for a triggering, then prioritise it
				if(prob1 != 0 && storyEvent == PrimedEvent && plan.AttackingPlan.House == PrimedHouse)
					prob1 = 2;

				// The prime applies only where the story is already valid for the side, that is,
				// where its probability is nonzero.
				if(prob2 != 0 && storyEvent == PrimedEvent && plan.DefendingPlan.House == PrimedHouse)
					prob2 = 2;
				
				//Add the story
				if(prob1 != 0)
					EvaluatedStoryList.Add(new StoryEvaluationForSide(storyEvent, plan.AttackingPlan, prob1));

				if(prob2 != 0)
					EvaluatedStoryList.Add(new StoryEvaluationForSide(storyEvent, plan.DefendingPlan, prob2));
			}
			
		//To ensure that stories with the same probability aren't always chosen in the same order we shuffle them.
			EvaluatedStoryList.Shuffle(Game.Random);
		//Then sort based on probability.
			EvaluatedStoryList.QuickSort(EvaluatedStoryComparer);

		//Then for each story evaluation we have, in our new order
			bool result = false;

		//Then, in enforced mode, loop until a story is triggered
			do
			{
				// Candidates are tried in order, and at most one story triggers per pass.
				for(int toDo = 0; toDo < EvaluatedStoryList.Count; toDo++)
				{
					StoryEvaluationForSide storyEval = EvaluatedStoryList[toDo];
					// For example, with candidates at 0.6 and 0.3, the first fires 60% of the time
					// and the second fires 0.4 × 0.3 = 12% of the time.
					if(Game.Random.NextFloat() < storyEval.TriggerProb)
					{
						storyEval.StoryEvent.DoDebug(storyEval.CombatPlanForSide);
						// Recorded so that comeback selection in the during phase excludes the
						// story that just fired.
						LastTriggeredEvent = storyEval.StoryEvent;
						result = true;
						break;
					}
				}
			} while (!result && isEnforcedTriggerMode && EvaluatedStoryList.Count > 0);

			EvaluatedStoryList.Clear();
			return result;
		}
		
//============================== // Logging Methods // ============================//
		
		private static readonly ILog Log = LogManager.GetLogger (typeof(CombatPhaseBase<>));
	}
}
