/*
 * Groups Individualistic and Tribal, two traits with a neutral colour, each passing the other's
 * type and 0f to the base Trait and adding no skill bonuses or removal logic of its own.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    class KinshipTraitGroup : TraitGroup
    {
        public KinshipTraitGroup()
            : base(
                new Individualistic(),
                new Tribal())
        {
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Individualistic : Trait
    {
        /// <summary>
        /// Uses the base constructor that takes a name, an image reference, one number and one
        /// type; Tribal mirrors it with the types swapped.
        /// </summary>
        public Individualistic()
            : base(
                "Individualistic",
                new SimpleImageRef("traitindividualistic", TraitDom.StandardNeutralColor),
                0f,
                typeof (Tribal))
        {
        }
    }

    [Obfuscation(ApplyToMembers = false, Exclude = true)]
    class Tribal : Trait
    {
        public Tribal()
            : base(
                "Tribal",
                new SimpleImageRef("traittribal", TraitDom.StandardNeutralColor),
                0f,
                typeof(Individualistic))
        {
        }
    }
}
