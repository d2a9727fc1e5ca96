/*
 * Base for actions taken on a claim alone, with no target character. The persisted Claim joins the
 * base equality, hash and subset test, and it is offered to text as "Claim".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions {
    abstract class CharacterActionOnClaim : CharacterAction {
        [PersistableProperty]
        public Claim Claim { get; private set; }

        public CharacterActionOnClaim(Game game, Character actor, Claim claim)
            : base(game, actor) {
            this.Claim = claim;
        }

        public override bool Equals(object obj) {
            if (base.Equals(obj)) {
                CharacterActionOnClaim otherAction = obj as CharacterActionOnClaim;
                return otherAction != null && this.Claim == otherAction.Claim;
            }
            return false;
        }
        public override int GetHashCode() {
            int hash = base.GetHashCode();
            if (Claim != null) {
                // The hash is combined as hash times 23 plus the claim hash; with a null claim the
                // base hash is returned unchanged.
                hash = hash * 23 + Claim.GetHashCode();
            }
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction) {
            if (base.IsSubsetOf(otherAction)) {
                CharacterActionOnClaim otherCharacterActionOnClaim = otherAction as CharacterActionOnClaim;
                // A null claim matches any claim, so such an action is a subset of every action
                // the base accepts.
                return this.Claim == null || this.Claim == otherCharacterActionOnClaim.Claim;
            }
            return false;
        }

        protected override Dictionary<string, object> GetTextParameterDictionary() {
            var dict = base.GetTextParameterDictionary();
            dict["Claim"] = this.Claim;
            return dict;
        }


        public override IEnumerable<Character> GetRelatedCharacters() {
            // Unlike the base, only the claimant controller is returned, so the actor is not
            // listed.
            return new List<Character>() { Claim.ClaimantController };
        }
    }
}
