/*
 * A story effect that assigns a training assignment for the skill chosen in its fixed "Skill"
 * node. Its target rules match the filter's: the target must belong to the house and be enabled,
 * otherwise no assignment is produced.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Train
{
    class DoTrainAssignmentEffect : DoAssignmentEffect<TrainAssignmentFactory, Character>
    {
        private readonly StoryEnumSelectionNode<HouseRole> SkillSelector;

        public DoTrainAssignmentEffect()
        {
            AddFixedChild(SkillSelector = new StoryEnumSelectionNode<HouseRole>("Skill"));
        }

        protected override Assignment GetValidAssignment(House house, Character targetCharacter)
        {
            if (targetCharacter.House != null && targetCharacter.House == house && targetCharacter.IsEnabled)
                return TrainAssignment.Get(Game, Factory, house, targetCharacter, SkillSelector.GetSelectedItem());
            return null;
        }

        protected override string GetDescriptionScriptValidated()
        {
            // The description names the assignee as well as the target, unlike the filter's
            // description.
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Train " + TargetLink.GetDescriptionScript();
        }
    }
}
