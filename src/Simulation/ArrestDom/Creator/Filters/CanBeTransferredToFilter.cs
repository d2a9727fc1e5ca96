/*
 * A relationship filter that pairs a character with a house chosen through OtherLink. It passes
 * when the character's CharacterArrest component agrees to a transfer to that house. It serves as
 * the rule check that DoArrestedCharacterTransferEffect leaves out.
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator.Filters
{
    internal class CanBeTransferredToFilter : FilterOnRelationship<Character, House>
    {
        public CanBeTransferredToFilter() : base((string)null)
        {
            HelpInfo = "Is this character under arrest, and can they be transferred as " +
                        "a prisoner to the target house?";
        }

        /// <summary>
        /// The house is read from the link on every call and passed on even if empty; only a
        /// missing CharacterArrest component makes the filter fail here.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            var house = OtherLink.Get();
            var characterArrest = character.Get<CharacterArrest>();

            return characterArrest != null && characterArrest.CanBeTransferredTo(house);
        }

        public override string GetDescriptionScript()
        {
            return "transferrable as a prisoner to " + OtherLink.GetDescriptionScript();
        }
    }
}
