/*
 * An investigation element that reveals which House a subject character belongs to, with a fixed
 * Low difficulty, anchored at the House's home system.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Characters
{
    internal class HouseOfCharacterInvestigationElement : InvestigationElement<Character>
    {
        public HouseOfCharacterInvestigationElement(Game game) : base(game)
        {
        }

        protected override bool CanBeDiscovered(Character subject)
        {
            // Characters without a House are never candidates, which the other methods assume.
            return subject.House != null && !VisibilityDom.IsVisible(subject.House);
        }
        protected override InvestigationDifficulty GetDifficulty(Character investigator, Character subject)
        {
            return InvestigationDifficulty.Low;
        }
        protected override EventUpdateChangeRecord Discover(Character subject, IList<Character> appendInfoChars)
        {
            // Unlike the kin and relationship elements, this uses the one-argument form without
            // naming the player character.
            VisibilityDom.EnsureAwarenessOf(subject.House);
            return EventUpdateChangeRecord.Get(Game,
                                               "Security.Investigation.HouseOfCharacterRecord",
                                               subject,
                                               subject.House,
                                               null,
                                               null,
                                               null);
        }

        /// <summary>
        /// Dereferences House, so it expects a subject that has passed CanBeDiscovered.
        /// </summary>
        protected override StarSystem GetDiscoveryLocation(Character subject)
        {
            return subject.House.HomeSystem;
        }
    }
}
