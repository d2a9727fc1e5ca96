/*
 * An assignment that trains one character in one role skill. Each tick raises the character's base
 * skill by an amount scaled by effectiveness, and halves that gain once the base skill reaches 75.
 * The assignment is rejected for children and for skills already at the maximum. For the AI, its
 * utility favours low skill levels and either the house head or the council member who holds this
 * role. TargetRole is persisted alongside the base assignment state.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	class TrainAssignment : AssignmentOnCharacter
	{
        [PersistableField]
        private HouseRole TargetRole;

        #region Static Control

        /// <summary>
        /// The base assignment is initialized before TargetRole is set, and both must happen before
        /// IsValid or ticking is used.
        /// </summary>
        public static TrainAssignment Get(Game game, TrainAssignmentFactory factory, House house, Character targetCharacter, HouseRole targetRole)
        {
            var assignment = DisposablePooledObject.Get<TrainAssignment>(() => new TrainAssignment());
            assignment.InitializeAssignmentOnCharacter(game, "Roles.TrainAssignment", factory, house, targetCharacter);
            assignment.TargetRole = targetRole;
            return assignment;
        }

        private TrainAssignment()
        {
        }
        #endregion
        #region General

        public override string[] GetPlayerActionHierarchy()
		{
			return new[] { "House Management", "Training" };
		}

		/// <summary>
		/// Non-player characters are listed under "Subject"; the player character falls back to the
		/// base category.
		/// </summary>
		public override string GetPlayerActionCategory(DomainComponentModel.Entity context)
		{
			var character = context as Character;
			if (character != null && !character.IsPlayerCharacter())
				return "Subject";
			return base.GetPlayerActionCategory(context);
		}

		/// <summary>
		/// Base validity comes first, and any non-Valid base result is returned unchanged.
		/// invalidReason may be null, in which case no reason text is built.
		/// </summary>
		public override VisibleValidity IsValid(LazyText invalidReason)
		{
			var canTermResult = base.IsValid(invalidReason);
			if (canTermResult != VisibleValidity.Valid)
				return canTermResult;
			if (!TargetCharacter.IsAdult())
			{
				if (invalidReason != null)
					invalidReason.Append(TargetCharacter).Append(" is still a child");
				return VisibleValidity.InvalidShow;
			}
			else if (TargetCharacter.Get<CharacterRoles>().GetSkillLevel(TargetRole) >= CharacterRoles.MaxSkillLevel)
			{
				if (invalidReason != null)
					invalidReason.Append(TargetCharacter).Append("'s skill in " + TargetRole.ToString() + " is too high to train further");
				return VisibleValidity.InvalidShow;
			}
			return VisibleValidity.Valid;
		}

		#endregion
		#region Utility

		protected override TaskAssignment.IAssignmentUtility GetUtility()
		{
			return new TrainUtility(this);
		}

		private class TrainUtility : AssignmentUtility<TrainAssignment>
		{
			public TrainUtility(TrainAssignment assignment)
				: base(assignment)
			{
			}

			/// <summary>
			/// Utility starts from a mapping of the base skill level with breakpoints 0, 49.5 and
			/// 99. It is then adjusted by who the target is: the house head is scaled by the
			/// house's score for this role. A council member keeps the value only if they hold the
			/// seat for this role. Anyone else is halved, and further scaled when this is not their
			/// best role.
			/// </summary>
			protected override float GetUtilityAtMaxEffectiveness()
			{
				float utility = 0;
				var targetRoles = Assignment.TargetCharacter.Get<CharacterRoles>();
				var houseScores = Assignment.House.Get<HouseAreaScores>();
				// If the target lacks CharacterRoles or the house lacks HouseAreaScores, utility
				// stays 0.
				if (targetRoles != null && houseScores != null)
				{
					var skillLevel = targetRoles.GetBaseSkillLevel(Assignment.TargetRole);
					utility = ExtraMath.LinearMapClamp(skillLevel, 0, 49.5f, 99, 1f, 0.75f, 0);
					if (Assignment.TargetCharacter.IsHead())
						utility *= ExtraMath.LinearMapClamp(houseScores.GetRoleScore(Assignment.TargetRole), 0, 100, 250, 1, 0.5f, 0);
					else
					{
						// non-head character here
						var rolesDom = Assignment.Game.Domains.Get<RolesDom>();
						if (rolesDom.IsCouncilMember(Assignment.TargetCharacter))
						{
							// council member so counts only if this is their speciality
							if (rolesDom.GetCouncilMember(Assignment.House, Assignment.TargetRole) != Assignment.TargetCharacter)
								utility = 0;
						}
						else
						{
							// otherwise we can train but don't love a character for everything
							utility *= .5f;
							var bestRole = rolesDom.GetBestRoleForSkillset(Assignment.TargetCharacter);
							if (bestRole != Assignment.TargetRole)
                            {
								// The larger the gap between the character's best skill and this
								// one, the more this factor lowers utility.
								utility *= ExtraMath.LinearMapClamp(targetRoles.GetSkillLevel(bestRole) - skillLevel, 0, 99, 1, 0);
								utility *= ExtraMath.LinearMapClamp(houseScores.GetRoleScore(Assignment.TargetRole), 0, 100, 1, 0);
							}
                        }
					}
				}
				return utility;
			}
		}

		#endregion

		public override bool IsSameAssignment(Assignment other)
		{
			// The role comparison runs only when the base check passes, so training the same
			// character in two different roles counts as two distinct assignments.
			return base.IsSameAssignment(other) && (other as TrainAssignment).TargetRole == TargetRole;
		}

        #region Description

        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
		{
            text.AppendColorCodedSigned(CalculateBonus(atEffectiveness)).Append(" ", TargetCharacter, "'s skill in ", MemoryHelper.EnumToString(TargetRole), " per turn");
        }

		private float CalculateBonus(float atEffectiveness)
        {
			var currRoleLevel = TargetCharacter.Get<CharacterRoles>().GetBaseSkillLevel(TargetRole);
			// For example, at effectiveness 50 a base level of 60 gains 0.5 per turn, while a base
			// level of 80 gains 0.25.
			return atEffectiveness / (currRoleLevel >= 75 ? 200f : 100f);
		}

        #endregion

        #region Tick

        protected override bool PreTickSpecific()
        {
            var roles = TargetCharacter.Get<CharacterRoles>();
            // The gain is added to the base level each tick, using effectiveness computed with a
            // null context.
            roles.SetBaseSkillLevel(TargetRole, roles.GetBaseSkillLevel(TargetRole) + CalculateBonus(CalculateEffectiveness(null, "")), true);
            return true;
        }

        #endregion

        public override void Populate(Dictionary<string, object> textDictionary)
		{
			base.Populate(textDictionary);
			// Exposes the role to text scripts under "TargetRole".
			textDictionary["TargetRole"] = TargetRole;
		}
	}
}
