/*
 * Yields a character's player actions from the assignee-driven list returned by the assignment
 * domain, which is fetched once in the constructor.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    class AssigneePlayerActionFactory : PlayerActionFactory
    {
        readonly AssignmentDom AssignmentDom;

        public AssigneePlayerActionFactory(Game game) : base(game)
        {
            AssignmentDom = Game.Domains.Get<AssignmentDom>();
        }

        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            // The list is disposed only when iteration ends or the enumerator is disposed, so
            // callers must dispose partly read sequences.
            using (var actions = AssignmentDom.GetAssigneeDrivenPlayerActions(character))
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    yield return actions[i];
                }
            }
        }
    }
}
