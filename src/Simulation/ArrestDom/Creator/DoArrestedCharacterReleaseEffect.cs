/*
 * A story effect that frees a linked prisoner through the ruler of their current location. It
 * returns without changes unless the character exists, is under arrest, and the ruler exists and
 * passes CanBeFreedBy. It then calls Free with the blamed character link's value. The description
 * reads "is freed" only when a character is linked.
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator
{
    internal class DoArrestedCharacterReleaseEffect : StoryNodeEffect
    {
        private readonly Link<Character> CharacterLink; 
        /// <summary>
        /// Its value is handed to Free; the help text says the freed character becomes grateful to
        /// this character.
        /// </summary>
        private readonly Link<Character> BlamedCharacterLink;

        public DoArrestedCharacterReleaseEffect() : base(null, null)
        {
            HelpInfo = "The given character is released by the ruler that is imprisoning them";

            AddFixedChild(CharacterLink = new Link<Character>((string)null, false));
            AddFixedChild(BlamedCharacterLink = new Link<Character>("Blamed Character",
                                                                    "The released character is grateful to the blamed character",
                                                                    true) );
        }

        /// <summary>
        /// Uses the ruler only for the permission check; the ruler is not what is passed to Free.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            var character = CharacterLink.Get();
            if(character == null)
                return;

            var characterArrest = character.Get<CharacterArrest>();
            if(characterArrest == null || !characterArrest.IsUnderArrest)
                return;

            var ruler = character.Location.GetCurrentRuler();
            if(ruler == null || !characterArrest.CanBeFreedBy(ruler))
                return;

            characterArrest.Free(BlamedCharacterLink.Get());
        }

        /// <summary>
        /// Null when no character is linked, so the effect has no description text until one is
        /// chosen.
        /// </summary>
        public override string GetDescriptionScript()
        {
            return CharacterLink.HasValue ?
                CharacterLink.GetDescriptionScript() + " is freed" :
                null;
        }
    }
}
