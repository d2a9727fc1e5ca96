/*
 * Charges a fleet leader for mercenary units and adds their strength to that leader's fleet. The
 * constructor resolves the combat domain once and throws if it is missing. Hire rejects counts of
 * zero or less, prices the units and checks that the leader can pay before paying. It then adds
 * the strength, logs the hire and passes the hire on to the betray-surprise manager.
 */
using System;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup
{
    /// <summary>
    /// Implements the hiring of mercenary units by the player.
    /// </summary>
    class MercenaryHire
    {
        public static readonly FleetStrength UnitStrength = new FleetStrength(4, 4, 4);
        public static readonly Cost UnitCost = Cost.Money_Small;

        public static readonly Cost AttackerActionCost = new Cost(1, 0);

        private readonly Game Game;
        private readonly CombatDom CombatDom;

        public MercenaryHire(Game game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            Game = game;
            CombatDom = Game.Domains.Get<CombatDom>();
            if (CombatDom == null)
            {
                throw new InvalidOperationException("Cannot find CombatDom");
            }
        }

        public void Hire(CombatBuildupController buildup, CombatPlanForSide planForSide, int units)
        {
            if (units <= 0)
            {
                throw new ArgumentException("Cannot hire 0 or less mercenary units");
            }

            // The price grows linearly with the number of units, and an attacker also pays the
            // action cost once. For example, 3 units for an attacker cost three small money costs
            // plus AttackerActionCost.
            var cost = UnitCost*units;
            if (planForSide.IsAttacker)
            {
                cost += AttackerActionCost;
            }

            // Checking first means that a failed hire throws without charging the leader or adding
            // any strength.
            if (!cost.CanPay(planForSide.Fleet.FleetLeader))
            {
                throw new InvalidOperationException(planForSide.Fleet.FleetLeader + " cannot pay the cost of " + units +
                                                    " mercenary units");
            }

            cost.Pay(planForSide.Fleet.FleetLeader);
            planForSide.Fleet.AddMercenaryStrength(UnitStrength*units);
            // The log records the strength as the fleet computes it for the added units, not the
            // raw UnitStrength times units.
            buildup.OnBuildupEventLogged(planForSide.IsAttacker, true, "Combat.BuildupLog.HiredMercs",
                planForSide.Fleet.FleetLeader, planForSide.Fleet.CalculateEffectiveMercenaryStrength(UnitStrength*units));

            // This runs last, after the strength has been added and logged.
            CombatDom.RevisedCombatBuildup.BetraySurprise.HiredMercenaries(buildup, planForSide);
        }
    }
}
