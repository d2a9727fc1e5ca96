/*
 * A starting trait, scored -2, that removes every leading claim from the player character, from
 * all of their ancestors, and from all descendants of each ancestor.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    internal class IllegitimateStartingLeader : StartingTrait
    {
        public IllegitimateStartingLeader()
            : base("Claims.IllegitimateStartingLeader", score: -2, applyDelegate: null)
        {
        }

        public override void Apply(Game game)
        {
            // The ancestor list starts with capacity 10 and is released when the using block ends.
            using (var ancestors = PooledList<Character>.Get(10))
            {
                // The upward pass adds the player first, then recurses through Father before
                // Mother. For a player P with parents F and M, the list becomes [P, F, F's
                // ancestors..., M, M's ancestors...]. The downward pass then clears P's siblings,
                // cousins and P's own children too.
                RemoveLeadingClaimsUpwards(game.PlayerCharacter, ancestors);
                for (int i = 0; i < ancestors.Count; i++)
                {
                    RemoveLeadingClaimsDownwards(ancestors[i]);
                }
            }
        }

        void RemoveLeadingClaimsUpwards(Character character, IList<Character> ancestorList)
        {
            ancestorList.Add(character);
            var characterClaims = character.Get<CharacterClaims>();
            // The claims are iterated as a pooled copy, so each RemoveLeadingClaim call doesn't
            // change the sequence being walked.
            using (var leadingClaims = characterClaims.LeadingClaims.ToPooledList())
            {
                for (int i = 0; i < leadingClaims.Count; i++)
                {
                    characterClaims.RemoveLeadingClaim(leadingClaims[i]);
                }
            }
            if (character.Father != null)
                RemoveLeadingClaimsUpwards(character.Father, ancestorList);
            if (character.Mother != null)
                RemoveLeadingClaimsUpwards(character.Mother, ancestorList);
        }

        void RemoveLeadingClaimsDownwards(Character character)
        {
            var characterClaims = character.Get<CharacterClaims>();
            using (var leadingClaims = characterClaims.LeadingClaims.ToPooledList())
            {
                for (int i = 0; i < leadingClaims.Count; i++)
                {
                    characterClaims.RemoveLeadingClaim(leadingClaims[i]);
                }
            }
            // The recursion follows ChildList to every depth. A descendant reached from two
            // ancestors is processed twice, which only repeats an empty removal.
            for (int i = 0; i < character.ChildList.Count; i++)
            {
                RemoveLeadingClaimsDownwards(character.ChildList[i]);
            }
        }
    }
}
