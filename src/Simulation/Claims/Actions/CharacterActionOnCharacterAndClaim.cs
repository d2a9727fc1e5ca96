/*
 * Base for actions in which an actor targets another character on behalf of one claim. It adds a
 * persisted Claim to the target-character action and folds that claim into equality, hashing, the
 * subset test, text parameters and related characters, each on top of the base result.
 * ClaimAsAppendedText renders the claim as text at the galaxy's current time.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions {
    abstract class CharacterActionOnCharacterAndClaim : CharacterActionOnTargetCharacter {
        [PersistableProperty]
        public Claim Claim { get; private set; }
        protected string ClaimAsAppendedText {
            get {
                // The text builder is disposed when the using block ends, so its contents are
                // copied out with ToString before the block exits.
                using (var text = LazyText.Get()) {
                    this.Claim.AppendTo(text, new TextContext(true, Game.Galaxy.CurrentTime));
                    return text.ToString();
                }
            }
        }

        public CharacterActionOnCharacterAndClaim(Game game, Character actor, Character targetCharacter, Claim claim)
            : base(game, actor, targetCharacter) {
            this.Claim = claim;
        }

        public override bool Equals(object obj) {
            // Two actions are equal only when the base parts match and both hold the same claim,
            // compared with ==.
            if (base.Equals(obj)) {
                CharacterActionOnCharacterAndClaim otherAction = obj as CharacterActionOnCharacterAndClaim;
                return otherAction != null && this.Claim == otherAction.Claim;
            }
            return false;
        }
        public override int GetHashCode() {
            int hash = base.GetHashCode();
            if (Claim != null) {
                // A null claim leaves the base hash unchanged. Equal actions share a claim, so
                // their hashes still match.
                hash = hash * 23 + Claim.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction) {
            if (base.IsSubsetOf(otherAction)) {
                CharacterActionOnCharacterAndClaim otherClaimAction = otherAction as CharacterActionOnCharacterAndClaim;
                // A null claim works as a wildcard: the action is a subset of any action the base
                // accepts, even one with no claim at all.
                return this.Claim == null || (otherClaimAction != null && this.Claim == otherClaimAction.Claim);
            }
            return false;
        }

        protected override Dictionary<string, object> GetTextParameterDictionary() {
            var dict = base.GetTextParameterDictionary();
            dict["Claim"] = this.Claim;
            // Exposes the claim's parties to text templates under fixed keys, so renaming a key
            // breaks every template that uses it.
            dict["ClaimingEntity"] = this.Claim.ClaimingEntity;
            dict["ClaimedEntity"] = this.Claim.ClaimedEntity;
            dict["ClaimantController"] = this.Claim.ClaimantController;
            dict["ClaimExerciser"] = this.Claim.CurrentExerciser;

            return dict;
        }


        public override IEnumerable<Character> GetRelatedCharacters() {
            // The base result is cast to List and the claimant controller is appended to it. The
            // controller is skipped when it is the actor.
            var toReturn = (List<Character>)base.GetRelatedCharacters();
            if (Claim.ClaimantController != Actor) {
                toReturn.Add(Claim.ClaimantController);
            }
            return toReturn;
        }
    }
}
