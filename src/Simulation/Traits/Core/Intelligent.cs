/*
 * Defines two traits that shift all five house roles by the same amount, Intelligent by +5 and
 * Stupid by -5, and groups them. Each constructor names the other trait's type. AddBonus tags each
 * bonus with the trait's runtime type, and OnRemove strips bonuses by that type across the same
 * five roles. AddBonus and OnRemove must list the same roles, since a role added in one but not
 * removed in the other leaves a bonus behind.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    class IntelligenceTraitGroup : TraitGroup
    {
        /// <summary>
        /// Unlike the other groups in these files, passes 0.9f ahead of its two members; how that
        /// value is used is decided by the TraitGroup constructor.
        /// </summary>
        public IntelligenceTraitGroup()
            : base(
                0.9f,
                new Intelligent(),
                new Stupid())
        {
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Intelligent : Trait
    {
        /// <summary>
        /// Uses a fixed 0.05f instead of a multiple of TraitDom.StandardTraitFrequency as Cruel
        /// does, and passes typeof(Stupid) with the negated similarity approval.
        /// </summary>
        public Intelligent()
            : base(
                "Intelligent",
                new SimpleImageRef("traitintelligent", TraitDom.StandardPositiveColor),
                0.05f,
                TraitDom.StandardGeneralApprovalPositive,
                TraitDom.StandardSimilarityApproval,
                typeof(Stupid),
                TraitDom.StandardSimilarityApproval * -1)
        {
        }

        public override void OnRemove(Entity entity)
        {
            // The five removals match the five additions in AddBonus role for role, and matching
            // GetType() keeps other traits' bonuses on these roles in place.
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Administration);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Military);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Security);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Technology);
        }

        protected override void AddBonus(Character character)
        {
            // Worked example: a character with Intelligent gains 5 in each of Administration,
            // Military, Security, Diplomacy and Technology, 25 across all roles.
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Administration, false, 5, "Is Intelligent"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Military, false, 5, "Is Intelligent"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Security, false, 5, "Is Intelligent"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 5, "Is Intelligent"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Technology, false, 5, "Is Intelligent"));
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Stupid : Trait
    {
        /// <summary>
        /// Writes its numbers as literals instead of TraitDom constants: the same 0.05f as
        /// Intelligent, -0.05f, and 0f for both similarity values, with typeof(Intelligent) in the
        /// type slot.
        /// </summary>
        public Stupid()
            : base(
                "Stupid",
                new SimpleImageRef("traitstupid", TraitDom.StandardNegativeColor),
                0.05f,
                -0.05f,
                0f,
                typeof(Intelligent),
                0f)
        {
        }

        public override void OnRemove(Entity entity)
        {
            // Removal by GetType() means stripping Stupid cannot touch Intelligent's +5 bonuses,
            // even on the same roles.
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Administration);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Military);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Security);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Technology);
        }

        protected override void AddBonus(Character character)
        {
            // Each role gets -5, the exact opposite of Intelligent's +5 on the same role.
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Administration, false, -5, "Is Stupid"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Military, false, -5, "Is Stupid"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Security, false, -5, "Is Stupid"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -5, "Is Stupid"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Technology, false, -5, "Is Stupid"));
        }
    }
}
