/*
 * A pooled bodyguard assignment on a single character of the house, with no tick logic of its own
 * in this class. Its effect is described as a negative change to the effectiveness of
 * assassination attempts on the target, computed by CalculateBonus. Its AI utility rises when a
 * head with low general opinion protects themselves, or when another member with high approval and
 * kinship is the heir.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class ProtectAssignment : AssignmentOnCharacter
	{
		public static ProtectAssignment Get(Game game, ProtectAssignmentFactory factory, House house, Character targetCharacter)
		{
			var result = DisposablePooledObject.Get<ProtectAssignment>(() => new ProtectAssignment(), 128);

			result.InitializeAssignmentOnCharacter(game, "Security.ProtectAssignment", factory, house, targetCharacter);

			return result;
		}

		private ProtectAssignment() { }

		public override string[] GetPlayerActionHierarchy()
		{
			return new string[]{ "Intrigue", "Protection" };
		}

		public override string GetPlayerActionCategory(Entity context)
		{
			// Any non-player character context is grouped under "Subject"; the player character or
			// a non-character context falls back to the base category.
			if (context is Character && !((Character)context).IsPlayerCharacter())
				return "Subject";
			return base.GetPlayerActionCategory(context);
		}

		protected override IAssignmentUtility GetUtility()
		{
			return new ProtectUtility(this);
		}

		public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
		{
			// Inverse colour coding presents the negative value as favourable, since it lowers
			// attackers' effectiveness.
			text.AppendInverseColorCodedSigned(CalculateBonus(atEffectiveness), 0).Append(" Effectiveness of Assassinate ", TargetCharacter, " attempts");
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			// Shows the span from effectiveness 0 to 100, which is 0 to -50.
			text.AppendInverseColorCodedSigned(CalculateBonus(0), 0).Append(" to ").AppendInverseColorCodedSigned(CalculateBonus(100), 0).Append(" Effectiveness of Assassinate ", TargetCharacter, " attempts");
		}

		/// <summary>
		/// Halves and negates the effectiveness: 60 gives -30, and full effectiveness of 100 gives
		/// -50.
		/// </summary>
		public float CalculateBonus(float atEffectiveness)
		{
			return atEffectiveness * -.5f;
		}

		private class ProtectUtility : AssignmentUtility<ProtectAssignment>
		{
			public ProtectUtility(ProtectAssignment assignment) : base(assignment) { }

			protected override float GetUtilityAtMaxEffectiveness()
			{
				float effectivenessAtMaxEfficiency = 0;
				Character head = Assignment.House.GetCurrentHead();
				if (head == Assignment.TargetCharacter)
				{
					// Protecting the head: general opinion 0..1 maps to 1..0, so 0.3 gives 0.7.
					effectivenessAtMaxEfficiency = ExtraMath.LinearMapClamp(Assignment.Game.Domains.Get<OpinionDom>().GetGeneralOpinion(head), 0, 1, 1, 0);
				}
				else
				{
					RelationshipsDom relationshipsDom = Assignment.Game.Domains.Get<RelationshipsDom>();
					KinshipDom kinshipDom = Assignment.Game.Domains.Get<KinshipDom>();
					// Other members: approval plus kinship factor, clamped from 0.5..2 to 0..1, so
					// a sum of 1.25 gives 0.5.
					effectivenessAtMaxEfficiency = ExtraMath.LinearMapClamp(relationshipsDom.GetAdjApprovalTowards(head, Assignment.TargetCharacter) + kinshipDom.CalculateAdjKinshipFactor(head, Assignment.TargetCharacter), .5f, 2, 0, 1);
					RulingHouseInheritance inheritance = Assignment.House.Get<RulingHouseInheritance>();
					// Halved only when the house has an inheritance component and the target is
					// not its heir; a house without one keeps the full value.
					if (inheritance != null && inheritance.Heir != Assignment.TargetCharacter)
						effectivenessAtMaxEfficiency *= .5f;
				}
				return effectivenessAtMaxEfficiency;
			}
		}
	}
}
