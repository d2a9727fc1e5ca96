/*
 * Vengeful and Forgiving are an opposed trait pair in one group. Their skill bonuses are added and
 * removed by trait type and role, as with the other core traits. Each also overrides
 * AdditionalValidation to return false for characters holding a trait from another group: Vengeful
 * for Kind characters and Forgiving for Cruel ones. Vengeful grants +10 Military and -10
 * Diplomacy, while Forgiving grants +10 Diplomacy.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
	class SpiteTraitGroup : TraitGroup
	{
		public SpiteTraitGroup() : base
		(
			traits: new Trait[]
			{
				new Vengeful(),
				new Forgiving()
			})
		{
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Vengeful : Trait
	{
		public Vengeful() : base
		(
			name: "Vengeful",
			image: new SimpleImageRef("traitvengeful", TraitDom.StandardNegativeColor),
			approvalNone: TraitDom.StandardGeneralApprovalNegative,
			opposedTraitType: typeof (Forgiving)
		)
		{

		}

		public override bool AdditionalValidation(Entity entity)
		{
			// This reads EntityTraits without a null check, so the entity must carry that
			// component. For example, a character already marked Kind yields false here.
			return !entity.Get<EntityTraits>().Is<Kind>();
		}

		public override void OnRemove(Entity entity)
		{
			// The Military and Diplomacy removals mirror the two bonuses added in AddBonus.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Military, null);
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Military, false, 10, "Is Vengeful"));
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -10, "Is Vengeful"));
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Forgiving : Trait
	{
		public Forgiving() : base
		(
			name: "Forgiving",
			image: new SimpleImageRef("traitforgiving", TraitDom.StandardPositiveColor),
			approvalNone: TraitDom.StandardGeneralApprovalPositive,
			opposedTraitType: typeof(Vengeful)
			)
		{

		}

		public override bool AdditionalValidation(Entity entity)
		{
			// This has the same shape as Vengeful's check, with Cruel as the excluding trait.
			return !entity.Get<EntityTraits>().Is<Cruel>();
		}

		public override void OnRemove(Entity entity)
		{
			// Only Diplomacy is removed, matching the single bonus Forgiving adds.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 10, "Is Forgiving"));
		}
	}
}
