/*
 * Adds to the base factory the settings shared by tasks aimed at a character: the membership
 * rules, whether the target's security opposes the task and whether the target may also be the
 * assignee. The nested action lets the player choose an assignee first. It then offers a decision
 * listing each distinct character that some candidate assignment could validly target with that
 * assignee, and passes the chosen character to the subclass to build the assignment.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
	
	internal abstract class AssignmentOnCharacterFactory : AssignmentFactory
	{
		
		public bool CanOnlyTargetHouseMembers { get; protected set; }

		public bool CanOnlyTargetNonHouseMembers { get; protected set; }

		public bool IsOpposedByTargetSecurity { get; protected set; }

		public bool CanTargetBeAssignee { get; protected set; }

		public AssignmentOnCharacterFactory(Game game, string name, HouseRole relatedSkill, Type assignmentType, string assignmentNameScriptKey) : base(game, name, relatedSkill, assignmentType, assignmentNameScriptKey)
		{
			// Character tasks are location-sensitive with a variable location, since the target
			// can move. The target may also be the assignee unless a subclass clears
			// CanTargetBeAssignee.
			base.IsLocationSensitive = true;
			base.IsVariableLocation = true;
			this.CanTargetBeAssignee = true;
		}

		protected abstract class AssigneePlayerActionOnCharacter<TFactory> : AssigneePlayerAction<TFactory> where TFactory : AssignmentOnCharacterFactory
		{
			protected abstract AssignmentOnCharacter GetAssignment(Character targetCharacter);

			public AssigneePlayerActionOnCharacter(Game game, TFactory factory, Character assignee) : base(game, factory, assignee)
			{
			}

			protected override Assignment GetAssignment()
			{
				Character chosenCharacter = null;
				// The update is placed at the actor's location and names the assignee as a related
				// character, at player-only importance.
				EventUpdate update = this.Game.Events.OpenUpdate("Assignment.ChooseTargetCharacterDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				update.SetLocation(base.Actor.Location, null);
				update.AddRelatedCharacter(base.TargetCharacter, MinimumImportance.PlayerOnly, null);
				Decision decision = new Decision(base.Actor, null, null);
				using (PooledList<Assignment> validAssignments = this.Factory.GetUnassignedValidPlayer())
				{
					// The set keeps each target only once, since several valid candidates can
					// share a target; the list keeps the order in which targets first appear, and
					// the choices follow that order.
					using (PooledHashSet<Character> alreadyAdded = PooledHashSet<Character>.Get())
					{
						using (PooledList<Character> validTargets = PooledList<Character>.Get(validAssignments.Count))
						{
							for (int i = 0; i < validAssignments.Count; i++)
							{
								// Each candidate is tested with the assignee set, the same test
								// GetValidityExt uses.
								validAssignments[i].SetAssignee(base.TargetCharacter);
								if (validAssignments[i].IsValid(null) == VisibleValidity.Valid)
								{
									Character targetCharacter = (validAssignments[i] as AssignmentOnCharacter).TargetCharacter;
									if (alreadyAdded.Add(targetCharacter))
									{
										validTargets.Add(targetCharacter);
									}
								}
							}
							for (int j = 0; j < validTargets.Count; j++)
							{
								// Copied into a local for each iteration, so each choice's
								// delegate captures its own character.
								Character character = validTargets[j];
								decision.AddChoice(new DecisionChoice(this.Game, "Assignment.ChooseTargetCharacterChoice", delegate()
								{
									chosenCharacter = character;
								}, new DecisionChoice.Config
								{
									RelatedCharacter = character,
									ParameterDictionary = new Dictionary<string, object>
									{
										{
											"Character",
											character
										}
									}
								}));
							}
						}
					}
				}
				this.Game.Events.CloseAsDecision(update, decision, false);
				// chosenCharacter is set only by a choice's delegate; if none has run by this
				// point, the subclass receives null.
				return this.GetAssignment(chosenCharacter);
			}
		}
	}
}
