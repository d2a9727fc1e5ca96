/*
 * An investigation element that reveals the star system where a subject character is, with a fixed
 * High difficulty, while that system is not yet visible.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Characters
{
    internal class LocationOfCharacterInvestigationElement : InvestigationElement<Character>
    {
        public LocationOfCharacterInvestigationElement(Game game) : base(game)
        {
        }

        protected override bool CanBeDiscovered(Character subject)
        {
            return !VisibilityDom.IsVisible(subject.Location);
        }
        protected override InvestigationDifficulty GetDifficulty(Character investigator, Character subject)
        {
            return InvestigationDifficulty.High;
        }
        /// <summary>
        /// Awareness is granted for the subject's location at the time of the call; the record
        /// names the same system.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(Character subject, IList<Character> appendInfoChars)
        {
            VisibilityDom.EnsureAwarenessOf(subject.Location);
            return EventUpdateChangeRecord.Get(Game,
                                               "Security.Investigation.LocationOfCharacterRecord",
                                               subject,
                                               subject.Location,
                                               null,
                                               null,
                                               null);
        }
    }
}
