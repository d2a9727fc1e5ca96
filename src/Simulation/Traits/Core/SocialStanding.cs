/*
 * Proud and Humble are opposed traits in one group that affect only Diplomacy. Proud adds -10 and
 * Humble adds +10, each through a TraitSkillBonus tagged with the trait's runtime type. OnRemove
 * removes that single bonus by matching type and role.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
	class SocialStandingTraitGroup : TraitGroup
	{
		public SocialStandingTraitGroup() : base
		(
			traits: new Trait[]
			{
				new Proud(),
				new Humble()
			})
		{
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Proud : Trait
	{
		public Proud() : base
		(
			name: "Proud",
			image: new SimpleImageRef("traitproud", TraitDom.StandardNegativeColor),
			approvalNone: TraitDom.StandardGeneralApprovalNegative,
			opposedTraitType: typeof (Humble)
		)
		{

		}

		public override void OnRemove(Entity entity)
		{
			// Matching on GetType() means removing Proud leaves any Humble-tagged Diplomacy bonus
			// in place.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);			
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -10, "Is Proud"));
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Humble : Trait
	{
		public Humble() : base
		(
			name: "Humble",
			image: new SimpleImageRef("traithumble", TraitDom.StandardPositiveColor),
			approvalNone: TraitDom.StandardGeneralApprovalPositive,
			opposedTraitType: typeof(Proud)
			)
		{

		}

		public override void OnRemove(Entity entity)
		{
			// The role here must match the one used in AddBonus, or the +10 would stay after
			// removal.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 10, "Is Humble"));
		}
	}
}
