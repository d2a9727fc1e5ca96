/*
 * Story effect in which a linked character reveals a linked secret. OnRefsUpdated caches the
 * game's SecurityDom. Do returns early if either link is empty, then asks
 * SecurityDom.CanRevealSecret whether this character may reveal this secret. Only if it allows
 * this is the secret marked revealed by that character, so OnRefsUpdated must have run with a game
 * set before Do.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Effects
{
    /// <summary>
    /// The indicated character reveals a particular secret.  
    /// </summary>
    internal class DoRevealKnownSecretEffect
        : StoryNodeEffect
    {
        /// <summary>
        /// Creates an empty DoRevealKnownSecretEffect
        /// </summary>
        public DoRevealKnownSecretEffect()
            : base(null, null)
        {
            HelpInfo = "The given character reveals the given secret, if they are aware of it,\r\nand if the secret is revealable";

            AddFixedChild(CharacterLink = new Link<Character>("Character"));
            AddFixedChild(SecretLink = new Link<Engine.SecuritySys.Secret>());
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            // Stays null while there is no game.
            SecurityDom = this.Game == null ? null : this.Game.Domains.Get<Engine.SecuritySys.SecurityDom>();
        }


        public override void Do(EventUpdate update, Decision decision)
        {
            Character revealingCharacter = CharacterLink.Get();
            if (revealingCharacter == null)
                return;

            Engine.SecuritySys.Secret secret = SecretLink.Get();
            if (secret == null)
                return;

            // Whether the reveal is allowed is decided entirely by SecurityDom.CanRevealSecret.
            if (SecurityDom.CanRevealSecret(revealingCharacter, secret))
                secret.Revealed(revealingCharacter);
        }

        public override string GetDescriptionScript()
        {
            // Only the character link is checked, so the summary appears even when no secret is
            // set.
            if (CharacterLink.HasValue)
                return CharacterLink.GetDescriptionScript() + " reveals a particular secret";
            return null;
        }

        private readonly Link<Character> CharacterLink;
        private readonly Link<Engine.SecuritySys.Secret> SecretLink;
        private SecurityDom SecurityDom;
    }
}
