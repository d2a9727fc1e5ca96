/*
 * Runs a faction leader's call for the faction's other ruling houses to bring personnel to a
 * pending battle. CanIssue and CanIssueForFleetLeader decide whether a call is allowed. Do opens a
 * summary event and then has DoDecisionByEachVassal close one decision per callable house. The
 * choice callbacks add each house to AcceptCallList or IgnoreCallList, and Do reads those counts
 * to pick the event name, emotions and status penalty. Houses that ignore are stored on the plan,
 * so GetCallableRulingHouses leaves them out of every later call on that plan.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic
{
	/// <summary>
	/// Logic for factions calling vassals to bring personnel to a battle.
	/// </summary>
	internal class FactionCallToArms
	{
		#region Constructor
		//---------

		public FactionCallToArms(Game game)
		{
			this.Game = game;

			// Each domain is looked up once here and reused for every call this instance handles.
			this.MoralityDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.Morality.MoralityDom>();
			this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
			this.VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
			this.OpinionDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.OpinionSys.OpinionDom>();
			this.SocialStatusDom = this.Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.SocialStatus.SocialStatusDom>();
			this.CombatDom = this.Game.Domains.Get<CombatDom>();

			this.RefusedCallCrime = new Telmetra.StarDynasties.Engine.Simulation.Combat.Morality.RefusedCallCrime(this.Game);
			// The second weight node is 5 raised to the actor's adjusted approval of "Leader",
			// mapped from -1..1 onto 1..0, times trait multipliers of 1.5, 1.25 and 1.25. For
			// example, approval -1 gives 5^1 = 5, approval 0 gives about 2.24, and approval 1
			// gives 1. "Actor" and "Leader" resolve through the RefList that
			// DoDecisionByEachVassal passes to each Decision.
			this.AnswerCallWeightsList = new List<Telmetra.StarDynasties.Engine.AI.CalculationTree.ICalculationNode>()
			{
				new Telmetra.StarDynasties.Engine.AI.CalculationTree.ConstantValue(1f),
				new Telmetra.StarDynasties.Engine.AI.CalculationTree.Multiply(
					new Telmetra.StarDynasties.Engine.AI.CalculationTree.Power(new Telmetra.StarDynasties.Engine.AI.CalculationTree.ConstantValue(5f), new Telmetra.StarDynasties.Engine.AI.CalculationTree.LinearMapClamp(new Telmetra.StarDynasties.Engine.Simulation.Relationships.AI.AdjApprovalTo(this.Game, "Actor", "Leader"), -1f, 1f, 1f, 0f)),
					new Telmetra.StarDynasties.Engine.Simulation.Traits.AI.TraitToMultiplier<Telmetra.StarDynasties.Engine.Simulation.Traits.Core.RuleBreaker>(this.Game, "Actor", 1.5f),
					new Telmetra.StarDynasties.Engine.Simulation.Traits.AI.TraitToMultiplier<Telmetra.StarDynasties.Engine.Simulation.Traits.Core.Cowardly>(this.Game, "Actor", 1.25f),
					new Telmetra.StarDynasties.Engine.Simulation.Traits.AI.TraitToMultiplier<Telmetra.StarDynasties.Engine.Simulation.Traits.Core.Greedy>(this.Game, "Actor", 1.25f)
				),
			};
		}

		//---------
		#endregion


		#region Fields and Properties
		//---------

		/// <summary>
		/// How much the call costs for the house/fleet leader to issue.
		/// </summary>
		public static readonly Telmetra.StarDynasties.Engine.Actions.Cost CallToArmsCost = Telmetra.StarDynasties.Engine.Actions.Cost.AP_Trivial;

		private readonly Game Game;
		private readonly Telmetra.StarDynasties.Engine.Simulation.Morality.MoralityDom MoralityDom;
		private readonly EmotionDom EmotionDom;
		private readonly VisibilityDom VisibilityDom;
		private readonly Telmetra.StarDynasties.Engine.OpinionSys.OpinionDom OpinionDom;
		private readonly Telmetra.StarDynasties.Engine.Simulation.SocialStatus.SocialStatusDom SocialStatusDom;
		private readonly CombatDom CombatDom;
		private readonly Telmetra.StarDynasties.Engine.Simulation.Combat.Morality.RefusedCallCrime RefusedCallCrime;
		private readonly List<Telmetra.StarDynasties.Engine.AI.CalculationTree.ICalculationNode> AnswerCallWeightsList;
		/// <summary>
		/// These result buffers are shared by Do and the choice callbacks. DoDecisionByEachVassal
		/// clears them at the start of each round, so they only describe the latest call.
		/// </summary>
		private readonly List<House> AcceptCallList = new List<House>();
		private readonly List<House> IgnoreCallList = new List<House>();

		//---------
		#endregion


		#region Methods
		//---------

		/// <summary>
		/// Check if the given faction can issue a call to arms.
		/// </summary>
		public bool CanIssue(Faction faction, CombatPlanForSide plan)
		{
			House leadingHouse = faction.GetLeadingHouse();

			// The faction's leading house may issue only if it leads the fleet or is one of its
			// members.
			if (leadingHouse != plan.Fleet.FleetLeadingHouse && !plan.Fleet.IsMember(leadingHouse)) return false;
			// The once-per-plan flag only limits the fleet's leading house. Other member houses
			// are limited only by their callable list running empty.
			if (leadingHouse == plan.Fleet.FleetLeadingHouse && plan.AlreadyIssuedCallToArms) return false;

			return GetCallableRulingHouses(faction, plan).Any();
		}
		/// <summary>
		/// Check if the fleet leader's faction can issue a call to arms.
		/// </summary>
		public bool CanIssueForFleetLeader(CombatPlanForSide plan)
		{
			// Unlike CanIssue, this requires the plan's own house to be a faction leader, and it
			// checks the flag no matter which house leads the fleet.
			return !plan.AlreadyIssuedCallToArms && plan.House.IsLeading() && GetCallableRulingHouses(plan.House.GetFaction(), plan).Any();
		}

		/// <summary>Do the call to arms, this is assumed that all checks have been passed.</summary>
		public bool Do(House leadingHouse, CombatPlanForSide plan)
		{
			Faction faction = leadingHouse.GetFaction();
			Character actor = faction.GetCurrentLeader();

			var update = this.Game.Events.OpenUpdate("Combat.CallToArmsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(plan.Fleet.Location, "StarSystem");
			update.SetParameter("Leader", actor);

			// The event name and emotions below depend on this step having filled both lists
			// first.
			DoDecisionByEachVassal(faction, plan);

			// Recording the houses that ignored removes them from GetCallableRulingHouses for the
			// rest of this plan, so they are never asked twice.
			plan.IgnoredCallToArmsHouses.UnionWith(IgnoreCallList);

			// With no refusals, a single acceptor gives OneRespond. Any other count, including
			// zero acceptors when nothing was callable, gives AllRespond.
			if (IgnoreCallList.Count == 0)
			{
				if (AcceptCallList.Count == 1)
				{
					update.UpdateName = "Combat.CallToArmsUpdate.OneRespond";
					update.AddRelatedCharacter(AcceptCallList[0].GetCurrentHead(), "Ruler");
					update.AddRelatedCharacter(actor, "Leader");
				}
				else
				{
					update.UpdateName = "Combat.CallToArmsUpdate.AllRespond";
					update.AddRelatedCharacter(actor, "Leader");
				}

				if (actor == plan.Fleet.FleetLeader)
				{
					update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.Highest, null);
				}

				this.EmotionDom.AddEventEmotion(update, "Combat.AllRespondedCallToArmsEmotion", faction.LeaderList, (List<ResponsibleParty>)null, 1f);
			}
			else if (IgnoreCallList.Count > 0)
			{
				// OneIgnore needs at least one acceptor. A lone callable house that refuses is
				// reported as MultipleIgnore.
				if (IgnoreCallList.Count == 1 && AcceptCallList.Count > 0)
				{
					update.UpdateName = "Combat.CallToArmsUpdate.OneIgnore";
					update.SetParameter("IgnoredCall", IgnoreCallList[0].GetCurrentHead());
				}
				else
				{
					update.UpdateName = "Combat.CallToArmsUpdate.MultipleIgnore";
					update.SetParameter("IgnoredCall", new Telmetra.StarDynasties.Engine.Persistence.PersistableList<Character>(IgnoreCallList.Select(h => h.GetCurrentHead())));
				}

				update.AddRelatedCharacter(actor, MinimumImportance.High, "Leader");
				update.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.High, null);
				update.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.Highest, null);
				// Refusing heads are named only while the total stays at four or fewer. With three
				// related characters, one refuser makes 4 and is added, while two refusers make 5
				// and are left out.
				if (IgnoreCallList.Count + update.RelatedCharacterByMinImportanceList.Count <= 4)
				{
					update.AddRelatedCharacters(IgnoreCallList.Select(h => h.GetCurrentHead()), MinimumImportance.High);
				}

				// The emotion scales with the share of houses that refused. For example, 1 refusal
				// out of 4 houses gives 0.25.
				this.EmotionDom.AddEventEmotion(update, "Combat.DidNotReplyToCallEmotion", faction.LeaderList,
					ResponsibleParty.Equal(IgnoreCallList), (float)IgnoreCallList.Count / (float)(IgnoreCallList.Count + AcceptCallList.Count));
				// Any refusal costs the calling leader one step of social status, however many
				// houses refused.
				this.SocialStatusDom.AddEvent("Combat.CallToArmsIgnoredStatusEvent", update, actor, -1);
			}
			update.SetParameter("NumIgnored", IgnoreCallList.Count);
			this.Game.Events.CloseUpdate(update);

			// Only the fleet's leading house sets the flag, which matches the check in CanIssue.
			if (leadingHouse == plan.Fleet.FleetLeadingHouse) plan.AlreadyIssuedCallToArms = true;

			// The result is true when at least one house answered, not when all did.
			return AcceptCallList.Count != 0;
		}

		private void DoDecisionByEachVassal(Faction faction, CombatPlanForSide plan)
		{
			Character actor = faction.GetCurrentLeader();

			AcceptCallList.Clear();
			IgnoreCallList.Clear();

			foreach (var callableHouse in GetCallableRulingHouses(faction, plan))
			{
				// Both fleet leaders are made known to the vassal head before it decides.
				this.VisibilityDom.EnsureAwarenessOf(callableHouse.GetCurrentHead(), plan.Fleet.FleetLeader);
				this.VisibilityDom.EnsureAwarenessOf(callableHouse.GetCurrentHead(), plan.OpponentFleet.FleetLeader);

				// The vassal head makes the choice, and the caller is bound as "Leader" for the
				// weight nodes.
				var decision = new Decision(callableHouse.GetCurrentHead(), AnswerCallWeightsList, new RefList { { "Leader", actor } });
				// Answering is disabled when the house cannot assign any personnel at the fleet's
				// location, which leaves ignoring as the only open choice.
				decision.AddChoice(new DecisionChoice(Game, "Combat.CallToArms.AnswerChoice", () => VassalAnswersTheCall(callableHouse, plan),
					new DecisionChoice.Config() { IsDisabled = !CombatDom.AssignPersonnel.CanAssignAnyPersonnel(plan.Fleet.Location, callableHouse) }));
				decision.AddChoice(new DecisionChoice(Game, "Combat.CallToArms.IgnoreChoice", () => VassalIgnoresTheCall(callableHouse, IgnoreCallList), null));
				Game.Events.CloseAsDecision(null, decision, false);
			}
		}
		private void VassalAnswersTheCall(House vassalHouse, CombatPlanForSide plan)
		{
			Character vassal = vassalHouse.GetCurrentHead();
			Character vassalFleetLeader = vassalHouse.GetCurrentLeader();

			AcceptCallList.Add(vassalHouse);
			var data = new Telmetra.StarDynasties.Engine.Simulation.Military.FleetHouseData(vassalHouse, vassalFleetLeader);
			CombatDom.AssignPersonnel.Assign(plan, data);

			var update = this.Game.Events.OpenUpdate("Combat.VassalAnswersCallToArmsUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(vassalHouse.HomeSystem, null);
			update.AddRelatedCharacter(vassal, "Vassal");
			update.SetParameter("Leader", vassalFleetLeader);
			var vassalCombatComp = vassalHouse.Get<Telmetra.StarDynasties.Engine.Simulation.Combat.Components.HouseCombat>();
			// Tiredness multiplies two mapped factors. Ticks since the last call, over 0..4, map
			// to 1..0, and the house's supplied fraction of the fleet, over 0..1, maps to 0.25..1.
			// For example, 1 tick at half supplied gives 0.75 × 0.625 ≈ 0.47, and at 4 or more
			// ticks the result is 0.
			float tiredness = ExtraMath.LinearMapClamp((float)vassalCombatComp.TimeSinceLastCallToArmsInTicks(), 0f, 4f, 1f, 0f)
				* ExtraMath.LinearMapClamp(plan.Fleet.GetFractionOfMilitarySupplied(vassalHouse), 0f, 1f, 0.25f, 1f);
			// Values at or below 0.01 add no emotion, which also skips the zero after a long rest.
			if (tiredness > .01f)
			{
				this.EmotionDom.AddEventEmotion(update, "Combat.AttackTirednessEmotion",
					vassalHouse.HeadList, ResponsibleParty.Solely(vassalFleetLeader, 1f), tiredness);
			}
			// The call time is stored only after tiredness is computed, so this call is measured
			// against the previous one.
			vassalCombatComp.TrackMostRecentCallToArms();
			this.Game.Events.CloseUpdate(update);
		}
		private void VassalIgnoresTheCall(House vassalHouse, List<House> ignoredList)
		{
			Character vassal = vassalHouse.GetCurrentHead();
			Character vassalFleetLeader = vassalHouse.GetCurrentLeader();

			ignoredList.Add(vassalHouse);

			var update = this.Game.Events.OpenUpdate("Combat.VassalIgnoresCallToArmsUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(vassalHouse.HomeSystem, "StarSystem");
			update.AddRelatedCharacter(vassal, MinimumImportance.Highest, "Vassal");
			update.AddRelatedCharacter(vassalFleetLeader, MinimumImportance.PlayerOnly, "Leader");

			// A refusal always triggers the refused-call moral acts for the vassal head and its
			// fleet leader.
			RefusedCallCrime.TriggerMoralActs(update, vassal, vassalFleetLeader, null);
			this.Game.Events.CloseUpdate(update);
		}
		/// <summary>
		/// The strength the fleet would gain if every callable ruling house answered the call.
		/// </summary>
		public static FleetStrength GetAdditionalStrengthIfAllAnswerCall(CombatPlanForSide plan)
		{
			FleetStrength result = FleetStrength.Zero;
			// This always sums over the faction of the fleet's leading house, whichever house
			// would actually issue the call.
			foreach (House house in GetCallableRulingHouses(plan.Fleet.FleetLeadingHouse.GetFaction(), plan))
				result += house.Get<HouseMilitary>().Strength;
			return result;
		}

		/// <summary>
		/// Get the houses that can be called.
		/// </summary>
		public static IEnumerable<House> GetCallableRulingHouses(Faction faction, CombatPlanForSide plan)
		{
			var leadingHouse = faction.GetLeadingHouse();
			// Callable houses are the faction's ruling houses other than its leader, not in the
			// opposing fleet, not already recorded as ignoring, and accepted by the fleet as
			// participants. The query is lazy and is re-evaluated on each enumeration.
			return faction.GetRulingHouses()
				.Where(h => h != leadingHouse &&
					!plan.OpponentFleet.IsMember(h) &&
					!plan.IgnoredCallToArmsHouses.Contains(h) &&
					plan.Fleet.CanAddAsParticipant(h));
		}

		//---------
		#endregion
	}
}
