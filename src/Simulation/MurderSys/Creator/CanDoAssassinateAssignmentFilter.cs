/*
 * Story-editor filter that checks whether a house can assign an assassination against a target.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys.Creator
{
    internal class CanDoAssassinateAssignmentFilter : CanDoAssignmentFilter<AssassinateAssignmentFactory, Character>
    {
        /// <summary>
        /// Returns null, meaning not assignable, for a null or disabled target or for the house's
        /// own current head. Otherwise it returns the factory's assignment for that house and
        /// target.
        /// </summary>
        protected override Assignment GetValidAssignment(House house, Character targetCharacter)
        {
            if(targetCharacter != null && targetCharacter.IsEnabled && targetCharacter != house.GetCurrentHead())
            {
                return AssassinateAssignment.Get(Game, Factory, house, targetCharacter);
            }
            return null;
        }

        public override string GetDescriptionScript()
        {
           return "assignable to: Assassinate " + TargetLink.GetDescriptionScript();
        }
    }
}
