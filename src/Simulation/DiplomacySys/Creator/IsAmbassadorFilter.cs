/*
 * Story filter that lets a character through only when the IsAmbassador extension from the
 * diplomacy namespace reports true; its description reads "an ambassador".
 */
using Telmetra.StarDynasties.Engine.DiplomacySys;

namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator
{
    internal class IsAmbassadorFilter : Telmetra.StarDynasties.Engine.Creator.Story.Filter.Filter<Character>
    {
        /// <summary>
        /// Takes the answer straight from the extension, so the filter keeps no state and matches
        /// the extension's result at the moment it is called.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            return character.IsAmbassador();
        }
        public override string GetDescriptionScript()
        {
            return "an ambassador";
        }
        public IsAmbassadorFilter() : base(null, null) {}
    }
}
