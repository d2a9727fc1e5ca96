/*
 * Offers one assignment to the player as an action and, when it is taken, turns it into a decision
 * that lists the possible assignees. Do opens an event update and ranks the candidates by how
 * effective each would be. It adds one choice per candidate, whose callback sets the assignee and
 * hands off to AssignmentDom for the location step. The cancel choice and a failed location step
 * both dispose the assignment. Name, cost, hierarchy, category, validity and text parameters are
 * all read from the wrapped Assignment, and GetDescriptionBase is static so the same summary can
 * be built without an action instance.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
	internal class AssignmentPlayerAction : CharacterAction
	{
		/// <summary>
		/// Builds the summary shown before any member is picked. A header depends on IsOngoing, the
		/// effect description sits in an indented block, and a closing note says the exact figures
		/// come once a member is chosen. forceVisibility is passed on to AppendEffectDescription
		/// through the TextContext.
		/// </summary>
		public static LazyText GetDescriptionBase(Assignment assignment, bool forceVisibility)
		{
			var desc = LazyText.Get("Task a member of your house with this assignment. ");
			if (assignment.IsOngoing)
				desc.Append("While it is ongoing:");
			else
				desc.Append("When it is complete:");
			desc.Append(Environment.NewLine + Environment.NewLine, "<indent=4em>");
			assignment.AppendEffectDescription(desc, new TextContext(forceVisibility: forceVisibility));
			desc.Append("</indent>" + Environment.NewLine);
			desc.Append(Environment.NewLine + "The exact effect will be identified when you select the house member");
			return desc;
		}

		public override string Name { get { return Assignment.Name; } }
		/// <summary>
		/// Read afresh from Assignment.GetCost on every access, so it follows the assignment's
		/// current state rather than a value fixed at construction.
		/// </summary>
		public override Cost Cost { get { return Assignment.GetCost(); } }
		public override string HelpTopic { get { return "assignments"; } }

		private readonly AssignmentDom AssignmentDom;
		private readonly RolesDom RolesDom;
		private readonly Assignment Assignment;

		/// <summary>
		/// The actor is always the player character, whichever assignment is wrapped.
		/// </summary>
		public AssignmentPlayerAction(Game game, Assignment assignment) : base(game, game.PlayerCharacter)
		{
			Assignment = assignment;
			// Copies the assignment's tutorial lock so this action is gated exactly as the
			// assignment is.
			TutorialLock = Assignment.TutorialLock;
			AssignmentDom = Game.Domains.Get<AssignmentDom>();
			RolesDom = Game.Domains.Get<RolesDom>();
		}

		public override string[] GetHierarchy()
		{
			return Assignment.GetPlayerActionHierarchy();
		}

		public override string GetCategory(Entity context)
		{
			return Assignment.GetPlayerActionCategory(context);
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Assignment.IsValid(invalidReason);
		}

		public override LazyText GetDescription(bool forceVisibility)
		{
			return GetDescriptionBase(Assignment, forceVisibility);
		}

		public override void Do()
		{
			Cost.Refund(Actor);

			// Make initial decision
			var initialDecisionUpdate = Game.Events.OpenUpdate("Assignment.AssignCharacterDecisionUpdate", abstractionLevel: Evaluator.StoryAbstraction.TightDependent);
			initialDecisionUpdate.SetLocation(Assignment.GetTargetLocation());
			initialDecisionUpdate.SetParameter("Assignment", Assignment);
			Assignment.ExtendAssignDecisionUpdate(initialDecisionUpdate);
			var initialDecision = new Decision(Game.PlayerCharacter);
			// Cancel stays disabled until the assignment tutorial is complete, so before that the
			// player has to pick one of the assignee choices.
			initialDecision.AddChoice(new DecisionChoice(Game, "Assignment.CancelAssignmentChoice", Cancel, new DecisionChoice.Config
			                                                                                                {
				                                                                                                IsDisabled = !Game.TutorialStateManager.IsUnlocked(TutorialLock.AssignmentTutorialComplete)
			                                                                                                }));
			using (var candidates = AssignmentDom.GetPossibleAssignees(Assignment.House))
			using (var statuses = PooledList<float>.Get(candidates.Count))
			using (var turnsLeft = PooledList<float>.Get(candidates.Count))
			{
				for (int i = 0; i < candidates.Count; i++)
				{
					// Stores 100 minus effectiveness, so an ascending sort puts the most effective
					// candidates first; for example, members at 80 and 60 effectiveness get keys
					// 20 and 40.
					statuses.Add(100f - Assignment.CalculateEffectiveness(candidates[i], GetDefaultAtLocation(candidates[i])));
				}
				// Every later loop reads statuses[i] against candidates[i], so the two lists must
				// stay paired in the same order after this sort.
				Sorting.QuickSort(statuses, candidates);
				for (int i = 0; i < candidates.Count; i++)
				{
					// Turns are derived from effectiveness recovered from the key, so 100 - 20
					// gives 80 for the first member in the example.
					turnsLeft.Add(Assignment.CalculateTurnsLeft(100 - statuses[i]));
				}

				for (int i = 0; i < candidates.Count; i++)
				{
					var candidate = candidates[i];

					// Collects the text explaining why CanBeAssignee rejected this candidate; it
					// is only shown for the InvalidShow result.
					using (var reason = LazyText.Get())
					{
						var validity = Assignment.CanBeAssignee(candidates[i], reason);
						if (validity == VisibleValidity.Valid)
						{
							var candidateAssignment = candidate.Get<CharacterAssignment>();

							var dynamicDesc = LazyText.Get();
							// Called again with dynamicDesc so the breakdown of effectiveness is
							// written into the text; the returned figure is not needed because
							// statuses already holds it.
							Assignment.CalculateEffectiveness(candidate, GetDefaultAtLocation(candidates[i]), dynamicDesc);
							dynamicDesc.Append(Environment.NewLine);
							// Ongoing assignments show the effect at the candidate's
							// effectiveness, and timed ones show the estimated turns to completion
							// instead.
							if (Assignment.IsOngoing)
								dynamicDesc.Append(Environment.NewLine + "Effect at ").AppendNeutral((float)Math.Round(100 - statuses[i]), 1).Append(" effectiveness:" + Environment.NewLine);
							else
								dynamicDesc.Append(Environment.NewLine + "Completed in ~").AppendNeutral(turnsLeft[i], 0).Append(" turns:" + Environment.NewLine);
							Assignment.AppendEffectDescription(dynamicDesc, TextContext.Default, 100 - statuses[i]);

							// Free candidates and candidates already on another assignment get
							// different text keys, but both choices run the same callback.
							if (candidateAssignment.CurrentAssignment == null)
							{
								var choiceKey = Assignment.IsOngoing ? "Assignment.PickAssigneeChoice" : "Assignment.PickAssigneeChoice.Duration";
								// candidate is declared inside the loop body, so each closure
								// captures its own member rather than a shared loop variable.
								initialDecision.AddChoice(new DecisionChoice(Game, choiceKey, () =>
								                                                              {
									                                                              Assignment.SetAssignee(candidate);
									                                                              ChooseLocationAndDo();
								                                                              }
								                                                  , new DecisionChoice.Config
								                                                    {
																						RelatedCharacter = candidate,
									                                                    ParameterDictionary = new Dictionary<string, object>
									                                                                          {
																												{"Candidate", candidate},
									                                                                            {
										                                                                            "SkillName",
										                                                                            Assignment.RelatedSkill
										                                                                            },
																												{
										                                                                            "SkillLevel",
																													(int)Math.Round(candidate.Get<CharacterRoles>().GetSkillLevel(Assignment.RelatedSkill))
																												},
																												{
																													"Effectiveness",
																													(int)Math.Round(100 - statuses[i])
																												},
											                                                                {
												                                                                "DynamicDesc",
												                                                                dynamicDesc
											                                                                },
																												{
																													"TurnsLeft",
																													turnsLeft[i]
																												}
									                                                                          }
								                                                    }));
								continue;
							}
							// Adds OtherAssignment to the parameters so the choice text can name
							// the candidate's current assignment.
							var acKey = Assignment.IsOngoing ? "Assignment.PickAssigneeChoice.AlreadyAssigned" : "Assignment.PickAssigneeChoice.Duration.AlreadyAssigned";
							initialDecision.AddChoice(new DecisionChoice(Game, acKey, () =>
							                                                          {
								                                                          Assignment.SetAssignee(candidate);
								                                                          ChooseLocationAndDo();
							                                                          }
							                                                  , new DecisionChoice.Config
								                                                    {
																						RelatedCharacter = candidate,
									                                                    ParameterDictionary = new Dictionary<string, object>
									                                                                          {
																												{"Candidate", candidate},
									                                                                            {
									                                                                                "SkillName",
									                                                                                Assignment.RelatedSkill
									                                                                            },
																												{
									                                                                                "SkillLevel",
																													(int)Math.Round(candidate.Get<CharacterRoles>().GetSkillLevel(Assignment.RelatedSkill))
																												},
																												{
																													"Effectiveness",
																													(int)Math.Round(100 - statuses[i])
																												},
																												{
																													"OtherAssignment",
																													candidateAssignment.CurrentAssignment
																												},
											                                                                {
												                                                                "DynamicDesc",
												                                                                dynamicDesc
											                                                                },
																												{
																													"TurnsLeft",
																													turnsLeft[i]
																												}
									                                                                          }
								                                                    }));
							continue;
						}

						// Only InvalidShow produces a disabled entry with its reason; any other
						// non-valid result leaves the candidate out of the decision entirely.
						if (validity == VisibleValidity.InvalidShow)
							initialDecision.AddChoice(new DecisionChoice(Game, "Assignment.InvalidAssigneeChoice", config: new DecisionChoice.Config
							                                                                                                {
								                                                                                                IsDisabled = true,
																																RelatedCharacter = candidate,
								                                                                                                ParameterDictionary = new Dictionary<string, object>
								                                                                                                                      {
									                                                                                                                      {
										                                                                                                                      "InvalidReason",
										                                                                                                                      LazyText.Get(reason)
									                                                                                                                      }
								                                                                                                                      }
							                                                                                                }));
					}
				}
			}

			// Closing the update as a decision hands every choice built above to the player, and
			// from here on the work continues in the choice callbacks.
			Game.Events.CloseAsDecision(initialDecisionUpdate, initialDecision);
		}

		/// <summary>
		/// Disposing the assignment ends it, whether the player cancels here or the location step
		/// later fails.
		/// </summary>
		private void Cancel()
		{
			Assignment.Dispose();
		}

		/// <summary>
		/// Starts from the base parameters and lets the assignment add its own entries.
		/// </summary>
		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			var dict = base.GetTextParameterDictionary();
			Assignment.Populate(dict);
			return dict;
		}

		/// <summary>
		/// A false result from the location step, however it arises, disposes the assignment
		/// through Cancel.
		/// </summary>
		private void ChooseLocationAndDo()
		{
			if (!AssignmentDom.PlayerChooseLocationAndDo(Assignment))
				Cancel();
		}

		/// <summary>
		/// True when location does not matter, when the target is the player's home system, or when
		/// the character can move; for example, a location-sensitive task in another system for a
		/// member who cannot move gives false.
		/// </summary>
		bool GetDefaultAtLocation(Character character)
		{
			return !Assignment.IsLocationSensitive || (object)Assignment.GetTargetLocation() == (object)Game.PlayerHouse.HomeSystem || Assignment.CanMove(character);
		}
	}
}
