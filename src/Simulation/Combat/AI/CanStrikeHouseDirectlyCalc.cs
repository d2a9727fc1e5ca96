/*
 * Calculation node that scores how directly one house can strike another house's property. The
 * score is 0, 0.33, 0.67 or 1. Both houses are read from the context by key, and only a ruling
 * attacker can score above 0. The leading and archon status of each side picks the proximity
 * component that measures the attacker's reach: league, core faction or home system. The same
 * status picks which tiers of the defender's territory count. The score is taken from the closest
 * tier found nearby: the defender's home system, then its faction, then its league.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.AI
{
    internal class CanStrikeHouseDirectlyCalc : CalculationNode
    {
        /// <summary>
        /// Context keys naming the attacking and defending houses.
        /// </summary>
        readonly string AttackerMKey, DefenderMKey;

        /// <summary>
        /// With the default key, the acting house is the one being struck.
        /// </summary>
        public CanStrikeHouseDirectlyCalc(Game game, string attackerMKey, string defenderMKey = "Actor")
            : base(game) {
                AttackerMKey = attackerMKey;
                DefenderMKey = defenderMKey;
            }

        /// <summary>
        /// The bracketed legend in the name lists the four values GetValue can return.
        /// </summary>
        public override LazyText GetName(Dictionary<string, object> context) => LazyText.Get(
            "Can ", context.GetHouse(AttackerMKey), " strike the property of ", context.GetHouse(DefenderMKey), " directly? [0=no,0.33=league,0.67=faction,1=home]"
            );
        public override float GetValue(Dictionary<string, object> context) {
            // Stays 0 when either house is missing, when the attacker is not ruling, or when no
            // tier below matches.
            float val = 0.0f;

            var defender = context.GetHouse(DefenderMKey);
            var attacker = context.GetHouse(AttackerMKey);

            if (defender != null && attacker != null && attacker.IsRuling()) {
                var defenderSystem = defender.HomeSystem;
                var attackerSystem = attacker.HomeSystem;
                var defenderFaction = defenderSystem.Faction;
                var attackerFaction = attackerSystem.Faction;
                var defenderLeague = defenderFaction.League;
                var attackerLeague = attackerFaction.League;
                // A leading archon defender is scored on all three tiers. For example, a
                // non-archon leading attacker whose faction proximity reaches the defender's
                // league but not its faction or home system scores 0.33.
                if (defender.IsLeading()) {
                    if (defender.IsArchon()) {

                        if (attacker.IsLeading()) {
                            if (attacker.IsArchon()) {
                                // The attackers power is measured at the league as a whole, as is the defenders strength
                                var proximity = attackerLeague.Get<LeagueProximity>();
                                if (proximity.IsNearbyTo(defenderSystem)) {
                                    val = 1.0f;
                                } else if (proximity.IsNearbyTo(defenderFaction)) {
                                    val = 0.67f;
                                } else if (proximity.IsNearbyTo(defenderLeague)) {
                                    val = 0.33f;
                                }
                            } else {
                                // The attackers power is measured purely based on the core faction,
                                //  whereas the defending strength is measured at the league as a whole
                                var proximity = attackerFaction.Get<FactionProximity>();
                                if (proximity.IsNearbyTo(defenderSystem)) {
                                    val = 1.0f;
                                } else if (proximity.IsNearbyTo(defenderFaction)) {
                                    val = 0.67f;
                                } else if (proximity.IsNearbyTo(defenderLeague)) {
                                    val = 0.33f;
                                }
                            }
                        } else {
                            // The attackers power is measured at the system level entirely, as is the defenders strength
                            var proximity = attackerSystem.Get<StarProximity>();
                            if (proximity.IsNearbyTo(defenderSystem)) {
                                val = 1.0f;
                            } else if (proximity.IsNearbyTo(defenderFaction)) {
                                val = 0.67f;
                            } else if (proximity.IsNearbyTo(defenderLeague)) {
                                val = 0.33f;
                            }
                        }
                    } else {
                        // A leading defender that is not an archon has no league tier, so only 1
                        // or 0.67 can be scored here.
                        if (attacker.IsLeading()) {
                            if (attacker.IsArchon()) {
                                // The attackers power is measured at the league as a whole, as is the defenders strength
                                var proximity = attackerLeague.Get<LeagueProximity>();
                                if (proximity.IsNearbyTo(defenderSystem)) {
                                    val = 1.0f;
                                } else if (defenderFaction.League == attackerLeague || proximity.IsNearbyTo(defenderFaction)) {
                                    val = 0.67f;
                                }
                            } else {
                                // The attackers power is measured purely based on the core faction,
                                //  whereas the defending strength is measured at the league as a whole
                                var proximity = attackerFaction.Get<FactionProximity>();
                                if (proximity.IsNearbyTo(defenderSystem)) {
                                    val = 1.0f;
                                } else if (proximity.IsNearbyTo(defenderFaction)) {
                                    val = 0.67f;
                                }
                            }
                        } else {
                            // The attackers power is measured at the system level entirely, as is the defenders strength
                            var proximity = attackerSystem.Get<StarProximity>();
                            if (proximity.IsNearbyTo(defenderSystem)) {
                                val = 1.0f;
                            } else if (proximity.IsNearbyTo(defenderFaction)) {
                                val = 0.67f;
                            }
                        }
                    }
                } else {
                    // A defender that is not leading has no partial tiers; the result is either 1
                    // or 0.
                    if (attacker.IsLeading()) {
                        if (attacker.IsArchon()) {
                            // The attackers power is measured at the league as a whole, but the defenders strength
                            // is purely based on its core faction
                            if (defenderFaction == attackerFaction) {
                                val = 1.0f;
                            } else if (defenderSystem.Get<StarProximity>().NearbyFactionList.Any(f => f != defenderFaction && f.League == attackerLeague)) {
                                val = 1.0f;
                            } else if (defenderSystem.Get<StarProximity>().IsNearbyTo(attackerLeague)) {
                                // Reaching the defender's home system from anywhere in the
                                // attacker's league also scores 1.
                                return 1.0f;
                            }
                        } else {
                            // A leading attacker that is not an archon needs a shared faction, or
                            // faction-level proximity to the defender's home system.
                            if (defenderFaction == attackerFaction || (attackerFaction.Get<FactionProximity>().IsNearbyTo(defenderSystem))) {
                                val = 1.0f;
                            }
                        }
                    } else {
                        // An attacker that is not leading only reaches through its home system's
                        // own neighbourhood.
                        if (attackerSystem.Get<StarProximity>().IsNearbyTo(defenderSystem)) {
                            val = 1.0f;
                        }
                    }
                }
            }

            return val;
        }
    }
}
