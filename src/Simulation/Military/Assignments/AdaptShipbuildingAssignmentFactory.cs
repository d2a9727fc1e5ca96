/*
 * Offers the shipbuilding-shift assignment to the player only: the AI list stays empty, and the
 * player lists get one assignment per vessel type for each eligible system. A player action on a
 * populated system in the player's domain refunds its own cost, asks the player to pick a vessel
 * through a decision event built by ChooseVesselType, and then pays for and runs the regular
 * assignment action for the chosen assignment. The assignee-driven action reuses the same decision
 * to pick the assignment for a system.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments
{
  /*--------------------Description---------------------
	Factory for AdaptShipbuildingAssignment
  */
  class AdaptShipbuildingAssignmentFactory : AssignmentOnSystemFactory
	{
		/// <summary>
		/// The base receives the Technology role, the assignment type and a title key; the settings
		/// below restrict targets to domain systems and put the assignment under the military
		/// tutorial lock.
		/// </summary>
		public AdaptShipbuildingAssignmentFactory(Game game)
			: base(game, "Military.AdaptShipbuildingAssignmentFactory", HouseRole.Technology, typeof(AdaptShipbuildingAssignment), "Military.AdaptShipbuildingAssignment.Title.StarSystem")
		{
			IsLocationSensitive = true;
			CanOnlyTargetDomainSystems = true;
			IconID = "assignment_shiftfleet";
			UpdateImageKey = "shipbuilding";
			TutorialLock = TutorialLock.AllMilitaryAssignments;
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append("Gradually change the composition of the fleet supported by the chosen system to emphasize a particular vessel type");
		}
		public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
		{
			// Returns without adding anything, so AI houses never get this assignment from the
			// factory.
			return;
		}

		public override void AppendUnassignedValidPlayer(IList<Assignment> list)
		{
			// This checks the player character's master, while the per-target overload below
			// checks the player house's master.
			if (Game.Domains.Get<Core.CoreDom>().Traversal.GetMaster(Game.PlayerCharacter) == null) // only when the player has no master
			{
				using (PooledList<StarSystem> systems = Game.Domains.Get<Core.CoreDom>().Traversal.GetSystems(Game.PlayerHouse.GetDomain()))
				{
					for (int i = 0; i < systems.Count; ++i)
					{
						// With N vessel types, three systems give 3N entries, one per system and
						// type.
						for (int vesselType = 0; vesselType < MilitaryDom.NumVesselType; ++vesselType)
						{
							list.Add(AdaptShipbuildingAssignment.Get(Game, this, Game.PlayerHouse, systems[i], (Vessel)vesselType));
						}


					}
				}
			}
		}

		public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
		{
			if (Game.Domains.Get<Core.CoreDom>().Traversal.GetMaster(Game.PlayerHouse) == null) // only when the player house has no master
			{
				StarSystem system = target as StarSystem;
				// Only populated systems get entries; a null or non-system target adds nothing.
				if (system != null && system.IsPopulated())
				{
					for (int vesselType = 0; vesselType < MilitaryDom.NumVesselType; ++vesselType)
					{
						list.Add(AdaptShipbuildingAssignment.Get(Game, this, Game.PlayerHouse, system, (Vessel)vesselType));
					}
				}
			}
		}

		public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
		{
			return new AdaptShipbuildingAssigneeAction(Game, this, assignee);
		}

		public override void AppendPlayerActions(Entity target, IList<ICharacterAction> list)
		{
			StarSystem system = target as StarSystem;
			// The action is offered only for a populated system that is also in the domain of the
			// player's house.
			if ((system != null && system.IsPopulated()) && Game.Domains.Get<Core.CoreDom>().Traversal.IsMemberOfDomainOf(Game.PlayerHouse, system))
			{
				list.Add(new AdaptShipbuildingPlayerAction(Game, this, system));
			}
		}

		class AdaptShipbuildingPlayerAction : CharacterActionOnTargetSystem
		{
			AdaptShipbuildingAssignmentFactory Factory;

			public override string Name
			{
				get
				{
					return "Military.AdaptShipbuilding.SelectVesselAction";
				}
			}

			public override Cost Cost
			{
				get
				{
					// The listed cost equals the base assignment cost; Do refunds it and the
					// chosen assignment's action charges it again, so the player pays once per
					// confirmed choice.
					return AssignmentDom.BaseInitialCost;
				}
			}

			public AdaptShipbuildingPlayerAction(Game game,
				AdaptShipbuildingAssignmentFactory factory,
				StarSystem targetSystem)
				: base(game, game.PlayerCharacter, targetSystem)
			{
				Factory = factory;
				TutorialLock = Factory.TutorialLock;
			}

			public override LazyText GetDescription(bool forceVisibility)
			{
				LazyText text = LazyText.Get("Task a member of your house with this assignment. ");
				text.Append("While it is ongoing:");
				text.Append(Environment.NewLine + Environment.NewLine, "<indent=4em>").Append("Gradually shifts the composition of the fleet maintained at ", TargetSystem, " to emphasize a specified vessel type");
				text.Append("</indent>" + Environment.NewLine);
				text.Append(Environment.NewLine + "The exact effect will be identified when you select the house member");
				return text;
			}

			public override string GetCategory(Entity context)
			{
				if (context is StarSystem)
				{
					return "Military";
				}

				return base.GetCategory(context);
			}

			public override void Do()
			{
				// The refund comes first because the real charge is made by the sub-action below;
				// if no vessel is chosen, the method returns with the cost already refunded.
				Cost.Refund(Actor);
				AdaptShipbuildingAssignment bestAssignment = Factory.ChooseVesselType(TargetSystem);
				if (bestAssignment == null)
					return;
				// The sub-action's cost is paid explicitly before its Do runs.
				var subAction = new AssignmentPlayerAction(Game, bestAssignment);
				subAction.Cost.Pay(subAction.Actor);
				subAction.Do();
			}
		}

		class AdaptShipbuildingAssigneeAction : AssigneePlayerActionOnSystem<AdaptShipbuildingAssignmentFactory>
		{
			public AdaptShipbuildingAssigneeAction(Game game,
				AdaptShipbuildingAssignmentFactory factory, Character assignee)
				: base(game, factory, assignee)
			{

			}

			protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
			{
				// Each call opens a new decision event, so the player is asked for a vessel every
				// time this assignee action targets a system.
				return Factory.ChooseVesselType(targetSystem);
			}

			protected override void AppendInfo(StarSystem targetSystem, LazyText text)
			{
				// Adds no system-specific information.
				return;
			}
		}

		/// <summary>
		/// Builds one candidate assignment per vessel type and offers only the valid ones as
		/// choices in a decision event located at the system. It returns the assignment whose
		/// choice action ran, or null if no choice had run when CloseAsDecision returned.
		/// </summary>
		public AdaptShipbuildingAssignment ChooseVesselType(StarSystem targetSystem)
		{
			AdaptShipbuildingAssignment selectedAssignment = null;
			var houseAssg = Game.PlayerHouse.Get<HouseAssignment>();

			using (PooledList<AdaptShipbuildingAssignment> tempAssignmentList = PooledList<AdaptShipbuildingAssignment>.Get(MilitaryDom.NumVesselType))
			{
				// The update stays open while choices are added and is then closed as the decision
				// below.
				EventUpdate eventUpdate = Game.Events.OpenUpdate("Military.AdaptShipbuilding.SelectVesselDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				eventUpdate.SetLocation(targetSystem, "StarSystem");
				Decision decision = new Decision(Game.PlayerCharacter, null, null);

				for (int vesselType = 0; vesselType < MilitaryDom.NumVesselType; ++vesselType)
				{
					Vessel chosenVesselType = (Vessel)vesselType;
					AdaptShipbuildingAssignment assignment = AdaptShipbuildingAssignment.Get(Game, this, Game.PlayerHouse, targetSystem, chosenVesselType);
					// Invalid vessel types are left out; if none is valid, the decision has no
					// choices and the method returns null.
					if (assignment.IsValid(null) == VisibleValidity.Valid)
					{
						// Each closure captures its own loop-local assignment, so running a choice
						// sets selectedAssignment to that exact instance; VesselName, VesselType
						// and Matchup all come from the same vessel index.
						decision.AddChoice(new DecisionChoice(
							Game, "Military.AdaptShipbuilding.SelectVesselChoice",
							new Action(() => { selectedAssignment = assignment; }),
							new DecisionChoice.Config
							{
								ParameterDictionary = new Dictionary<string, object>() {
									{"StarSystem", targetSystem},
									{"VesselName", MilitaryDom.VesselElementList[vesselType].Text},
									{"VesselType",MilitaryDom.VesselElementList[vesselType]},
									{"Matchup", MilitaryDom.VesselHelpTextList[vesselType]} }
							}
						));
					}
				}

				Game.Events.CloseAsDecision(eventUpdate, decision, false);

				for (int i = 0; i < tempAssignmentList.Count; ++i)
					if (tempAssignmentList[i] != selectedAssignment)
						tempAssignmentList[i].Dispose();
			}
			// Do in the player action returns early when this is null.
			return selectedAssignment;
		}




	}
}
