/*
 * Defines the opposed pair of traits Cowardly and Brave, plus AggressionTraitGroup, which hands
 * one instance of each to its TraitGroup base. Each trait names the other's type as the last
 * argument of its base constructor. AddBonus pushes TraitSkillBonus entries onto the character's
 * CharacterRoles component. OnRemove strips them again by matching both this trait's runtime type
 * and the role, so the two methods must cover the same roles.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    using System.Reflection;

    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Roles;
    using Telmetra.StarDynasties.Engine.Simulation.Roles;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.UI;

    internal class AggressionTraitGroup : TraitGroup
    {
        #region Constructors and Destructors

        public AggressionTraitGroup()
            : base(new Cowardly(), new Brave())
        {
        }

        #endregion
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class Cowardly : Trait
    {
        #region Constructors and Destructors

        /// <summary>
        /// Passes the negative colour and negative general approval, which puts Cowardly on the
        /// opposite side from Brave.
        /// </summary>
        public Cowardly()
            : base(
                "Cowardly", 
                new SimpleImageRef("traitcowardly", TraitDom.StandardNegativeColor), 
                TraitDom.StandardGeneralApprovalNegative, 
                typeof(Brave))
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// One removal per role that AddBonus touches. Matching on GetType() leaves bonuses owned
        /// by other traits alone. A role added in AddBonus without a matching call here would stay
        /// on the character after the trait is gone.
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
                         && (b as TraitSkillBonus).Role == HouseRole.Technology);
            entity.Get<CharacterRoles>().RemoveSkillBonus(
                b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType()
                         && (b as TraitSkillBonus).Role == HouseRole.Administration);
        }

        /// <summary>
        /// Net effect on the character: Military -20, Security -20, Technology +10, Administration
        /// +10, all labelled "Is Cowardly".
        /// </summary>
        protected override void AddBonus(Character character)
        {
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Military, false, -20, "Is Cowardly"));
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Security, false, -20, "Is Cowardly"));
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Technology, false, 10, "Is Cowardly"));
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Administration, false, 10, "Is Cowardly"));
        }

        #endregion
    }

    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class Brave : Trait
    {
        #region Constructors and Destructors

        public Brave()
            : base(
                "Brave", 
                new SimpleImageRef("traitaggressive", TraitDom.StandardPositiveColor), 
                TraitDom.StandardGeneralApprovalPositive, 
                typeof(Cowardly))
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Covers only Military and Security, the two roles that Brave's AddBonus grants.
        /// </summary>
        public override void OnRemove(Entity entity)
        {
            entity.Get<CharacterRoles>().RemoveSkillBonus(
                b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType()
                         && (b as TraitSkillBonus).Role == HouseRole.Military);
            entity.Get<CharacterRoles>().RemoveSkillBonus(
                b => b is TraitSkillBonus && (b as TraitSkillBonus).TraitType == GetType()
                         && (b as TraitSkillBonus).Role == HouseRole.Security);
        }

        /// <summary>
        /// Grants Military +20 and Security +10, labelled "Is Brave", with no penalties to offset
        /// them.
        /// </summary>
        protected override void AddBonus(Character character)
        {
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Military, false, 20, "Is Brave"));
            character.Get<CharacterRoles>().AddSkillBonus(
                new TraitSkillBonus(GetType(), HouseRole.Security, false, 10, "Is Brave"));
        }

        #endregion
    }
}
