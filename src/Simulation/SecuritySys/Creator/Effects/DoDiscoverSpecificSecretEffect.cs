/*
 * Story effect in which one linked character becomes aware of one linked secret. Nothing happens
 * if either link is empty, if the secret is already revealed, or if the character already knows
 * it.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Effects
{
    /// <summary>
    /// The indicated character discovers a particular secret.  
    /// </summary>
    internal class DoDiscoverSpecificSecretEffect
        : StoryNodeEffect
    {
        /// <summary>
        /// Creates an empty DoDiscoverSpecificSecretEffect
        /// </summary>
        public DoDiscoverSpecificSecretEffect()
            : base(null, null)
        {
            HelpInfo = "The given character discovers the given unrevealed secret if they are not already aware of it";

            AddFixedChild(CharacterLink = new Link<Character>());
            AddFixedChild(SecretLink = new Link<Engine.SecuritySys.Secret>());
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character discoveringCharacter = CharacterLink.Get();
            if (discoveringCharacter == null)
                return;

            Engine.SecuritySys.Secret secret = SecretLink.Get();
            if (secret == null)
                return;

            // Revealed secrets are skipped, and so are secrets the character already knows, so
            // BecomeAware is never called twice for the same pair.
            if (!secret.IsRevealed && !secret.AwareCharacterList.Contains(discoveringCharacter))
                secret.BecomeAware(discoveringCharacter);
        }

        public override string GetDescriptionScript()
        {
            // Returns null unless both the character and the secret are set.
            if (CharacterLink.HasValue && SecretLink.HasValue)
                return CharacterLink.GetDescriptionScript() + " discovers a particular secret";
            return null;
        }

        private readonly Link<Character> CharacterLink;
        private readonly Link<Engine.SecuritySys.Secret> SecretLink;
    }
}
