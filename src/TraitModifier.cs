/*
 * Presents a Trait as a Modifier: the constructor copies its text, context object and image, while
 * SubText and the opposed token name are read from the trait on each access.
 */
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine
{
    internal class TraitModifier : Modifier
    {
        private readonly Trait Trait;

        public override LazyText SubText
        {
            get { return Trait.SubText; }
            // The setter discards assigned values, so SubText always comes from the wrapped trait.
            protected set { }
        }

        public TraitModifier(Trait trait)
        {
            Trait = trait;
            TokenName = Trait.Text;
            Text = Trait.Text;
            ContextObject = Trait.ContextObject;
            Image = Trait.Image;
        }

        public override string OpposedTokenName
        {
            get
            {
                // Yields null when the trait has no opposed trait.
                var trait = Trait.OpposedTrait;
                return trait != null ? trait.Text : null;
            }
        }

        public override bool HasAttribute(Character character)
        {
            // True when the character's EntityTraits reports holding this trait.
            return character.Get<EntityTraits>().Is(Trait);
        }
    }
}
