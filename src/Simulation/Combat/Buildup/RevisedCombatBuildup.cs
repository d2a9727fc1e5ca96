/*
 * Runs the pre-battle buildup. It assigns personnel, builds one fleet per side, wraps both fleets
 * in a combat plan, drives a pooled buildup controller over that plan and then returns the plan.
 * It also owns the helpers that other buildup code reaches through the combat domain: join
 * requests, the betray-surprise manager, mercenary hiring and the action-selection AI. CanRetreat
 * holds the retreat rule for either side.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.JoinRequest;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    public class RevisedCombatBuildup
    {
        private readonly Game Game;

        private readonly CombatDom CombatDom;

        private readonly WarDom WarDom;

        internal CombatJoinRequestManager JoinRequest { get; private set; }

        internal CombatSurpriseManager BetraySurprise { get; private set; }

        internal MercenaryHire MercenaryHire { get; private set; }

        internal BuildupActionSelectionAI AI { get; private set; }

        public event Action<CombatBuildupController> CombatBuildupStarted;

        internal RevisedCombatBuildup(Game game)
        {
            Game = game;
            CombatDom = Game.Domains.Get<CombatDom>();
            WarDom = Game.Domains.Get<WarDom>();
            JoinRequest = new CombatJoinRequestManager(Game);
            BetraySurprise = new CombatSurpriseManager(Game);
            MercenaryHire = new MercenaryHire(Game);
            AI = new BuildupActionSelectionAI(Game);
        }

        internal CombatPlan Do(CombatContext context)
        {
            var attackingUIHouseData = new FleetHouseData(context.AttackingHouse);
            // Attacker personnel are always assigned here. Defender personnel are assigned here
            // only when the attacker has no starting surprise. With surprise, a post-surprise
            // assignment update is queued on the controller instead.
            CombatDom.AssignPersonnel.Assign(context.StarSystem, attackingUIHouseData, context.AttackingHouse, context.DefendingHouse, true, context.AttackerStartsWithSurprise);
            var defendingUIHouseData = new FleetHouseData(context.DefendingHouse);
            if (!context.AttackerStartsWithSurprise)
            {
                CombatDom.AssignPersonnel.Assign(context.StarSystem, defendingUIHouseData, context.DefendingHouse, context.AttackingHouse, false, false);
            }

            var attackingFleet = new Fleet(Game, attackingUIHouseData.House, attackingUIHouseData.Commander,
                context.StarSystem, true);
            var defendingFleet = new Fleet(Game, defendingUIHouseData.House, defendingUIHouseData.Commander,
                context.StarSystem, false);

            // The leader of a ruling house is removed as a participant in its own fleet.
            if (context.AttackingHouse.IsRuling())
            {
                attackingFleet.RemoveLeaderAsParticipant();
            }
            if (context.DefendingHouse.IsRuling())
            {
                defendingFleet.RemoveLeaderAsParticipant();
            }

            var plan = new CombatPlan(Game, context, attackingFleet, defendingFleet);

            // Without starting surprise, the attacking side is marked as having lost surprise
            // before the buildup runs.
            if (!context.AttackerStartsWithSurprise)
            {
                plan.AttackingPlan.LostSurprise();
            }

            // The controller is disposed when the using block ends, but the plan outlives it and
            // is returned.
            using (var controller = CombatBuildupController.Get(plan))
            {
                if (context.AttackerStartsWithSurprise)
                {
                    controller.QueuePostSurpriseAction(() => CombatDom.AssignPersonnel.AssignCharacterPostSurpriseUpdate(plan));
                }

                // The started event fires only when the player leads a fleet, and it fires before
                // the controller runs. Do is told whether any handler is subscribed.
                if (controller.IsPlayerFleetLeader)
                {
                    if (CombatBuildupStarted != null)
                    {
                        CombatBuildupStarted(controller);
                    }
                }
                controller.Do(CombatBuildupStarted != null);
            }

            return plan;
        }

        /// <summary>
        /// Checks whether the specified fleet can still retreat
        /// Attackers can always retreat, defenders can only retreat if they're not in their homesystem
        /// </summary>
        internal bool CanRetreat(CombatPlanForSide plan)
        {
            // Compares the home system of the fleet's leading house with the combat's system. For
            // example, a defender whose home is X can't retreat from a fight at X but can retreat
            // from one at Y.
            return plan.IsAttacker || (plan.Fleet.FleetLeadingHouse.HomeSystem != plan.CombatContext.StarSystem);
        }
    }
}
