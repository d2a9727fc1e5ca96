/*
 * A story filter that passes characters holding the trait chosen in its TraitSelector child; a
 * null character never passes. Its description is the selected trait type's Name.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Creator
{
    using Telmetra.StarDynasties.Engine.Creator;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

    internal class HasTraitFilter : ComplexFilter<Character>
    {
        #region Fields

        private readonly TraitSelector TraitSelector;

        #endregion

        #region Constructors and Destructors

        public HasTraitFilter()
            : base(null, null)
        {
            this.AddFixedChild(this.TraitSelector = new TraitSelector());
        }
        #endregion

        #region Methods

        /// <summary>
        /// The null check short-circuits before HasTrait reads the character's CharacterTraits
        /// component.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            return character != null && this.TraitSelector.HasTrait(character);
        }

        public override string GetDescriptionScript()
        {
            // Uses the Type.Name of the selected trait class, not the trait's display Text.
            return this.TraitSelector.GetSelectedTrait().Name;
        }

        #endregion
    }
}
