/*
 * Builds champion actions for the player character. Each public overload takes the claims the
 * player can champion from the claims domain's pressing component, keeps those tied to the given
 * character, faction or star system, and expands each one through the private GetActions(Claim).
 * The house overload instead returns GetDomainActions. The claims domain is fetched once in the
 * constructor. The overloads are lazy iterators, so the championable claims are read when the
 * result is enumerated, not when the method is called.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions {
    class ChampionPlayerActionFactory : PlayerActionFactory {
        readonly ClaimsDom ClaimsDom;

        public ChampionPlayerActionFactory(Game game)
            : base(game) {
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
        }

        public override IEnumerable<ICharacterAction> GetActions() {
            foreach (Claim claim in ClaimsDom.Pressing.GetChampionableClaims(Game.PlayerCharacter)) {
                foreach (var action in GetActions(claim)) {
                    yield return action;
                }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character) {
            // Keeps only claims whose claimant controller is the given character; other claims
            // give no actions here.
            foreach (Claim claim in ClaimsDom.Pressing.GetChampionableClaims(Game.PlayerCharacter).Where(c => c.ClaimantController == character)) {
                foreach (var action in GetActions(claim)) {
                    yield return action;
                }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(House house) {
            return GetDomainActions(house);
        }

        public override IEnumerable<ICharacterAction> GetActions(Faction faction) {
            foreach (Claim claim in ClaimsDom.Pressing.GetChampionableClaims(Game.PlayerCharacter)) {
                // The three tests run in order and the first match ends the work for that claim. A
                // claim that both targets the faction and concerns one of its systems therefore
                // yields its actions only once.
                if (claim is IClaimOnFaction && ((IClaimOnFaction)claim).ClaimedFaction == faction) {
                    foreach (var action in GetActions(claim)) {
                        yield return action;
                    }
                    continue;
                }
                else if (faction.SystemList.Any(s => claim.RelatesToControlOf(s))) {
                    foreach (var action in GetActions(claim)) {
                        yield return action;
                    }
                    continue;
                }
                else if (claim is IFactionClaim && ((IFactionClaim)claim).ClaimingFaction == faction) {
                    foreach (var action in GetActions(claim)) {
                        yield return action;
                    }
                    continue;
                }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem) {
            foreach (Claim claim in ClaimsDom.Pressing.GetChampionableClaims(Game.PlayerCharacter)) {
                // Only owning claims on this exact system count; other claim kinds are skipped
                // even if they concern the system.
                if (claim is OwningClaim && ((OwningClaim)claim).ClaimedSystem == starSystem) {
                    foreach (var action in GetActions(claim)) {
                        yield return action;
                    }
                    continue;
                }
            }
        }

        IEnumerable<ICharacterAction> GetActions(Claim claim) {
            // When the player can press the claim directly, the player is both actor and target
            // and exactly one action is yielded. The yield break stops demand targets from being
            // added as well.
            if (Game.Domains.Get<ClaimsDom>().Pressing.CanPressDirectly(claim, Game.PlayerCharacter)) {
                yield return new ChampionAction(Game, Game.PlayerCharacter, Game.PlayerCharacter, claim);
                yield break;
            }
            else {
                // Otherwise one action is made per demand target, and a claim with no demand
                // targets yields nothing.
                foreach (var t in ClaimsDom.Pressing.GetDemandTargets(claim, Game.PlayerCharacter)) {
                    yield return new ChampionAction(Game, Game.PlayerCharacter, t, claim);
                }
            }
        }
    }
}
