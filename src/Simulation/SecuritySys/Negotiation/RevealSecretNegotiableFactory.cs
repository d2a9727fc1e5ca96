/*
 * Offers the reveal-secret threat during negotiation. It never generates asks or responses, and it
 * is gated behind the secret-assignments tutorial lock.
 */
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Negotiation {
    class RevealSecretNegotiableFactory : NegotiableFactory {
        readonly SecurityDom SecurityDom;

        public RevealSecretNegotiableFactory(Game game) : base(game) {
            this.SecurityDom = this.Game.Domains.Get<SecurityDom>();
            this.GeneratesAsks = false;
            this.GeneratesResponses = false;
            this.GeneratesThreats = true;
            this.TutorialLock = RevisedTutorial.TutorialLock.SecretAssignments;
        }

        /// <summary>
        /// Adds one threat for each secret the actor knows in which the target is a perpetrator and
        /// that SecurityDom allows the actor to reveal. The negType argument is not checked here.
        /// </summary>
        public override void AppendNegotiables(Character actor, Character targetCharacter, NegotiableType negType, System.Collections.Generic.IList<Negotiable> negotiableList) {
            foreach(var secret in actor.Get<CharacterSecrets>().KnownSecretList) {
                if(secret.PerpetratorList.Contains(targetCharacter) && this.SecurityDom.CanRevealSecret(actor, secret)) {
                    negotiableList.Add(RevealSecretNegotiable.Get(this.Game, actor, targetCharacter, secret));
                }
            }
        }
    }
}
