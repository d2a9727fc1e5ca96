/*
 * Base for claims held by one character. The claimant is persisted, reported as the controlling
 * character, and can be flagged as having exercised the claim. When the strength changes to
 * anything but None, one event is published to the claimant's own claims component and then to the
 * game-wide claims domain.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    internal abstract class CharacterClaim : Claim
    {
        /// <summary>
        /// Only MarkAsExercised sets this, and nothing here clears it, so once true it stays true.
        /// </summary>
        [PersistableProperty]
        public bool WasEverExercisedByClaimant { get; private set; }

        [PersistableProperty]
        public Character Claimant { get; private set; }

        public override Character ClaimantController {
            get { return Claimant; }
        }

        public CharacterClaim(Game game, Character claimant, ClaimStrength strength)
            : base(game, strength) {
            Claimant = claimant;
        }

        protected override void OnStrengthModified() {
            // A change down to None publishes nothing, so listeners only hear about claims that
            // still carry some strength.
            if (Strength == ClaimStrength.None) {
                return;
            }

            // The args are disposed when the using block ends, after both publishes have run.
            using (var eventArgs = CharacterClaimChangeEventArgs.Get(Claimant, this)) {
                Claimant.Get<CharacterClaims>().Publish(eventArgs);
                Game.Domains.Get<ClaimsDom>().CharacterClaimChangedEvent.Publish(eventArgs);
            }
        }

        public abstract void GiveCopy(Character targetCharacter, bool weakCopy);
        public abstract void AppendTo(LazyText text, ClaimStrength strength, TextContext context);

        internal void MarkAsExercised() {
            WasEverExercisedByClaimant = true;
        }
    }
}
