/*
 * Configures the cover-up assignment type for the security role and produces candidate
 * CoverUpAssignments for AI houses, for the player, and for an assignee-first player action. Each
 * path walks the relevant character's CharacterSecrets list and asks the security domain's
 * CanBeCoveredUp about every secret. They differ in strictness: the AI list and the assignee's
 * choice list take only Valid secrets, while the player list keeps any secret not rated
 * InvalidHide.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class CoverUpAssignmentFactory : AssignmentFactory
	{
		private readonly SecurityDom SecurityDom;

		public CoverUpAssignmentFactory(Game game) : base(game, "Security.CoverUpAssignmentFactory", HouseRole.Security, typeof(CoverUpAssignment), "Security.CoverUpAssignmentFactory.AssigneeAction.Title")
		{
			StopsIfCurrentHeadChanges = true;
			IconID = "assignment_coverup";
			AdditionalStartCost = Cost.Money_Small;
			UpdateImageKey = "shadymeeting";
			TutorialLock = TutorialLock.SecretAssignments;

			SecurityDom = Game.Domains.Get<SecurityDom>();
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append("A secret of your choice will become progressively harder to discover by others");
		}

		/// <summary>
		/// AI candidates come only from the current head's secrets; a house without a head, or a
		/// head without a secrets component, adds nothing.
		/// </summary>
		public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
		{
			Character head = house.GetCurrentHead();
			if (head == null)
				return;
			CharacterSecrets characterSecrets = head.Get<CharacterSecrets>();
			if (characterSecrets == null)
				return;

			for (int i = 0; i < characterSecrets.SecretList.Count; i++)
			{
				if (SecurityDom.CoverUp.CanBeCoveredUp(characterSecrets.SecretList[i], null) == VisibleValidity.Valid)
					list.Add(CoverUpAssignment.Get(Game, this, house, characterSecrets.SecretList[i]));
			}
		}

		public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
		{
			// Entries are made only when the target is the player character, and they are created
			// for the player house.
			if (target == Game.PlayerCharacter)
			{
				CharacterSecrets characterSecrets = Game.PlayerCharacter.Get<CharacterSecrets>();
				if (characterSecrets == null)
					return;

				for (int i = 0; i < characterSecrets.SecretList.Count; i++)
				{
					if (SecurityDom.CoverUp.CanBeCoveredUp(characterSecrets.SecretList[i], null) != VisibleValidity.InvalidHide)
						list.Add(CoverUpAssignment.Get(Game, this, Game.PlayerHouse, characterSecrets.SecretList[i]));
				}
			}
		}

		public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
		{
			return new CoverUpAssigneeAction(Game, this, assignee);
		}

		private class CoverUpAssigneeAction : AssigneePlayerAction<CoverUpAssignmentFactory>
		{
			public CoverUpAssigneeAction(Game game, CoverUpAssignmentFactory factory, Character assignee) 
				: base(game, factory, assignee) { }

			/// <summary>
			/// chosenSecret stays null unless a choice's delegate runs before the return; if none
			/// does, CoverUpAssignment.Get receives a null secret.
			/// </summary>
			protected override Assignment GetAssignment()
			{
				Secret chosenSecret = null;
				var eventUpdate = Game.Events.OpenUpdate("Security.CoverUpAssignment.ChooseSecretDecisionUpdate");
				eventUpdate.SetLocation(Actor.Location);
				eventUpdate.AddRelatedCharacter(TargetCharacter, "TargetCharacter");
				var decision = new Decision(Actor, null);
				CharacterSecrets characterSecrets = Actor.Get<CharacterSecrets>();
				// The null check sits in the loop condition, so an actor without a secrets
				// component gets a decision with no choices instead of an exception.
				for (int i = 0; characterSecrets != null && i < characterSecrets.SecretList.Count; i++)
				{
					// Declared inside the loop body, so each choice's delegate captures its own
					// secret instead of a shared variable.
					Secret secret = characterSecrets.SecretList[i];
					if (Factory.SecurityDom.CoverUp.CanBeCoveredUp(secret, null) == VisibleValidity.Valid)
					{
						decision.AddChoice(new DecisionChoice(Game, "Security.CoverUpAssignment.ChooseSecretChoice",
							delegate() { chosenSecret = secret; },
							new DecisionChoice.Config { ParameterDictionary = new Dictionary<string, object> { { "Secret", secret } }}));
					}
				}
				Game.Events.CloseAsDecision(eventUpdate, decision);

				return CoverUpAssignment.Get(Game, Factory, Actor.House, chosenSecret);
			}
		}
	}
}
