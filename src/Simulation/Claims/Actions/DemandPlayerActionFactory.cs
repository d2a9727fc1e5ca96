/*
 * Builds the demand actions open to the player character: one DemandAction per claim and target
 * pair, either unscoped or scoped to a star system, house, faction or league. Each overload first
 * picks a set of claims. It then asks ClaimsDom.Pressing.GetDemandTargets for that claim's
 * targets, with the player as demander, and yields the actions lazily. Scoped overloads copy the
 * targets into a pooled list so the count is known, and pass "more than one target" as the last
 * constructor argument. The unscoped overload always passes false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions {
    internal class DemandPlayerActionFactory : PlayerActionFactory {
        /// <summary>
        /// Resolved once at construction; every overload reaches demand targets through its
        /// Pressing member.
        /// </summary>
        private readonly ClaimsDom ClaimsDom;

        public DemandPlayerActionFactory(Game game) : base(game) {
            ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
        }

        /// <summary>
        /// Covers every claim the player controls with no scope filter, streaming targets straight
        /// from GetDemandTargets without counting them.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions() {
            //get player character's claims

            CharacterClaims playerClaims = this.Game.PlayerCharacter.Get<CharacterClaims>();
            // A player character without a CharacterClaims component yields no actions rather than
            // failing.
            if (playerClaims != null)
                foreach (var claim in playerClaims.GetClaimsWhereController()) {
                    foreach (var target in ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter)) {
                        yield return new DemandAction(this.Game, this.Game.PlayerCharacter, target, claim,
                            false);
                    }
                }
        }

        /// <summary>
        /// Only controlled claims for which RelatesToControlOf reports a link to this system are
        /// offered.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem) {
            CharacterClaims playerClaims = this.Game.PlayerCharacter.Get<CharacterClaims>();
            if (playerClaims != null)
                foreach (var claim in playerClaims.GetClaimsWhereController()
                    .Where(c => c.RelatesToControlOf(starSystem))) {
                    // The using block returns the pooled list when its loop ends, or when the
                    // caller disposes the enumerator early, for example by breaking out of a
                    // foreach.
                    using (PooledList<Character> targets =
                        ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter).ToPooledList()) {
                        for (int i = 0; i < targets.Count; ++i) {
                            // The final flag is true when the claim has several targets, e.g. 3
                            // targets give three actions each flagged true, while a single target
                            // gives one action flagged false.
                            yield return new DemandAction(this.Game, this.Game.PlayerCharacter, targets[i], claim,
                                targets.Count > 1);
                        }
                    }
                }
        }

        /// <summary>
        /// There are three cases: the player's own house offers every claim of its faction; a
        /// leading house filters the player's controlled claims; any other house yields nothing.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(House house) {
            if (house == this.Game.PlayerHouse) {
                // These are faction-level claims from FactionClaims.AllClaims rather than only
                // claims the player controls, and no null check guards the component here.
                foreach (var claim in HouseExtensions.GetFaction(house).Get<FactionClaims>().AllClaims) {
                    using (PooledList<Character> targets =
                        ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter).ToPooledList()) {
                        for (int i = 0; i < targets.Count; ++i) {
                            yield return new DemandAction(this.Game, this.Game.PlayerCharacter, targets[i], claim,
                                targets.Count > 1);
                        }
                    }
                }
            }
            else if (HouseExtensions.IsLeading(house)) {
                Faction faction = HouseExtensions.GetFaction(house);
                // League conditions apply only when the house is an archon house; a null league
                // switches them off in the test below.
                League league = HouseExtensions.IsArchon(house) ? faction.League : null;
                var playerClaims = this.Game.PlayerCharacter.Get<CharacterClaims>();
                if (playerClaims != null)
                    foreach (var claim in playerClaims.GetClaimsWhereController()) {
                        // Since && binds tighter than ||, a claim matches if it names this
                        // faction, or if its current exerciser is the faction's legal leader and
                        // it relates to one of the faction's systems, or, when a league is set, if
                        // it names a league member faction or relates to a league system.
                        if (claim is IClaimOnFaction && ((IClaimOnFaction) claim).ClaimedFaction == faction ||
                            claim.CurrentExerciser == FactionExtensions.GetLegalLeader(faction) &&
                            faction.SystemList.Any(s => claim.RelatesToControlOf(s)) ||
                            league != null &&
                            (claim is IClaimOnFaction &&
                             league.FactionList.Contains(((IClaimOnFaction) claim).ClaimedFaction) ||
                             league.GetSystems().Any(s => claim.RelatesToControlOf(s)))) {
                            using (PooledList<Character> targets =
                                ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter).ToPooledList()) {
                                for (int i = 0; i < targets.Count; ++i) {
                                    yield return new DemandAction(this.Game, this.Game.PlayerCharacter, targets[i], claim,
                                        targets.Count > 1);
                                }
                            }
                        }
                    }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(Faction faction) {
            // The player's own faction offers all of that faction's claims; any other faction gets
            // the filtered path below.
            if (faction == CharacterExtensions.GetFaction(Game.PlayerCharacter)) {
                foreach (var claim in faction.Get<FactionClaims>().AllClaims) {
                    using (PooledList<Character> targets =
                        ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter).ToPooledList()) {
                        for (int i = 0; i < targets.Count; ++i) {
                            yield return new DemandAction(this.Game, this.Game.PlayerCharacter, targets[i], claim,
                                targets.Count > 1);
                        }
                    }
                }
            }
            else {
                CharacterClaims playerClaims = Game.PlayerCharacter.Get<CharacterClaims>();
                if (playerClaims != null)
                    foreach (var claim in playerClaims.GetClaimsWhereController()) {
                        // These are the same two faction tests as in the house overload, without
                        // the league part.
                        if (claim is IClaimOnFaction && ((IClaimOnFaction) claim).ClaimedFaction == faction ||
                            claim.CurrentExerciser == FactionExtensions.GetLegalLeader(faction) &&
                            faction.SystemList.Any(s => claim.RelatesToControlOf(s))) {
                            using (PooledList<Character> targets =
                                ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter).ToPooledList()) {
                                for (int i = 0; i < targets.Count; ++i) {
                                    yield return new DemandAction(this.Game, this.Game.PlayerCharacter, targets[i], claim,
                                        targets.Count > 1);
                                }
                            }
                        }
                    }
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(League league) {
            // The league's own claim list is used only when the player both belongs to this league
            // and is its archon; a non-archon member falls through to the filtered branch.
            if (league == Game.PlayerCharacter.GetLeague() && Game.PlayerCharacter.IsArchon()) {
                // A league's claims are read from its master faction.
                foreach (var claim in league.MasterFaction.Get<FactionClaims>().AllClaims) {
                    using (PooledList<Character> targets =
                        ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter).ToPooledList()) {
                        for (int i = 0; i < targets.Count; ++i) {
                            yield return new DemandAction(this.Game, this.Game.PlayerCharacter, targets[i], claim,
                                targets.Count > 1);
                        }
                    }
                }
            }
            else {
                CharacterClaims playerClaims = Game.PlayerCharacter.Get<CharacterClaims>();
                if (playerClaims != null)
                    foreach (var claim in playerClaims.GetClaimsWhereController()) {
                        // A claim matches if it names any member faction or relates to any league
                        // system; unlike the faction tests, there is no check on the current
                        // exerciser.
                        if (claim is IClaimOnFaction && league.FactionList.Contains(((IClaimOnFaction) claim).ClaimedFaction) ||
                            league.GetSystems().Any(s => claim.RelatesToControlOf(s))) {
                            using (PooledList<Character> targets =
                                ClaimsDom.Pressing.GetDemandTargets(claim, this.Game.PlayerCharacter).ToPooledList()) {
                                for (int i = 0; i < targets.Count; ++i) {
                                    yield return new DemandAction(this.Game, this.Game.PlayerCharacter, targets[i], claim,
                                        targets.Count > 1);
                                }
                            }
                        }
                    }
            }
        }
    }
}
