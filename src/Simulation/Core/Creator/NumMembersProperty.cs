/*
 * A numeric house property whose value is the number of living members. It passes bounds of 0 and
 * 200 to the base.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class NumMembersProperty : NumericProperty<House> {
        public NumMembersProperty() : base(0.0f, 200.0f) {}

        public override float GetValue(House house) {
            // Living members are counted with LINQ Count, which walks the whole sequence each
            // time.
            return house.LivingMemberList.Count();
        }

        public override string GetDescriptionScript() {
            return "members";
        }
    }
}
