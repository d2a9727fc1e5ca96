/*
 * Defines AltruisimTraitGroup, which pairs Kind with Cruel, and the Kind trait itself. Kind passes
 * a larger set of base arguments than the aggression traits do: a halved frequency, similarity
 * approvals and its opposed type. It refuses entities that are Vengeful. Like the other traits, it
 * adds role skill bonuses on AddBonus and removes them by trait type and role on OnRemove.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    using System.Reflection;

    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Roles;
    using Telmetra.StarDynasties.Engine.Simulation.Roles;
    using Telmetra.StarDynasties.Engine.Text;

    internal class AltruisimTraitGroup : TraitGroup
    {
        #region Constructors and Destructors

        public AltruisimTraitGroup()
            : base(new Kind(), new Cruel())
        {
        }

        #endregion
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class Kind : Trait
    {
        #region Constructors and Destructors

        /// <summary>
        /// Frequency is half of StandardTraitFrequency. The final argument is the standard
        /// similarity approval negated, so it carries the opposite sign of the earlier similarity
        /// argument.
        /// </summary>
        public Kind()
            : base(
                "Kind", 
                new SimpleImageRef("traitkind", TraitDom.StandardPositiveColor), 
                TraitDom.StandardTraitFrequency * 0.5, 
                TraitDom.StandardGeneralApprovalPositive, 
                TraitDom.StandardSimilarityApproval, 
                typeof(Cruel), 
                TraitDom.StandardSimilarityApproval * -1)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false whenever the entity's EntityTraits reports Vengeful, so Kind and Vengeful
        /// fail this check together.
        /// </summary>
        public override bool AdditionalValidation(Entity entity)
        {
            return !entity.Get<EntityTraits>().Is<Vengeful>();
        }

        /// <summary>
        /// Removes exactly the three roles that AddBonus grants: Military, Security and Diplomacy.
        /// </summary>
        public override void OnRemove(Entity entity)
        {
            entity.Get<CharacterRoles>().RemoveSkillBonus(
                b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType()
                         && (b as TraitSkillBonus).Role == HouseRole.Military);
            entity.Get<CharacterRoles>().RemoveSkillBonus(
                b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType()
                         && (b as TraitSkillBonus).Role == HouseRole.Security);
            entity.Get<CharacterRoles>().RemoveSkillBonus(
                b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType()
                         && (b as TraitSkillBonus).Role == HouseRole.Diplomacy);
        }

        /// <summary>
        /// Net effect: Diplomacy +10, Military -10, Security -10, each labelled "Is Kind".
        /// </summary>
        protected override void AddBonus(Character character)
        {
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Diplomacy, false, 10, "Is Kind"));
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Military, false, -10, "Is Kind"));
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Security, false, -10, "Is Kind"));
        }

        #endregion
    }
}
