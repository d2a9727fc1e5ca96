/*
 * Friendly and Reserved are an opposed pair within one trait group, each naming the other as its
 * opposite. The group passes no null frequency, so it takes the TraitGroup default. When added,
 * each trait grants TraitSkillBonus entries tagged with its own runtime type, and OnRemove removes
 * them by type and role. Friendly adds +20 Diplomacy, while Reserved adds +20 Technology and -20
 * Diplomacy.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
	class SocialInteractionTraitGroup : TraitGroup
	{
		public SocialInteractionTraitGroup() : base
		(
			
			traits: new Trait[]
			{
				new Friendly(),
				new Reserved()
			})
		{
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Friendly : Trait
	{
		public Friendly() : base
		(
			name: "Friendly",
			image: new SimpleImageRef("traitfriendly", TraitDom.StandardPositiveColor),
			approvalNone: TraitDom.StandardGeneralApprovalPositive,
			opposedTraitType: typeof(Reserved)
		)
		{

		}

		public override void OnRemove(Entity entity)
		{
			// Removal filters by this trait's type, so a Reserved-tagged Diplomacy bonus on the
			// same character is left alone.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 20, "Is Friendly"));
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Reserved : Trait
	{
		public Reserved() : base
		(
			name: "Reserved",
			image: new SimpleImageRef("traitreserved", TraitDom.StandardNegativeColor),
			approvalNone: TraitDom.StandardGeneralApprovalNegative,
			opposedTraitType: typeof(Friendly)
		)
		{

		}

		public override void OnRemove(Entity entity)
		{
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy, null);
			// There are two calls, one per role, to mirror the two bonuses granted in AddBonus.
			// Dropping either would leave a stale bonus when the trait is removed.
			entity.Get<Engine.Roles.CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Technology, null);
		}

		protected override void AddBonus(Character character)
		{
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Technology, false, 20, "Is Reserved"));
			character.Get<Engine.Roles.CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -20, "Is Reserved"));
		}
	}

}
