/*
 * Greedy and Satisfied form an opposed pair of character traits. Each names the other as its
 * opposite and carries the standard negative or positive general approval. When applied, each
 * trait adds TraitSkillBonus entries tagged with its own runtime type, and OnRemove strips them
 * again by matching that type and the role. Greedy gives +10 Administration and -10 Diplomacy,
 * while Satisfied gives -10 Administration.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Greedy: Trait
	{
		public Greedy() : base
		(
			name: "Greedy",
			image: new SimpleImageRef("traitgreedy", TraitDom.StandardNegativeColor),
			approvalNone: TraitDom.StandardGeneralApprovalNegative,
			opposedTraitType: typeof (Satisfied)
		)
		{

		}

		public override void OnRemove(Entity entity)
		{
			// The filter matches on GetType() and role, so only bonuses this trait added are
			// removed. Each removal here must mirror a role granted in AddBonus, or that bonus
			// stays behind after the trait goes.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Administration, null);
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Administration, false, 10, "Is Greedy"));
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -10, "Is Greedy"));
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Satisfied : Trait
	{
		public Satisfied() : base
		(
			name: "Satisfied",
			image: new SimpleImageRef("traitgenerous", TraitDom.StandardPositiveColor),
			approvalNone: TraitDom.StandardGeneralApprovalPositive,
			opposedTraitType: typeof (Greedy)
			)
		{

		}

		public override void OnRemove(Entity entity)
		{
			// Only Administration is removed, matching the single bonus Satisfied adds.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Administration, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Administration, false, -10, "Is Satisfied"));
		}
	}
	
}
