/*
 * Story event raised for a mother with a father argument. Do and DoDebug put the father into the
 * Father context entry before running the base event for the mother. This lets story nodes refer
 * to both characters.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator
{
	class StoryEventWhenCharacterBecomesPregnant : StoryEventRelatedToCharacterBase, IParamedStoryEvent<Character,Character>
	{
		RelatedCharacter Father;
		public StoryEventWhenCharacterBecomesPregnant() : base()
		{
			Father = new RelatedCharacter("Father",null,"Father", true, true);
			StoryNodeContext.AddNonRemovableChild(Father);
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			if(StoryNodeContext.NumChildren>0)
				Father = StoryNodeContext.GetChild(1) as RelatedCharacter;
		}

		public void Do(Character mother, Character father)
		{
			Father.Entity = father;
			Do(mother);
		}

		public void DoDebug(Character mother, Character father)
		{
			Father.Entity = father;
			DoDebug(mother);
		}
	}
}
