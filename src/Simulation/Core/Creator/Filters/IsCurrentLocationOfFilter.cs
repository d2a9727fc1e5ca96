/*
 * Passes a star system only when the linked character exists and its Location is that same system.
 * A null link fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsCurrentLocationOfFilter : FilterOnRelationship<StarSystem, Character>
    {
        public override bool PassesFilter(StarSystem starSystem)
        {
            var other = OtherLink.Get();
            return other != null && other.Location == starSystem;
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsCurrentLocationOf", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
