/*
 * Models a threat, made during negotiation, to reveal a secret about the target character. The
 * factory builds an instance through Get, and the negotiation system then asks it for utility
 * factors. It ends with either DoThreat, which reveals the secret, or Refused, which destroys the
 * actor's means to reveal it. Instances are pooled, so OnRelease must clear every reference set in
 * Get or Initialize.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Negotiation {
    class RevealSecretNegotiable : Simulation.Negotiation.Negotiable {

        /// <summary>
        /// Not persisted; Initialize looks it up again from the game's domains.
        /// </summary>
        EmotionDom EmotionDom;
        
        [PersistableField]
        Secret Secret;

        /// <summary>
        /// Takes an instance from the pool rather than allocating a new one, then sets it up as a
        /// Threat. The secret is set after InitializeNegotiable.
        /// </summary>
        public static RevealSecretNegotiable Get(Game game, Character actor, Character targetCharacter, Secret secret) {
            var negotiable = DisposablePooledObject.Get(() => new RevealSecretNegotiable(), 128);
            negotiable.InitializeNegotiable(game, "Politics.RevealSecretNegotiable", actor, targetCharacter, NegotiableType.Threat);
            negotiable.Secret = secret;
            return negotiable;
        }

        public override bool IsPublicThreat => false;

        protected RevealSecretNegotiable() {}

        public override void Initialize(Game game) {
            base.Initialize(game);
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
        }

        /// <summary>
        /// Clears the secret and domain references so a pooled instance does not keep them alive
        /// while it waits for reuse.
        /// </summary>
        protected override void OnRelease() {
            base.OnRelease();
            this.Secret = null;
            this.EmotionDom = null;
        }

        public override void AppendTo(LazyText text, TextContext context) {
            text.Append("reveal that ", this.Secret);
        }

        /// <summary>
        /// Adds factors only when the target character is the one weighing the threat. It adds one
        /// moral outcome per perpetrator, all sharing one atrocity index.
        /// </summary>
        protected override void AppendDoThreatFactors(IList<IUtilityFactor> factorList, Character character) {
            if(character == this.TargetCharacter) {
                using(var moralOutcomeList = PooledList<MoralActUtilityFactor.MaskedMoralOutcome>.Get(32)) {
                    // Severity is scaled by -4 and divided among the perpetrators, then clamped to
                    // at most -1. For example, severity 2 with 2 perpetrators gives -4, while
                    // severity 0 still gives -1.
                    var atrocityIndex = (int)System.Math.Min(-1, System.Math.Round(this.Secret.Severity * -4 / this.Secret.PerpetratorList.Count));
                    for(var i = 0; i < this.Secret.PerpetratorList.Count; i++) {
                        moralOutcomeList.Add(new MoralActUtilityFactor.MaskedMoralOutcome(this.TargetCharacter, this.Secret.PerpetratorList[i], atrocityIndex));
                    }
                    MoralityDom.MoralActUtilityFactor.AddTo(factorList, moralOutcomeList);
                }
            }
        }

        public override void DoThreat() {
            this.Secret.Revealed(this.Actor);
        }
        /// <summary>
        /// Records a hidden update in which the actor destroys the evidence. The secret is marked
        /// as one the actor cannot reveal, and the target gets an emotion tied to the event.
        /// </summary>
        public override void Refused() {
            var updateEvent = Game.Events.OpenUpdate("Security.DestroyedEvidenceUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
            updateEvent.SetLocation(this.Actor.Location);
            updateEvent.IsHidden = true;

            updateEvent.AddRelatedCharacter(this.Actor, "Actor");
            updateEvent.AddRelatedCharacter(this.TargetCharacter, "TargetCharacter");
            updateEvent.SetParameter("Secret", this.Secret);

            // Applied while the update is still open. The emotion below is attached to the open
            // event, which is only closed after it.
            this.Secret.TrackAsCannotReveal(this.Actor);

            this.EmotionDom.AddEventEmotion(updateEvent, "Security.DestroyedEvidenceEmotion", this.TargetCharacter, null, 1);

            this.Game.Events.CloseUpdate(updateEvent);
        }
    }
}
