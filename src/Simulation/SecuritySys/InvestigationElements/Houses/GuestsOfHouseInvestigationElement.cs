/*
 * Reveals characters hosted by a house, one per discovery, taken from HouseCore.HostedCharacters.
 * The three overrides scan that list in the same order for the first character who is not visible.
 * While visibility stays unchanged, the difficulty and the reveal concern the same guest. A
 * revealed guest is passed with the player character to EnsureAwarenessOf and appended to the
 * caller's list.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Houses {
    internal class GuestsOfHouseInvestigationElement : InvestigationElement<House> {


        public GuestsOfHouseInvestigationElement(Game game) : base(game) {}


        protected override bool CanBeDiscovered(House subject) {
            foreach (Character member in subject.Get<HouseCore>().HostedCharacters)
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    return true;
                }
            }

            return false;
        }

        protected override InvestigationDifficulty GetDifficulty(Character investigator, House subject) {

            // None if the investigator is aware of the undiscovered guest, otherwise Low
            foreach (Character member in subject.Get<HouseCore>().HostedCharacters)
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    // The difficulty depends on this guest alone: None when the investigator is
                    // already aware of them, Low otherwise.
                    return investigator.IsAwareOf(member) ? InvestigationDifficulty.None : InvestigationDifficulty.Low;
                }
            }

            return InvestigationDifficulty.None;
        }

        protected override EventUpdateChangeRecord Discover(House subject, IList<Character> appendInfoChars) {
            // un-conceals one undiscovered guest
            foreach (Character member in subject.Get<HouseCore>().HostedCharacters)
            {
                if (!VisibilityDom.IsVisible(member))
                {
                    VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, member);
                    appendInfoChars.Add(member);
                    return EventUpdateChangeRecord.Get(Game, "Security.Investigation.GuestOfHouseRecord", member, subject);
                }
            }

            // When no guest is hidden, including when the house hosts nobody, no record is
            // produced.
            return null;
        }
    }
}
