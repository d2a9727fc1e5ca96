/*
 * Defines Loyal and Fickle, each naming the other's type, and groups them. Both change only
 * Diplomacy: Loyal adds +10 and Fickle -10, each bonus tagged with the trait's runtime type so
 * that trait's OnRemove strips only its own bonus.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    class LoyaltyTraitGroup : TraitGroup
    {
        public LoyaltyTraitGroup()
            : base(
                new Loyal(),
                new Fickle())
        {
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Loyal : Trait
    {
        /// <summary>
        /// Passes the general positive approval constant where Fickle passes the negative one; that
        /// is the only number here besides the type.
        /// </summary>
        public Loyal()
            : base(
                "Loyal",
                new SimpleImageRef("traitloyal", TraitDom.StandardPositiveColor),
                TraitDom.StandardGeneralApprovalPositive,
                typeof(Fickle))
        {
        }

        public override void OnRemove(Entity entity)
        {
            // Filters on both GetType() and Diplomacy, so a Fickle bonus on the same role is left
            // alone.
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
        }

        protected override void AddBonus(Character character)
        {
            // The role and trait type here must match the filter in OnRemove, or removing Loyal
            // leaves this +10 in place.
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 10, "Is Loyal"));
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Fickle : Trait
    {
        public Fickle()
            : base(
                "Fickle",
                new SimpleImageRef("traitfickle", TraitDom.StandardNegativeColor),
                TraitDom.StandardGeneralApprovalNegative,
                typeof(Loyal))
        {
        }

        public override void OnRemove(Entity entity)
        {
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
        }

        protected override void AddBonus(Character character)
        {
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -10, "Is Fickle"));
        }
    }
}
