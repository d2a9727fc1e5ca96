/*
 * Offers a fleet leader the chance to buy mercenary strength with personal wealth at a fixed price
 * of 2.5 wealth per strength unit. Do builds one decision with a refuse choice and up to three
 * purchase sizes. AI weights favour fighting at home, a large gain in win probability, and keeping
 * more wealth. The chosen purchase calls HireMercenaries, which adds the strength to the fleet and
 * reports it.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic
{
    class MercenaryHire
    {
        readonly Game Game;
        readonly EconomyDom Economy;
        readonly CombatDom Combat;

        public MercenaryHire(Game game)
        {
            Game = game;
            Economy = Game.Domains.Get<EconomyDom>();
            Combat = Game.Domains.Get<CombatDom>();
        }

        /// <summary>
        /// Needs strictly more wealth than one unit's price: exactly 2.5 wealth does not qualify.
        /// </summary>
        public bool CanHire(CombatPlanForSide plan)
        {
            return plan.Fleet.FleetLeader.Get<CharacterEconomy>().Wealth > MercenaryCostPerUnit;
        }
        
        public FleetStrength GetMaxAdditionalStrength(CombatPlanForSide plan)
        {
            // Strength if all wealth were spent: 20 wealth gives 8 units.
            return new FleetStrength(plan.Fleet.FleetLeader.Get<CharacterEconomy>().Wealth / MercenaryCostPerUnit);
        }

        static float MercenaryCostPerUnit = 2.5f;

        static ICalculationNode HireMercenariesDecisionRefuseWeight = new ConstantValue(1);

        /// <summary>
        /// The weight is a product of three factors. Fighting in the actor's own system gives 10,
        /// elsewhere 1. A gain in win probability from 0 to 1 maps to 0 to 5, so a choice that
        /// changes nothing gets weight 0. The share of wealth kept, from 0 to 1, maps to 0.5 to 1.
        /// </summary>
        static readonly ICalculationNode HireMercenariesDecisionAcceptWeight = new Multiply
        {
            new IfThenElse(c => c.GetStarSystem("Actor") == c.GetStarSystem("CombatStarSystem"),
                    new ConstantValue("My Home System", 10 ),
                    new ConstantValue("NOT My Home System", 1)),
            new LinearMapClamp(new GetValueCalc("Impact on battle", "Impact"), 0,1,0, 5),
            new LinearMapClamp(new GetValueCalc("Portion of my wealth I will retain", "PortionWealthRemaining"), 0,1, 0.5f, 1)
        };

        public void Do(CombatPlanForSide plan)
        {
            CombatDom combat = Game.Domains.Get<CombatDom>();
            float wealth = plan.Fleet.FleetLeader.Get<CharacterEconomy>().Wealth;

            if (wealth > MercenaryCostPerUnit)
            {
                EventUpdate update = combat.CreatePlanUpdate("Combat.HireMercenariesDecisionUpdate", plan, MinimumImportance.Medium, true);

                var choices = new System.Collections.Generic.List<DecisionChoice>();

                // Weight nodes are appended in step with the choices, refuse first, so each weight
                // pairs with the choice at the same position.
                var list = new System.Collections.Generic.List<ICalculationNode> {HireMercenariesDecisionRefuseWeight};
                choices.Add(new DecisionChoice(Game, "Combat.HireMercenaries.RefuseChoice", () => { },
                    new DecisionChoice.Config{ SuggestedInfoList = new System.Collections.Generic.List<SuggestedInfo>{ new SuggestedInfo(plan.Fleet.FleetLeader.House, typeof(Simulation.EconomySys.AccountsPanel)) }}));

                var totalStrength = plan.Fleet.ProjectedStrength;
                var oppTotalStrength = plan.OpponentFleet.ProjectedStrength;
                var purchasedUnitsList = new System.Collections.Generic.List<float>();
                // The amounts are wealth to spend, not units. For example, 20 wealth offers 5, 10
                // and 20 (2, 4 and 8 strength). With 6 wealth the quarter (1.5) is below the
                // price, so only 3 and 6 are offered.
                if (wealth / 4 >= MercenaryCostPerUnit) purchasedUnitsList.Add(wealth / 4);
                if (wealth / 2 >= MercenaryCostPerUnit) purchasedUnitsList.Add(wealth / 2);
                purchasedUnitsList.Add(wealth);

                foreach (float purchasedUnits in purchasedUnitsList)
                {
                    FleetStrength mercFleetSize = new FleetStrength(purchasedUnits / MercenaryCostPerUnit);
                    // Impact is the gain in estimated win probability from adding this purchase to
                    // the current projected strengths.
                    float impactOnBattle = Simulation.Combat.CombatResolution.CombatPrediction.EstimateProbWinCombat(totalStrength + mercFleetSize, oppTotalStrength)
                        - Simulation.Combat.CombatResolution.CombatPrediction.EstimateProbWinCombat(totalStrength, oppTotalStrength);
                    
                    list.Add(HireMercenariesDecisionAcceptWeight);
                    // ExtendContext feeds the accept weight: spending all wealth makes
                    // PortionWealthRemaining 0, and CombatStarSystem is compared with the actor's
                    // system.
                    choices.Add(new DecisionChoice(Game, "Combat.HireMercenaries.AcceptChoice", () => HireMercenaries(plan, mercFleetSize), 
                        new DecisionChoice.Config
                        {
                            ParameterDictionary = new System.Collections.Generic.Dictionary<string, object>{ { "MercFleetSize", mercFleetSize.AsNonDefaultText() } }, 
                            Cost = new Actions.Cost(0, purchasedUnits), 
                            ExtendContext = new RefList() { { "PortionWealthRemaining", (wealth - purchasedUnits) / wealth }, { "Impact", impactOnBattle }, { "CombatStarSystem", plan.Fleet.Location } },
                            SuggestedInfoList = new System.Collections.Generic.List<SuggestedInfo> { new SuggestedInfo(plan.Fleet.FleetLeader.House, typeof(Simulation.EconomySys.AccountsPanel)) }
                        }));
                }

                var decision = new Decision(plan.Fleet.FleetLeader, list);
                foreach (var choice in choices) decision.AddChoice(choice);
                Game.Events.CloseAsDecision(update, decision, false);
            }
        }

        /// <summary>
        /// Adds the purchased strength to the fleet and posts a high-importance update naming the
        /// amount.
        /// </summary>
        public void HireMercenaries(CombatPlanForSide plan, FleetStrength amount)
        {
            plan.Fleet.AddMercenaryStrength(amount);
            EventUpdate update = Combat.CreatePlanUpdate("Combat.HiredMercenariesUpdate", plan, MinimumImportance.High, true);
            update.SetParameter("MercFleetSize", amount);
            Game.Events.CloseUpdate(update);
        }
    }
}
