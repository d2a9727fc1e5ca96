/*
 * Holds one house's projected strength and maximum projected strength as plain floats. All three
 * fields are read-only and set once in the constructor, so an instance never changes after
 * creation.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Military {
    internal class MilitaryProjection {
        public readonly House House;
        public readonly float ProjectedStrength;
        public readonly float MaxProjectedStrength;
        
        internal MilitaryProjection(House house, float projectedStrength, float maxProjectedStrength) {
            House = house;
            ProjectedStrength = projectedStrength;
            MaxProjectedStrength = maxProjectedStrength;
        }
    }
}
