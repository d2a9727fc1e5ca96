/*
 * A numeric faction property whose value is the number of systems the faction owns. It passes
 * bounds of 1 and 100 to the base.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class OwnedSystemsProperty : NumericProperty<Faction> {
        public OwnedSystemsProperty() : base(1.0f, 100.0f) {}

        public override float GetValue(Faction faction) {
            return faction.SystemList.Count;
        }

        public override string GetDescriptionScript() {
            return "systems";
        }
    }
}
