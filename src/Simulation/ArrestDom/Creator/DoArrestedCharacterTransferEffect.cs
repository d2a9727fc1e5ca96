/*
 * A story effect that moves a prisoner to another house by calling Transfer on the character's
 * CharacterArrest component. Do returns early if the character, the target house, or the component
 * is missing. It does not itself check that the character is under arrest or that
 * CanBeTransferredTo allows the move; CanBeTransferredToFilter makes that check for story
 * conditions. A description is produced only when both links are set.
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator
{
    internal class DoArrestedCharacterTransferEffect : StoryNodeEffect
    {
        private readonly Link<Character> CharacterLink;
        private readonly Link<House> TargetHouseLink;

        public DoArrestedCharacterTransferEffect() : base(null, null)
        {
            HelpInfo = "The given arrested character is transferred from the the house that is\r\n" +
                        "currently holding them prisoner to another one";

            AddFixedChild( CharacterLink = new Link<Character>((string)null, false));
            AddFixedChild( TargetHouseLink = new Link<House>("Target House", false) );
        }
        /// <summary>
        /// The guards cover only missing data; every other rule about the transfer is left to
        /// Transfer.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            var character = CharacterLink.Get();
            if(character == null)
                return;

            var targetHouse = TargetHouseLink.Get();
            if(targetHouse == null)
                return;

            var characterArrest = character.Get<CharacterArrest>();
            if(characterArrest == null)
                return;

            characterArrest.Transfer(targetHouse);
        }

        public override string GetDescriptionScript()
        {
            return CharacterLink.HasValue && TargetHouseLink.HasValue ? 
                CharacterLink.GetDescriptionScript() + " is transferred to " +
                TargetHouseLink.GetDescriptionScript() :
                null;
        }
    }
}
