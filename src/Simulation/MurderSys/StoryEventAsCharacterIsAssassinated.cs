/*
 * Weighted story event that can fire when an assassination succeeds, before the target dies. Its
 * context keeps a non-removable related-assignment element. Each entry point stores the current
 * assignment in that element before running the base logic for the target character.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
    internal class StoryEventAsCharacterIsAssassinated : WeightedStoryEventRelatedToCharacterBase, IWeightedStoryEvent<Character, AssassinateAssignment>, IParamedStoryEvent<Character, AssassinateAssignment>
    {
        private RelatedAssignment RelatedAssignment;

        public StoryEventAsCharacterIsAssassinated()
        {
            HelpInfo = 
@"This story can be triggered when an assassination assignment succeeds, BEFORE
the target is killed. If as part of the story, you want to register that the
assassination has failed, or you want to control the manner of death in the 
event itself, simply stop the assignment as part of the event.";
            StoryNodeContext.AddNonRemovableChild(RelatedAssignment = new RelatedAssignment("Assassinate Assignment", null, "AssassinateAssignment"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            if (StoryNodeContext.NumChildren > 0)
            {
                // Re-binds the field after references change, using the context child at index 1.
                // The field becomes null if that child is not a RelatedAssignment.
                RelatedAssignment = StoryNodeContext.GetChild(1) as RelatedAssignment;
            }
        }

        public void Do(Character targetCharacter, AssassinateAssignment assignment) 
        { 
            // Set first so the story sees this assignment. The element is shared, so a later call
            // overwrites it.
            RelatedAssignment.Entity = assignment; 
            Do(targetCharacter); 
        }
        public void DoDebug(Character targetCharacter, AssassinateAssignment assignment) 
        { 
            RelatedAssignment.Entity = assignment; 
            DoDebug(targetCharacter); 
        }

        public float GetSelectionWeight(Character targetCharacter, AssassinateAssignment assignment) 
        { 
            // Weighting reads the same element, so it too is set before delegating.
            RelatedAssignment.Entity = assignment; 
            return GetSelectionWeight(targetCharacter); 
        }
    }
}
