/*
 * Pairs Dull and Charming in one group and gives each trait role skill bonuses: Dull adds +10
 * Administration, +10 Technology and -10 Diplomacy, and Charming adds +10 Diplomacy and +10
 * Security. Each bonus is tagged with the trait's runtime type, and each OnRemove strips bonuses
 * by that type and role. A change to the roles in AddBonus therefore needs the same change in
 * OnRemove, or a bonus stays behind after removal.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    /// <summary>
    /// Hands Dull and Charming to the base TraitGroup in this order, with no leading number, unlike
    /// IntelligenceTraitGroup.
    /// </summary>
    class AttractionTraitGroup : TraitGroup
    {
        public AttractionTraitGroup()
            : base(
                new Dull(),
                new Charming())
        {
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Dull : Trait
    {
        /// <summary>
        /// Uses the shorter base constructor; its similarity value is the negation of the one
        /// Charming passes, so the two traits sit at opposite signs.
        /// </summary>
        public Dull()
            : base(
                "Dull",
                new SimpleImageRef("traitdull", TraitDom.StandardNegativeColor),
                -1 * TraitDom.StandardSimilarityApproval,
                0f)
        {
        }

        public override void OnRemove(Entity entity)
        {
            // Matching on GetType() as well as Role means Charming's Diplomacy bonus survives when
            // Dull is removed.
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Administration);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Technology);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
        }

        protected override void AddBonus(Character character)
        {
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Administration, false, 10, "Is Dull")); 
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Technology, false, 10, "Is Dull"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -10, "Is Dull"));
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Charming : Trait
    {
        /// <summary>
        /// Passes the positive standard similarity approval and 0f, where Dull passes the negated
        /// value and 0f.
        /// </summary>
        public Charming()
            : base(
                "Charming",
                new SimpleImageRef("traitcharming", TraitDom.StandardPositiveColor),
                TraitDom.StandardSimilarityApproval,
                0f)
        {
        }

        public override void OnRemove(Entity entity)
        {
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Security);
        }

        protected override void AddBonus(Character character)
        {
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 10, "Is Charming"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Security, false, 10, "Is Charming"));
        }
    }
}
