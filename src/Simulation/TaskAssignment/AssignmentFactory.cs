/*
 * Describes a kind of task apart from any one assignment. It holds the shared settings, such as
 * skill, duration, icon and extra start cost, and produces candidate assignments for the player
 * and for AI houses through abstract append methods. Derived factories set their protected
 * settings after this constructor has applied the defaults. Player actions wrap each candidate in
 * an AssignmentPlayerAction. The nested AssigneePlayerAction works the other way round: it starts
 * from a chosen assignee, tests the factory's candidates against that character, asks the subclass
 * for a concrete assignment and hands it to AssignmentDom so the player can pick a location.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
	
	/// <summary>
	/// A projection of an assignment - i.e. not tied to any particular assignment
	/// </summary>
	internal abstract class AssignmentFactory
	{
		public Type AssignmentType { get; private set; }

		public string AssignmentNameScriptKey { get; private set; }

		public readonly string Name;

		public readonly Game Game;

		public readonly HouseRole RelatedSkill;

		protected readonly CoreDom CoreDom;

		public string UpdateImageKey { get; protected set; }

		public TutorialLock TutorialLock { get; protected set; }

		public HouseType MinimumHouseType { get; protected set; }

		public bool IsLocationSensitive { get; protected set; }

		public bool IsVariableLocation { get; protected set; }

		public bool IsOpposedByTargetLocationSecurity { get; protected set; }

		public bool IsOngoing { get; protected set; }

		public bool TrackSunkDurationCost { get; protected set; }

		public float Duration { get; protected set; }

		public bool StopsIfCurrentHeadChanges { get; protected set; }

		public bool StopsIfHomeSystemChanges { get; protected set; }

		public IImage Icon { get; private set; }

		public Cost AdditionalStartCost { get; protected set; }

		/// <summary>
		/// Write-only: setting an icon ID rebuilds Icon tinted by RelatedSkill, so RelatedSkill
		/// must already hold its final value when this runs. Any role other than the four checked
		/// here falls through to the technology color.
		/// </summary>
		protected string IconID
		{
			set
			{
				RGBColor color;
				if (RelatedSkill == HouseRole.Administration)
				{
					color = ColorLibrary.AdminColor;
				}
				else if (RelatedSkill == HouseRole.Military)
				{
					color = ColorLibrary.MilitaryColor;
				}
				else if (RelatedSkill == HouseRole.Diplomacy)
				{
					color = ColorLibrary.DiplomacyColor;
				}
				else if (RelatedSkill == HouseRole.Security)
				{
					color = ColorLibrary.SecurityColor;
				}
				else
				{
					color = ColorLibrary.TechnologyColor;
				}
				this.Icon = new SimpleImageRef(value, color);
			}
		}
		
		public AssignmentFactory(Game game, string name, HouseRole relatedSkill, Type assignmentType, string assignmentNameScriptKey)
		{
			// Only game and name are checked; assignmentType and the script key may be null.
			if (game == null || string.IsNullOrEmpty(name))
			{
				throw new ArgumentException();
			}
			this.Game = game;
			this.Name = name;
			this.RelatedSkill = relatedSkill;
			this.AssignmentType = assignmentType;
			this.AssignmentNameScriptKey = assignmentNameScriptKey;
			// These are defaults that derived constructors may overwrite: ongoing, a duration of
			// 100, ruling houses only and no extra start cost.
			TutorialLock = TutorialLock.AllAssignments;
			MinimumHouseType = HouseType.Ruling;
			IsLocationSensitive = false;
			IsOngoing = true;
			Duration = 100f;
			// This runs the IconID setter, which reads RelatedSkill, so it must stay after
			// RelatedSkill is assigned.
			IconID = "icon_terrain_shipyard";
			AdditionalStartCost = Cost.Free;
			// CoreDom is fetched once here and kept for derived factories.
			CoreDom = this.Game.Domains.Get<CoreDom>();
		}

		// To be overridden as necessary:

		public virtual void AppendUnassignedValidPlayer(IList<Assignment> list)
		{
			// By default the player's valid candidates are the AI-filtered candidates for the
			// player house; subclasses override this to filter differently.
			this.AppendUnassignedFilteredAI(this.Game.PlayerHouse, list);
		}

		public virtual void AppendPlayerActions(Entity target, IList<ICharacterAction> list)
		{
			// Nothing is offered when there is no player house or it has no HouseAssignment
			// component.
			if (this.Game.PlayerHouse != null && this.Game.PlayerHouse.Get<HouseAssignment>() != null)
			{
				// The pooled list goes back to its pool on dispose, so only the wrapped actions
				// outlive this block.
				using (PooledList<Assignment> freeMe = PooledList<Assignment>.Get(100))
				{
					this.AppendUnassignedPlayer(target, freeMe);
					for (int i = 0; i < freeMe.Count; i++)
					{
						list.Add(new AssignmentPlayerAction(this.Game, freeMe[i]));
					}
				}
			}
		}

		// Utility:

		public PooledList<Assignment> GetUnassignedValidPlayer()
		{
			// The caller owns the returned pooled list and must dispose it, as the callers in this
			// document do with using.
			PooledList<Assignment> result = PooledList<Assignment>.Get(1024);
			this.AppendUnassignedValidPlayer(result);
			return result;
		}

		// To be implemented in all derived classes:

		public abstract void AppendUnassignedFilteredAI(House house, IList<Assignment> list);

		public abstract void AppendUnassignedPlayer(Entity target, IList<Assignment> list);

		public abstract ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee);

		public abstract void AppendEffectDescription(LazyText text, TextContext context);

		/// <summary>
		/// An action the player character performs on a chosen assignee character; subclasses
		/// supply the concrete assignment through GetAssignment.
		/// </summary>
		protected abstract class AssigneePlayerAction<TFactory> : CharacterActionOnTargetCharacter where TFactory : AssignmentFactory
		{
			protected readonly TFactory Factory;

			/// <summary>
			/// Caches the name for each factory name, so a factory named X gives the action name
			/// X.AssigneeAction without building the string again.
			/// </summary>
			private static CachedStringOperation GetName = new CachedStringOperation((string s) => s + ".AssigneeAction");

			protected abstract Assignment GetAssignment();

			public override string Name
			{
				get
				{
					return AssigneePlayerAction<TFactory>.GetName.Map(this.Factory.Name);
				}
			}

			public override Cost Cost
			{
				get
				{
					// The total is the domain's base start cost plus the factory's extra start
					// cost, which is free unless a derived factory sets it.
					return AssignmentDom.BaseInitialCost + this.Factory.AdditionalStartCost;
				}
			}

			public AssigneePlayerAction(Game game, TFactory factory, Character assignee) : base(game, game.PlayerCharacter, assignee)
			{
				this.Factory = factory;
				// Copies the factory's tutorial lock so the action is gated the same way as the
				// task it starts.
				base.TutorialLock = factory.TutorialLock;
			}

			public override string GetCategory(Entity context)
			{
				return "Assign Task";
			}

			public override LazyText GetDescription(bool forceVisibility)
			{
				LazyText text = LazyText.Get();
				if (this.Factory.IsOngoing)
				{
					text.Append("While this task it is ongoing:");
				}
				else
				{
					text.Append("When this task is complete:");
				}
				text.Append(Environment.NewLine + Environment.NewLine);
				this.Factory.AppendEffectDescription(text, new TextContext(forceVisibility, null));
				return text;
			}

			public override VisibleValidity GetValidityExt(LazyText invalidReason)
			{
				// The action is valid when at least one candidate becomes valid with the target as
				// assignee. Each candidate tried is left with that assignee set.
				using (PooledList<Assignment> validAssignments = this.Factory.GetUnassignedValidPlayer())
				{
					for (int i = 0; i < validAssignments.Count; i++)
					{
						validAssignments[i].SetAssignee(base.TargetCharacter);
						if (validAssignments[i].IsValid(null) == VisibleValidity.Valid)
						{
							return VisibleValidity.Valid;
						}
					}
					if (invalidReason != null)
					{
						invalidReason.Append("There are no valid possible tasks of this kind");
					}
					return VisibleValidity.InvalidShow;
				}
			}

			public override void Do()
			{
				this.Cost.Refund(this.Game.PlayerCharacter);
				Assignment assignment = this.GetAssignment();
				if (assignment != null)
				{
					assignment.SetAssignee(base.TargetCharacter);
					AssignmentDom assignmentDom = this.Game.Domains.Get<AssignmentDom>();
					// When the location step returns false, the assignment is disposed here.
					if (!assignmentDom.PlayerChooseLocationAndDo(assignment))
					{
						assignment.Dispose();
					}
				}
			}

			protected void AppendInfo<TAssignment>(TAssignment assignment, LazyText text) where TAssignment : Assignment
			{
				text.Append("Cost: ", assignment.GetCost());
				if (!assignment.GetCost().CanPay(base.Actor))
				{
					text.AppendNegative(" (Cannot pay cost)");
				}
				text.Append(Environment.NewLine);
				// Effectiveness is estimated as if the assignee were still moving, and that one
				// raw value drives both the turn estimate and the effect text.
				float effectivenessRaw = assignment.CalculateEffectiveness(base.TargetCharacter, AssigneeLocation.Moving);
				if (!assignment.IsOngoing)
				{
					// Only tasks that complete get a turn count; ongoing tasks describe their
					// effect without one.
					text.Append("In ~").AppendNeutral(assignment.CalculateTurnsLeft(effectivenessRaw)).Append(" turns: ");
				}
				assignment.AppendEffectDescription(text, TextContext.Default, effectivenessRaw);
				using (LazyText invalidReason = LazyText.Get())
				{
					// Only an InvalidShow result adds a reason here; other invalid results add
					// nothing to the text.
					if (assignment.IsValid(invalidReason) == VisibleValidity.InvalidShow)
					{
						text.AppendNegative(Environment.NewLine + Environment.NewLine + "Invalid: ").Append(invalidReason);
					}
				}
			}
		}
	}
}
