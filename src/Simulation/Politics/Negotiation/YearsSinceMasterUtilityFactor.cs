/*
 * Provides a utility penalty against becoming a subject of a given former master again, fading as
 * years pass since that master held the role.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    class YearsSinceMasterUtilityFactor : UtilityFactor
    {
        /// <summary>
        /// Set by AddTo and read by both the name and the value. A later AddTo on the same instance
        /// replaces it for every earlier use.
        /// </summary>
        Character Master;

        public YearsSinceMasterUtilityFactor(Game game)
            : base(game)
        {
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            text.Append("Reluctance to be subject of ", Master, " again");
        }

        public override float GetValue(Character character)
        {
            int yearsSinceMaster = (int)character.Get<CharacterMasterHistory>().GetYearsSinceMasterWas(Master);

            // Whole years from 0 to 2 are mapped onto −250..0 and clamped. For example, 1 year
            // gives −125, and 2 or more years give 0.
            return ExtraMath.LinearMapClamp(yearsSinceMaster, 0f, 2f, -250f, 0f);
        }

        public void AddTo(IList<IUtilityFactor> factorList, Character master)
        {
            Master = master;

            factorList.Add(this);
        }
    }
}
