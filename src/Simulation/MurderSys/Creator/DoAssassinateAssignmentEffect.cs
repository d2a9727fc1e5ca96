/*
 * Story-editor effect that assigns a house's agent to assassinate a target. It uses the same
 * target checks as the matching filter.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys.Creator
{
    internal class DoAssassinateAssignmentEffect : DoAssignmentEffect<AssassinateAssignmentFactory, Character>
    {
        /// <summary>
        /// Returns null, which stops the effect, for a null or disabled target or for the house's
        /// current head.
        /// </summary>
        protected override Assignment GetValidAssignment(House house, Character targetCharacter)
        {
            if (targetCharacter != null && targetCharacter.IsEnabled && targetCharacter != house.GetCurrentHead())
            {
                return AssassinateAssignment.Get(Game, Factory, house, targetCharacter);
            }
            return null;
        }

        protected override string GetDescriptionScriptValidated()
        {
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Assassinate " + TargetLink.GetDescriptionScript();
        }
    }
}
