/*
 * Story effect that removes the linked secret from the game by calling RemoveThisSecret; it does
 * nothing when the link is empty.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Effects
{
    /// <summary>
    /// Forgets a secret
    /// </summary>
    internal class RemoveSecretEffect
        : StoryNodeEffect
    {
        /// <summary>
        /// Creates an empty RemoveSecretEffect
        /// </summary>
        public RemoveSecretEffect()
            : base(null, null)
        {
            HelpInfo = "The given secret is removed from the game";

            AddFixedChild(SecretLink = new Link<Engine.SecuritySys.Secret>());
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Engine.SecuritySys.Secret secret = SecretLink.Get();
            // An unset or unresolved link makes the effect do nothing.
            if (secret == null)
                return;

            secret.RemoveThisSecret();
        }

        public override string GetDescriptionScript()
        {
            // The summary is fixed text and does not depend on the link.
            return "A particular secret is forgotten";
        }

        private Link<Engine.SecuritySys.Secret> SecretLink;
    }
}
