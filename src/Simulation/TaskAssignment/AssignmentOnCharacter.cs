/*
 * Base for assignments aimed at a single character. It stores the target and adds validity rules
 * drawn from the flags of its AssignmentOnCharacterFactory. Once started, it follows the target
 * through events: death stops the task, a location change re-routes an assignee who is still
 * moving, and a house change stops the task if the new house breaks a membership flag. The same
 * flags drive IsValid, CanBeAssignee and IntegrityCheck, so changing a flag affects all three. The
 * target's security skill can lower effectiveness, and the target's state list shows the running
 * assignment.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{

	internal abstract class AssignmentOnCharacter : Assignment, IEntityEventSubscriber<CharacterLocationChangedEventArgs>
	{
		
		/// <summary>
		/// Most negative multiplier from target security. Skill 0 maps to 0 and skill 100 to -0.5,
		/// so a target with security 40 gives -0.2, shown as -20%.
		/// </summary>
		private const float OpposingPersonalScoreMaxModifier = -0.5f;

		[PersistableProperty]
		public Character TargetCharacter { get; private set; }

		/// <summary>
		/// The target of the assignment is important to its house.
		/// </summary>
		public override void AppendCharactersIndicatedImportant(IList<Character> characterList)
		{
			// The target counts among the characters this assignment marks as important to its
			// house.
			if (TargetCharacter != null)
				characterList.Add(TargetCharacter);
		}

		protected AssignmentOnCharacterFactory OnCharacterFactory
		{
			get
			{
				// This is null if the factory is not an AssignmentOnCharacterFactory.
				return this.Factory as AssignmentOnCharacterFactory;
			}
		}

		protected AssignmentOnCharacter()
		{
		}

		protected void InitializeAssignmentOnCharacter(Game game, string name, AssignmentOnCharacterFactory factory, House house, Character targetCharacter)
		{
			// The base initialization runs first, then the target is stored.
			base.InitializeAssignment(game, name, factory, house);
			this.TargetCharacter = targetCharacter;
		}

		protected override void OnRelease()
		{
			base.OnRelease();
			// The target is cleared after the base release, so a released assignment keeps no
			// reference to it.
			this.TargetCharacter = null;
		}

		/// <summary>
		/// Adds failures to the report for a target that breaks a membership flag, and for an
		/// assignee that is the target when the factory forbids that; the assignment itself is left
		/// untouched.
		/// </summary>
		public override void IntegrityCheck(Diagnostics.IntegrityReport report)
		{
			base.IntegrityCheck(report);
			if (this.OnCharacterFactory.CanOnlyTargetHouseMembers && this.TargetCharacter.House != base.House)
			{
                string[] failureParts = new string[8];
                failureParts[0] = "Assignment (";
                failureParts[1] = this.ToString();
                failureParts[2] = ") is tagged as CanOnlyTargetHouseMembers but the target character (";
                failureParts[3] = this.TargetCharacter?.ToString();
                failureParts[4] = ") is a member of ";
                failureParts[5] = this.TargetCharacter.House?.ToString();
                failureParts[6] = ", not ";
                failureParts[7] = base.House?.ToString();
				report.AddFailure(string.Concat(failureParts));
			}
			if (this.OnCharacterFactory.CanOnlyTargetNonHouseMembers && this.TargetCharacter.House == base.House)
			{
                string[] failureParts = new string[6];
                failureParts[0] = "Assignment (";
                failureParts[1] = this.ToString();
                failureParts[2] = ") is tagged as CanOnlyTargetNonHouseMembers but the target character (";
                failureParts[3] = this.TargetCharacter?.ToString();
                failureParts[4] = ") is a member of ";
                failureParts[5] = this.TargetCharacter.House?.ToString();
				report.AddFailure(string.Concat(failureParts));
			}
			if (!this.OnCharacterFactory.CanTargetBeAssignee && this.Assignee == this.TargetCharacter)
			{
                string[] failureParts = new string[5];
                failureParts[0] = "Assignment (";
                failureParts[1] = this.ToString();
                failureParts[2] = ") is NOT tagged as CanTargetBeAssignee but the assignee is the same as the target character (";
                failureParts[3] = this.TargetCharacter?.ToString();
                failureParts[4] = ")";
                report.AddFailure(string.Concat(failureParts));
			}
		}

		public override VisibleValidity IsValid(LazyText invalidReason)
		{
			// Base checks run first, and any result other than Valid is returned unchanged.
			VisibleValidity result = base.IsValid(invalidReason);
			if (result != VisibleValidity.Valid)
			{
				return result;
			}
			// The checks run in order and the first failure supplies the reason: dead target, then
			// house member, then non-member, then the assignee rules.
			if (!this.TargetCharacter.IsAlive())
			{
				if (invalidReason != null)
				{
					invalidReason.Append(this.TargetCharacter, " is dead");
				}
				return VisibleValidity.InvalidShow;
			}
			if (this.OnCharacterFactory.CanOnlyTargetHouseMembers && this.TargetCharacter.House != base.House)
			{
				if (invalidReason != null)
				{
					invalidReason.Append(this.TargetCharacter, " is not a member of ", base.House);
				}
				return VisibleValidity.InvalidShow;
			}
			if (this.OnCharacterFactory.CanOnlyTargetNonHouseMembers && this.TargetCharacter.House == base.House)
			{
				if (invalidReason != null)
				{
					invalidReason.Append(this.TargetCharacter, " is a member of ", base.House);
				}
				return VisibleValidity.InvalidShow;
			}
			// Without an assignee, a task whose target may not be its own assignee needs the house
			// to have some possible assignee for this target. With an assignee, that assignee only
			// has to differ from the target.
			if (this.Assignee == null)
			{
				if (!this.OnCharacterFactory.CanTargetBeAssignee && !base.Game.Domains.Get<AssignmentDom>().HasPossibleAssignees(base.House, this.TargetCharacter))
				{
					if (invalidReason != null)
					{
						invalidReason.Append(base.House, " has no members that could be assigned to this task");
					}
					return VisibleValidity.InvalidShow;
				}
			}
			else if (!this.OnCharacterFactory.CanTargetBeAssignee && this.Assignee == this.TargetCharacter)
			{
				if (invalidReason != null)
				{
					invalidReason.Append(this.Assignee, " cannot be assigned to this task");
				}
				return VisibleValidity.InvalidShow;
			}
			return VisibleValidity.Valid;
		}

		public override bool IsSameAssignment(Assignment other)
		{
			// Two assignments match only when the base comparison holds and both aim at the same
			// character.
			return base.IsSameAssignment(other) && (other as AssignmentOnCharacter).TargetCharacter == this.TargetCharacter;
		}

		public override void Populate(Dictionary<string, object> textDictionary)
		{
			base.Populate(textDictionary);
			// Exposes the target to text scripts under the key "TargetCharacter".
			textDictionary["TargetCharacter"] = this.TargetCharacter;
		}

		public override void AppendStatesOnTarget(Entity entity, WorldTime atTime, IList<IEntityState> stateList)
		{
			base.AppendStatesOnTarget(entity, atTime, stateList);
			// Only the target character gets this state, and only for the current time; a null
			// time counts as the current time.
			if (entity as Character == this.TargetCharacter && (atTime == null || atTime.IsTheSameAs(base.Game.Galaxy.CurrentTime)))
			{
				LazyText text = LazyText.Get();
				text.Append(this);
				text.Append(Environment.NewLine + "Assigned: ", this.Assignee);
				text.Append(Environment.NewLine + Environment.NewLine);
				if (!this.IsOngoing)
				{
					text.Append("In ~").AppendNeutral(this.CalculateTurnsLeft()).Append(" turns: ");
				}
				// Effectiveness for this text is computed with no character and an empty
				// tabulation.
				this.AppendEffectDescription(text, TextContext.Default, this.CalculateEffectiveness(null, ""));
				// The state uses the assignment's icon and links to the assignee's character view.
				stateList.Add(new SimpleEntityState(true, this.Icon, "Assignment", text, this.Game.ViewManager.GetView<CharacterView>(this.Assignee), 3000));
			}
		}

		public override Entity GetTargetEntity()
		{
			return this.TargetCharacter;
		}

		public override StarSystem GetTargetLocation()
		{
			// This follows the target, so the location changes whenever the target moves; the
			// location event handler below re-routes a moving assignee when that happens.
			return this.TargetCharacter.Location;
		}

		public override bool CanBeAssignee(Character character)
		{
			// Same rule as the overload below, without a reason text.
			return base.CanBeAssignee(character) && ((this.Factory as AssignmentOnCharacterFactory).CanTargetBeAssignee || character != this.TargetCharacter);
		}

		public override VisibleValidity CanBeAssignee(Character character, LazyText invalidReason)
		{
			VisibleValidity result = base.CanBeAssignee(character, invalidReason);
			if (result != VisibleValidity.Valid)
			{
				return result;
			}
			if (!(this.Factory as AssignmentOnCharacterFactory).CanTargetBeAssignee && character == this.TargetCharacter)
			{
				if (invalidReason != null)
				{
					invalidReason.Append(character, " is the target of this assignment");
				}
				return VisibleValidity.InvalidShow;
			}
			return VisibleValidity.Valid;
		}

		protected override void StopSpecific()
		{
			base.StopSpecific();
			// Unsubscribes from all three events, including the house event, which is subscribed
			// only when a membership flag is set.
			this.TargetCharacter.Get<CharacterDiedEvent>().UnsubscribeSafe(this);
			this.TargetCharacter.Get<CharacterLocationChangedEvent>().UnsubscribeSafe(this);
			this.TargetCharacter.Get<CharacterHouseChangedEvent>().UnsubscribeSafe(this);
		}

		protected override void SubscribeToEvents()
		{
			base.SubscribeToEvents();
			this.TargetCharacter.Get<CharacterDiedEvent>().Subscribe(this);
			this.TargetCharacter.Get<CharacterLocationChangedEvent>().Subscribe(this);
			// House changes matter only when the factory restricts membership, so only then is the
			// house event subscribed.
			if ((this.Factory as AssignmentOnCharacterFactory).CanOnlyTargetHouseMembers || (this.Factory as AssignmentOnCharacterFactory).CanOnlyTargetNonHouseMembers)
			{
				this.TargetCharacter.Get<CharacterHouseChangedEvent>().Subscribe(this);
			}
		}

		protected override void CalculateEffectivenessSpecific(Character character, LazyText working, string tabulation, out float multiplier, out float modifier)
		{
			// Both outputs start at zero, so a task without security opposition, or a target
			// without CharacterRoles, gets no change here.
			multiplier = 0f;
			modifier = 0f;
			if ((this.Factory as AssignmentOnCharacterFactory).IsOpposedByTargetSecurity)
			{
				CharacterRoles characterRoles = this.TargetCharacter.Get<CharacterRoles>();
				if (characterRoles != null)
				{
					multiplier = ExtraMath.LinearMapClamp(characterRoles.GetSkillLevel(HouseRole.Security), 0f, 100f, 0f, OpposingPersonalScoreMaxModifier);
					if (working != null)
					{
						// Adds a working line such as "-20% <target> Security Skill (40)".
						working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned(100f * multiplier, 0, "%").Append(" ", this.TargetCharacter, " Security Skill (").AppendColorCoded(characterRoles.GetSkillLevel(HouseRole.Security), 0).Append(")");
					}
				}
			}
		}

		public override void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
		{
			base.HandleEvent(entity, eventArgs);
			// Reacts only while Active and only to the target's own house change.
			if (base.State == Assignment.AssignmentState.Active && eventArgs.Character == this.TargetCharacter)
			{
				// Either flag broken by the new house stops the task; the return skips the second
				// check once the task has stopped.
				if ((this.Factory as AssignmentOnCharacterFactory).CanOnlyTargetHouseMembers && eventArgs.NewHouse != base.House)
				{
					this.Stop(false);
					return;
				}
				if ((this.Factory as AssignmentOnCharacterFactory).CanOnlyTargetNonHouseMembers && eventArgs.NewHouse == base.House)
				{
					this.Stop(false);
				}
			}
		}

		public override void HandleEvent(Entity entity, CharacterDiedEventArgs eventArgs)
		{
			base.HandleEvent(entity, eventArgs);
			if (base.State == Assignment.AssignmentState.Active && eventArgs.Character == this.TargetCharacter)
			{
				this.Stop(false);
			}
		}

		void IEntityEventSubscriber<CharacterLocationChangedEventArgs>.HandleEvent(Entity entity, CharacterLocationChangedEventArgs eventArgs)
		{
			// Only an assignee who is still moving is redirected toward the target's new location;
			// otherwise a move by the target is ignored here.
			if (this.AssigneeLocation == AssigneeLocation.Moving)
			{
				this.MoveToTarget();
			}
		}
	}
}
