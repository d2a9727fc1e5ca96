/*
 * Groups Greedy and Satisfied into one TraitGroup, passing both in that order.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
    class MaterialGainTraitGroup : TraitGroup
    {
        public MaterialGainTraitGroup()
            : base(
                new Greedy(),
                new Satisfied())
        {
        }
    }
}
