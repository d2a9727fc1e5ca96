/*
 * A story filter that produces a training assignment when the house may train the target in the
 * skill picked by its fixed "Skill" child node. It returns null unless the target belongs to the
 * filtering house and is enabled.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Train
{
    class CanDoTrainAssignmentFilter : CanDoAssignmentFilter<TrainAssignmentFactory, Character>
    {
        private readonly StoryEnumSelectionNode<HouseRole> SkillSelector;

        public CanDoTrainAssignmentFilter()
        {
            // The skill selector is a fixed child, so every filter of this kind carries exactly
            // one "Skill" choice.
            AddFixedChild(SkillSelector = new StoryEnumSelectionNode<HouseRole>("Skill"));
        }

        protected override Assignment GetValidAssignment(House house, Character targetCharacter)
        {
            // A character with no house fails the first test before the house comparison runs.
            if (targetCharacter.House != null && targetCharacter.House == house && targetCharacter.IsEnabled)
                return TrainAssignment.Get(Game, Factory, house, targetCharacter, SkillSelector.GetSelectedItem());
            return null;
        }

        public override string GetDescriptionScript()
        {
            return "assignable to: Train " + TargetLink.GetDescriptionScript();
        }
    }
}
