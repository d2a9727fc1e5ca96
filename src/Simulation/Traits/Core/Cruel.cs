/*
 * Gives a character -20 Diplomacy and +10 Military and Security, each bonus tagged with this
 * trait's runtime type so OnRemove can strip exactly those three. The constructor passes the base
 * Trait its name, image reference, scaled approval constants and typeof(Kind), and
 * AdditionalValidation rejects entities that already hold Forgiving.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Cruel : Trait
    {
        /// <summary>
        /// Passes half of TraitDom.StandardTraitFrequency, and pairs typeof(Kind) with the negated
        /// standard similarity approval, the same pattern Intelligent uses with Stupid.
        /// </summary>
        public Cruel() :
            base(
                "Cruel",
                new SimpleImageRef("traitcruel", TraitDom.StandardNegativeColor),
                TraitDom.StandardTraitFrequency * 0.5,
                TraitDom.StandardGeneralApprovalNegative,
                TraitDom.StandardSimilarityApproval,
                typeof(Kind),
                TraitDom.StandardSimilarityApproval * -1)
        {
        }

        public override bool AdditionalValidation(Entity entity)
        {
            // Returns false once the entity's EntityTraits report Forgiving, so this check blocks
            // Cruel on such entities.
            return !entity.Get<EntityTraits>().Is<Forgiving>();
        }

        public override void OnRemove(Entity entity)
        {
            // Each filter matches TraitType == GetType() as well as Role, so bonuses other traits
            // placed on the same role are kept. The three roles here mirror the three that
            // AddBonus adds.
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Military);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Security);
            entity.Get<CharacterRoles>().RemoveSkillBonus(b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType() && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
        }

        protected override void AddBonus(Character character)
        {
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, -20, "Is Cruel"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Military, false, 10, "Is Cruel"));
            character.Get<CharacterRoles>().AddSkillBonus(new TraitSkillBonus(GetType(), HouseRole.Security, false, 10, "Is Cruel"));
        }
    }
}
