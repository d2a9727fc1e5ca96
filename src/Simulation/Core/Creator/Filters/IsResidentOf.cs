/*
 * Passes a character whose GetHomeSystem() is the linked star system. It returns false when the
 * character or the linked system is null.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsResidentOf : FilterOnRelationship<Character, StarSystem>
    {
        public IsResidentOf() : base("Star System")
        {
            HelpInfo = "A character passes this filter if their house resides on the given system";
        }

        public override bool PassesFilter(Character character)
        {
            if (character != null)
            {
                var starSystem = OtherLink.Get();
                if (starSystem != null)
                {
                    return character.GetHomeSystem() == starSystem;
                }
            }
            return false;
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsResidentOf", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
