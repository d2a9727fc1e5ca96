/*
 * Rates how effective a character is in an editor-selected role by scaling skill with happiness
 * and, if ticked, with approval of a head. The relationships domain is cached on refs update and
 * is only used when an override head is linked.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Properties
{
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context;
	using Telmetra.StarDynasties.Engine.Creator.Story.Property;
	using Telmetra.StarDynasties.Engine.Roles;
	using Telmetra.StarDynasties.Engine.Simulation.Emotion;

	// Returns a character's effectiveness in a role, clamped between 1 and 100
	internal class CharacterEffectivenessProperty : NumericProperty<Character> 
	{
		private readonly StoryEnumSelectionNode<HouseRole> RoleSelector;
		private readonly StoryBoolNode FactorInOpinionOfHead;
		private readonly Link<Character> OverrideHeadLink;
		private RelationshipsDom RelationshipsDom;

		public CharacterEffectivenessProperty()
		: base(null, null, -100f, 100f)
		{
			this.HelpInfo = "Returns an effectiveness value for the character (1-100), calculated somewhat \r\nsimilarly to task effectiveness, but without being tied to a specific task.";
			this.AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
			this.AddFixedChild(FactorInOpinionOfHead = new StoryBoolNode("Factor In Opinion Of Head", "If ticked, the effectiveness is modified by the opinion the character has of \r\nthe head of their house", true));
			this.AddFixedChild(OverrideHeadLink = new Link<Character>("Override As Head", "If selected, the effectiveness will be modified by the opinion the character \r\nhas of the override character, rather than the head", true));
		}

		protected override void OnRefsUpdated()
		{
			this.RelationshipsDom = (this.Game == null) ? null : this.Game.Domains.Get<RelationshipsDom>();
		}

		public override float GetValue(Character character)
		{
			float skillLerp = character.Get<CharacterRoles>().GetSkillLevel(RoleSelector.GetSelectedItem());
			float happinessLerp = character.Get<CharacterEmotion>().LastTickHappiness;
			// Positive happiness counts at a quarter and negative at a half, so unhappiness weighs
			// twice as much.
			happinessLerp *= happinessLerp > 0f ? 0.25f : 0.5f;
			float approvalLerp = 0f;
			// When unticked, approval stays 0 and only skill and happiness count.
			if (FactorInOpinionOfHead.IsChecked)
			{
				Character head = this.OverrideHeadLink.Get();
				// With no override, the character's stored approval of its own head is used; an
				// override equal to the character leaves approval at 0.
				if (head == null)
				{
					approvalLerp = character.Get<CharacterRoles>().ApprovalToHeadLastTick;
				}
				else if (head != character)
				{
					approvalLerp = this.RelationshipsDom.GetApprovalDirtyTowards(character, head);
				}
				approvalLerp *= approvalLerp > 0 ? 0.25f : 0.5f;
			}
			// Example: skill 60, happiness 0.8 scaled to 0.2 and approval -0.2 scaled to -0.1 give
			// 60 * 1.1 = 66; the result is then clamped to between 1 and 100.
			return System.Math.Max(1f, System.Math.Min(100f, skillLerp * (1f + happinessLerp + approvalLerp)));
		}

		public override string GetDescriptionScript()
		{
			return "effectiveness";
		}
	}
}
