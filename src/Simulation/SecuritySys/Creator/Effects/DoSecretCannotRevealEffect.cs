/*
 * Story effect that records, through the secret's TrackAsCannotReveal, that a given character can
 * no longer reveal a given secret.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Effects
{
    internal class DoSecretCannotRevealEffect : StoryNodeEffect
    {
        private readonly Link<Secret> SecretLink;
        private readonly Link<Character> CharacterLink;
        private readonly Link<Character> PleasedCharacterLink;
    
        public DoSecretCannotRevealEffect()
        {
            HelpInfo = "The given secret can no longer be revealed by the given character";
            
            // The secret and character links are declared as not allowed to be empty, and all
            // three links are added as fixed children in this order.
            SecretLink = new Link<Secret>(canBeEmpty: false);
            CharacterLink = new Link<Character>(canBeEmpty: false);
            PleasedCharacterLink = new Link<Character>("Pleased Character", "This character is pleased that the first character can no longer reveal", true);

            AddFixedChild(this.SecretLink);
            AddFixedChild(this.CharacterLink);
            AddFixedChild(this.PleasedCharacterLink);
        }

        /// <summary>
        /// Does nothing unless both the secret and the character resolve. The pleased character is
        /// not used: nothing in the secret records who is pleased.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
            var secret = SecretLink.Get();
          
            if (secret != null)
            {
                var character = CharacterLink.Get();

                if (character != null)
                {
                    secret.TrackAsCannotReveal(character);
                }    
            }
        }

        public override string GetDescriptionScript()
        {
            // Only the character link's script goes into the text, so the description reads the
            // same for any secret or pleased character.
            return Parameters.Format("Prediction.Effect.DoSecretCannotReveal", 
               "Character", CharacterLink.GetDescriptionScript());
        }
    }
}
