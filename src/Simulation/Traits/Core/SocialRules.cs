/*
 * RuleBreaker and Honorable are opposed traits in one group, with mirrored skill effects on the
 * same two roles. RuleBreaker gives +20 Security and -20 Diplomacy, and Honorable gives -20
 * Security and +20 Diplomacy. Adding a trait attaches TraitSkillBonus entries tagged with its
 * runtime type. OnRemove clears them by matching that type against each of the two roles, so the
 * role lists in AddBonus and OnRemove must stay in step.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
	class SocialRulesTraitGroup : TraitGroup
	{
		public SocialRulesTraitGroup() : base
		(
			traits: new Trait[]
			{
				new RuleBreaker(),
				new Honorable()
			})
		{
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class RuleBreaker : Trait
	{
		/// <summary>
		/// The internal name has no hyphen, while the bonus descriptions below write it as
		/// Rule-Breaker.
		/// </summary>
		public RuleBreaker() : base
		(
			name: "RuleBreaker",
			image: new SimpleImageRef("traitrulebreaker", TraitDom.StandardNegativeColor),
			approvalNone: TraitDom.StandardGeneralApprovalNegative,
			opposedTraitType: typeof (Honorable)
		)
		{

		}

		public override void OnRemove(Entity entity)
		{
			// Type matching keeps Honorable's bonuses intact, even though both traits touch
			// Security and Diplomacy.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Security, null);
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Security, false, 20, "Is Rule-Breaker"));
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -20, "Is Rule-Breaker"));
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Honorable : Trait
	{
		public Honorable() : base
		(
			name: "Honorable",
			image: new SimpleImageRef("traithonorable", TraitDom.StandardPositiveColor),
			approvalNone: TraitDom.StandardGeneralApprovalPositive,
			opposedTraitType: typeof(RuleBreaker)
			)
		{

		}

		public override void OnRemove(Entity entity)
		{
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Security, null);
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
		}

		protected override void AddBonus(Character character)
		{
			// These are the exact negation of RuleBreaker's values. On Diplomacy, for example,
			// Honorable gives +20 against RuleBreaker's -20, a 40-point gap between the two.
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Security, false, -20, "Is Honorable"));
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 20, "Is Honorable"));
		}
	}
	
}
