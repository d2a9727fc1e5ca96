/*
 * An AI action node that lets an arrested character respond by requesting justice against the
 * current head of the house holding it, with a constant utility of 1.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class EscalateChargeAgainstJailor : ActionIfPossibleNode
    {
        public EscalateChargeAgainstJailor(Game game) : base(game, new ConstantValue(1))
        {
        }

        public override ICharacterAction GetAction(Dictionary<string, object> context)
        {
            Character actor = context["Actor"] as Character;
            CharacterArrest arrest = actor.Get<CharacterArrest>();
            if (arrest != null && arrest.IsUnderArrest)
            {
                // request justice against the head of the house holding us
                Character jailor = arrest.ArrestingHouse.GetCurrentHead();
                if (jailor != null)
                {
                    return new RequestJusticeAction(Game, actor, jailor);
                }
            }

            // Null means no action; it is returned when the actor is free, has no arrest
            // component, or the arresting house has no current head.
            return null;
        }
    }
}
