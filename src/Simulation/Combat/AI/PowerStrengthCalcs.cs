/*
 * Calculation nodes that turn combat map predictions into PWC values for AI decisions. Each node
 * picks its map the same way. If the faction whose view is taken is a master faction, the node
 * uses its league's LeagueCombatMap; otherwise it uses that faction's own FactionCombatMap. That
 * faction is the Actor, or the owner of the defended system for PWCWorstOnSystemFromAny. The node
 * then asks the map for an attack or defence prediction. It returns either PWC, the Actor's side,
 * or OpponentPWC, the other side. Faction and system arguments are context keys, except for the
 * fixed "Actor".
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.AI
{
    /// <summary>
    /// Scores the Actor's best attack against any system of the target faction.
    /// </summary>
    internal class PWCBestNearbySystem : CalculationNode
    {
        readonly string TargetFactionMKey;

        public PWCBestNearbySystem(string targetFactionMKey)
            : base("PWC of Actor against " + targetFactionMKey + "'s most vulnerable system") {
            TargetFactionMKey = targetFactionMKey;
        }

        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context) {
            Faction actor = context.GetFaction("Actor");
            Faction target = context.GetFaction(TargetFactionMKey);
            CombatMap pc;

            // A master faction is judged by its whole league's strength rather than its own
            // fleets.
            if (actor.IsMasterFaction()) {
                pc = actor.League.Get<LeagueCombatMap>();
            } else {
                pc = actor.Get<FactionCombatMap>();
            }

            return pc.GetMostFavourableAttackOn(target).PWC;
        }
    }

    internal class PWCSystemAttack : CalculationNode
    {
        readonly string StarMKey;

        public PWCSystemAttack(string starMKey)
            : base("PWC of Actor in the attack of " + starMKey) {
            StarMKey = starMKey;
        }

        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context) {
            Faction attacker = context.GetFaction("Actor");
            StarSystem star = context.GetStarSystem(StarMKey);
            CombatMap pc;

            if (attacker.IsMasterFaction()) {
                pc = attacker.League.Get<LeagueCombatMap>();
            } else {
                pc = attacker.Get<FactionCombatMap>();
            }

            // The map signals that it has no prediction for this star with a null StarSystem, and
            // that case scores 0.
            CombatMap.CombatPrediction attack = pc.GetAttack(star);
            if (attack.StarSystem == null) {
                return 0.0f;
            } else {
                return attack.PWC;
            }
        }
    }

    internal class PWCSystemDefense : CalculationNode
    {
        readonly string AttackerMKey, StarMKey;

        public PWCSystemDefense(string attackerMKey, string starMKey)
            : base("PWC of Actor in the defense of " + starMKey + " from " + attackerMKey) {
            AttackerMKey = attackerMKey;
            StarMKey = starMKey;
        }

        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context) {
            Faction defender = context.GetFaction("Actor");
            Faction attacker = context.GetFaction(AttackerMKey);
            StarSystem star = context.GetStarSystem(StarMKey);
            CombatMap pc;

            if (defender.IsMasterFaction()) {
                pc = defender.League.Get<LeagueCombatMap>();
            } else {
                pc = defender.Get<FactionCombatMap>();
            }

            // PWC of the Actor defending the given star against the given attacker.
            return pc.GetDefense(attacker, star).PWC;
        }
    }

    internal class PWCWorstOwnSystemFromTarget : CalculationNode
    {
        readonly string TargetFactionMKey;
        readonly bool IncludingVassals;
        /// <summary>
        /// Set only by the second constructor; whether it is null picks the single-target or
        /// multi-target branch in GetValue.
        /// </summary>
        readonly Func<Dictionary<string, object>, IEnumerable<Faction>> GetTargetFactionsDelegate;

        /// <summary>
        /// Leaves the delegate null, so GetValue reads one target faction from the context.
        /// </summary>
        public PWCWorstOwnSystemFromTarget(string targetFactionMKey, bool includingVassals)
            : base("PWC of " + targetFactionMKey + " against Actor's most vulnerable system" +
                (includingVassals ? " (including actor's vassals)" : "")) {
                TargetFactionMKey = targetFactionMKey;
                IncludingVassals = includingVassals;
            }

        public PWCWorstOwnSystemFromTarget(Func<Dictionary<string, object>, IEnumerable<Faction>> getTargetFactionsDelegate, bool includingVassals)
            : base("Best PWC from set of target factions against Actor's systems" +
                (includingVassals ? " (including actor's vassals)" : "")) {
                GetTargetFactionsDelegate = getTargetFactionsDelegate;
                IncludingVassals = includingVassals;
            }

        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context) {
            var actor = context.GetFaction("Actor");
            CombatMap pc;

            if (actor.IsMasterFaction()) {
                pc = actor.League.Get<LeagueCombatMap>();
            } else {
                pc = actor.Get<FactionCombatMap>();
            }

            if (GetTargetFactionsDelegate == null) {
                Faction target = context.GetFaction(TargetFactionMKey);

                // The second argument is null when vassals are included or the actor is not a
                // master faction; only a master faction that leaves vassals out passes itself.
                return pc.GetLeastFavourableAttackFrom(target,
                    IncludingVassals || !actor.IsMasterFaction() ? null : actor).OpponentPWC;
            } else {
                // Starting at 0 makes an empty target set score 0 and floors the result at 0. For
                // example, opponent PWCs of 0.4 and 0.7 give 0.7.
                float highest = 0.0f;

                foreach (Faction target in GetTargetFactionsDelegate(context)) {
                    var pred = pc.GetLeastFavourableAttackFrom(target,
                        IncludingVassals || !actor.IsMasterFaction() ? null : actor);

                    highest = Math.Max(highest, pred.OpponentPWC);
                }
                return highest;
            }
        }
    }

    internal class PWCWorstOnSystemFromAny : CalculationNode
    {
        readonly string StarMKey;
        /// <summary>
        /// Registered through AddParams so the flag is exposed as a named calculation parameter.
        /// </summary>
        BoolCalcParam LimitToWarOpponents;

        public PWCWorstOnSystemFromAny(string starMKey, bool limitToAtWarOpponents)
            : base() {
            StarMKey = starMKey;
            AddParams(
                LimitToWarOpponents = new BoolCalcParam("Only War", limitToAtWarOpponents)
                );
        }

        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context) {
            return LazyText.Get("PWC of most advantaged faction attacker on ", context.GetStarSystem(StarMKey));
        }

        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context) {
            StarSystem sToDefend = context.GetStarSystem(StarMKey);
            // The view is taken from the system's current owner rather than the Actor, so the
            // system must have a faction.
            Faction fToDefend = sToDefend.Faction;
            CombatMap pc;

            if (fToDefend.IsMasterFaction()) {
                pc = fToDefend.League.Get<LeagueCombatMap>();
            } else {
                pc = fToDefend.Get<FactionCombatMap>();
            }

            // In war-only mode, the result is the strongest defence threat among factions
            // considered at war with the owner, or 0 if there are none.
            if (LimitToWarOpponents.ValueAsBool) {
                var fw = fToDefend.Get<Politics.Wars.Components.FactionWars>();
                float highest = 0.0f;

                foreach (var f in fw.GetFactionsConsideredAtWarWith()) {
                    highest = Math.Max(highest, pc.GetDefense(f, sToDefend).OpponentPWC);
                }

                return highest;
            }

            // With no attacker and no excluded faction, the map returns the least favourable
            // attack on this system from any side.
            return pc.GetLeastFavourableAttackFrom(null, null, sToDefend).OpponentPWC;
        }
    }
}
