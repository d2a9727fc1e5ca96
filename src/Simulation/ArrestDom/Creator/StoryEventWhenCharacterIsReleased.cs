/*
 * A story event fired when a character is released, carrying two extra context entries: the
 * arresting house and a blamed character. The constructor adds both to the story context.
 * OnRefsUpdated re-points the fields at the context's children by position. Do and DoDebug fill
 * both entries before running the base event for the character, so the event's context sees the
 * values passed for this release.
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator
{
    internal class StoryEventWhenCharacterIsReleased : StoryEventRelatedToCharacterBase, 
                                                        IParamedStoryEvent<Character, House, Character>
    {
        private RelatedHouse ArrestingHouse;
        private RelatedCharacter BlamedCharacter;

        public StoryEventWhenCharacterIsReleased() : base()
        {
            // The two entries are added in this order, and OnRefsUpdated relies on it when it
            // reads them back by index.
            ArrestingHouse = new RelatedHouse("Arresting House", (string)null, "ArrestingHouse", true, true);
            StoryNodeContext.AddNonRemovableChild(ArrestingHouse);
            BlamedCharacter = new RelatedCharacter("Blamed Character", (string)null, "BlamedCharacter", false, false);
            StoryNodeContext.AddNonRemovableChild(BlamedCharacter);
        }

        /// <summary>
        /// After references are refreshed, the fields are bound again to whatever sits at child
        /// positions 1 and 2. This assumes one child precedes ArrestingHouse and the order is
        /// unchanged; a child of the wrong type makes the field null through "as".
        /// </summary>
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            if(StoryNodeContext.NumChildren > 0)
            {
                ArrestingHouse = StoryNodeContext.GetChild(1) as RelatedHouse;
                BlamedCharacter = StoryNodeContext.GetChild(2) as RelatedCharacter;
            }
        }

        /// <summary>
        /// The entities are assigned before Do(character) runs, so the event fires with this
        /// release's house and blamed character rather than those of an earlier call.
        /// </summary>
        public void Do(Character character, House arrestingHouse, Character blamedCharacter)
        {
            ArrestingHouse.Entity = arrestingHouse;
            BlamedCharacter.Entity = blamedCharacter;
            Do(character);
        }

        /// <summary>
        /// Same ordering as Do, but runs the base debug path.
        /// </summary>
        public void DoDebug(Character character, House arrestingHouse, Character blamedCharacter)
        {
            ArrestingHouse.Entity = arrestingHouse;
            BlamedCharacter.Entity = blamedCharacter;
            DoDebug(character);
        }
    }
}
