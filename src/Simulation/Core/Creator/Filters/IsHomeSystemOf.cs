/*
 * Passes a star system when it is the home system of the linked character.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsHomeSystemOf : FilterOnRelationship<StarSystem, Character>
    {
        public override bool PassesFilter(StarSystem starSystem)
        {
            return OtherLink.Get().GetHomeSystem() == starSystem;
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsHomeSystemOf", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
