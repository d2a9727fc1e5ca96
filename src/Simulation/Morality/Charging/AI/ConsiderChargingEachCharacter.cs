/*
 * Drives the AI's decision to press charges, one known character at a time. GetElements keeps the
 * actor's known characters that ChargingDom allows the AI to request justice against.
 * ModifyContext then writes CharacterToCharge, CrimesStrength and ChargeStrength into the shared
 * context. The nested ChargeSpecificCharacter reads those keys to weight a RequestJusticeAction.
 * So ModifyContext must fill the keys before that node's utility is evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI
{
    class ConsiderChargingEachCharacter : ForEachSequenceNode<Character>
    {
        private ChargingDom Charging;
        private MoralityDom Morality;

        /// <summary>
        /// The base is given the key TargetCharacter, which ModifyContext reads back. The child
        /// node wraps ChargeSpecificCharacter in a ProbabilityNode.
        /// </summary>
        public ConsiderChargingEachCharacter(Game game, ICalculationNode utility) : base(game, utility, "TargetCharacter", new ProbabilityNode(game, new ChargeSpecificCharacter(game)))
        {
            Charging = Game.Domains.Get<ChargingDom>();
            Morality = Game.Domains.Get<MoralityDom>();
        }

        protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
        {
            var character = context.GetCharacter("Actor");
            return character.KnownCharacterList.Where(c => Charging.CanRequestJusticeAgainstAI(character, c));
        }

        protected override void ModifyContext(Dictionary<string, object> context, Character element)
        {
            var actor = context.GetCharacter("Actor");
            var target = context.GetCharacter("TargetCharacter");
            // The head of the house chosen by GetHouseToCharge is the one the charge is brought
            // before. RequestJusticeAction computes the same value for its text and suggested
            // info.
            var charger = Charging.GetHouseToCharge(actor, element).GetCurrentHead();
            context["CharacterToCharge"] = charger;

            // Grievance strengths are summed with their signs and only the total is made absolute.
            // For example, strengths 0.5 and -1.5 sum to -1, so CrimesStrength is 1.
            float strength = 0;
            using (var grievances = Morality.GetCrimesThatCanBePunished(target, actor, charger))
                for (int i = 0; i < grievances.Count; i++)
                    strength += grievances[i].Strength;
            context["CrimesStrength"] = Math.Abs(strength);

            //Get Strength of Opposing Charges
            if (actor.IsRuler()) {
                var houseCharging = actor.House.Get<Charging.Components.HouseCharging>();
                float ChargeStrength = houseCharging == null ? 0f : houseCharging.ChargeResponsibleForList.Where(c => c.Criminal == target).Sum(c => c.Strength);
                context["ChargeStrength"] = Math.Min(strength, ChargeStrength);
            }
            else
                context["ChargeStrength"] = 0f;
        }

        /// <summary>
        /// Turns the context values into the chance of issuing a RequestJusticeAction from Actor
        /// against TargetCharacter.
        /// </summary>
        class ChargeSpecificCharacter : ActionIfPossibleNode
        {
            public ChargeSpecificCharacter(Game game) : base(game, (c) => new RequestJusticeAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
            {
                base.Utility = new Heuristics.ProbFromMTTH(1.0f,
                    new IfThenElse((c) => (float)c["ChargeStrength"] == 0,
                        new ThreePointMapClamp("Considering to charge against a personal crime", new AdjApprovalTo(game, "Actor", "TargetCharacter"), -1.0f, 0.0f, 1f, 1f, 5.0f, 1000f),                            
                        new ThreePointMapClamp("Considering to escalate / delegate a charge", new AdjApprovalTo(game, "Actor", "TargetCharacter"), -1.0f, 0.0f, 1f, 1f, 5.0f, 50f)),
                    new TraitToMultiplier<Honorable>(game, "Actor", 0.5f),
                    new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "TargetCharacter", false), 0f, 0.85f, 1f, 4),
                    new LinearMapClamp(new AdjSumMutualApprovals(game, "Actor", "CharacterToCharge"), -1f, 0f, 10, 1),
                    new LinearMapClamp(new GetValueCalc("Seriousness of crimes", "CrimesStrength"), 0f, 2, 1f, 0.01f),
                    new LinearMapClamp(new GetValueCalc("Escalate/delegate charges", "ChargeStrength"), 0f, 2, 1f, 0.01f)
                );
            }
        }
    }
}
