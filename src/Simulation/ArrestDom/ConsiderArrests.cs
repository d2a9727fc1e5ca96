/*
 * Drives the AI's arrest decisions. For the acting character, it lists each character hosted by
 * the actor's house that the actor may arrest, stores each one in turn under TargetCharacter, and
 * passes it through a probability node to a possible ArrestAction. The chance of acting comes from
 * a utility that mixes moral comfort with the arrest crime, the actor's approval of the target,
 * and the target's security skill.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Actions;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class ConsiderArrests : ForEachSequenceNode<Character>
    {
        public ConsiderArrests(Game game) : base(game, "TargetCharacter", new ProbabilityNode(game, new ConsiderSpecificArrest(game)))
        {
        }

        protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
        {
            Character actor = context.GetCharacter("Actor");
            House actorHouse = actor.House;
            HouseCore houseCore = actorHouse.Get<HouseCore>();

            // Hosted characters without an arrest component are skipped rather than treated as
            // arrestable.
            for (int i = 0; i < houseCore.HostedCharacterList.Count; i++)
            {
                CharacterArrest arrest = houseCore.HostedCharacterList[i].Get<CharacterArrest>();
                if (arrest != null && arrest.CanBeArrestedBy(actor))
                {
                    yield return houseCore.HostedCharacterList[i];
                }
            }
        }

        private class ConsiderSpecificArrest : ActionIfPossibleNode
        {
            public ConsiderSpecificArrest(Game game) : base(game, c => new ArrestAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
            {
                ArrestDom arrestDom = Game.Domains.Get<ArrestDom>();
                // Utility starts from a constant 1 and is adjusted by the mapped moral-strength
                // comfort term, the actor's approval of the target, and a linear map of the
                // target's security-role skill.
                Utility = new MostlyDeterministic(new ConstantValue(1), new ThreePointMap(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(game, arrestDom.ArrestCrime, "Actor", "TargetCharacter"), "Actor", null, -0.2f, 0.2f, 0.6f, 3, 1f, 0.25f), -2, -1, 0, 2, 1, 0), new Simulation.Relationships.AI.AdjApprovalTo(Game, "Actor", "TargetCharacter"), new LinearMap(new SkillLevelInRoleCalc(Game, "TargetCharacter", Roles.HouseRole.Security), 0, 1, 0, -1));
            }
        }
    }
}
