/*
 * Story effect that shifts the base skill level of one editor-selected role by a fixed amount for
 * every character its list link supplies, and describes the change in story text.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator  
{  
	using System.Collections.Generic;
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context;
	using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
	using Telmetra.StarDynasties.Engine.Roles;
	using Telmetra.StarDynasties.Engine.Utility;

	internal class ModifySkillLevelEffect : StoryNodeEffect  
	{
		/// <summary>
		/// Reused buffer, filled by the link on each Do and emptied afterwards.
		/// </summary>
		private List<Character> CharacterList;
		private ListLink<Character> CharacterListLink;
		private StoryEnumSelectionNode<HouseRole> Skill;
		private StoryNumberNode Amount;

		public ModifySkillLevelEffect()
		{
			this.Ordering = StoryNodeEffectOrdering.Earlier;
			this.CharacterList = new List<Character>();
			this.AddFixedChild(this.CharacterListLink = new ListLink<Character>("Character(s)"));
			this.CharacterListLink.Serialization.IdentifierName = "CharacterList";
			this.AddFixedChild(Skill = new StoryEnumSelectionNode<HouseRole>());
			this.AddFixedChild(Amount = new StoryNumberNode("Amount", 0, -1000, 1000));
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			this.CharacterListLink.Get(this.CharacterList);
			for (int i = 0; i < this.CharacterList.Count; i++)
			{
				CharacterRoles characterRoles = this.CharacterList[i].Get<CharacterRoles>();
				// Adds to the base level, not the effective level: a base of 40 with Amount -10 is
				// set to 30.
				characterRoles.SetBaseSkillLevel(Skill.GetSelectedItem(), characterRoles.GetBaseSkillLevel(Skill.GetSelectedItem()) + Amount.GetValue(), false);
			}
			// Leaves the buffer empty between runs, so no characters stay referenced and the next
			// Do starts from an empty list.
			this.CharacterList.Clear();
		}

		public override string GetDescriptionScript()
		{
			if (CharacterListLink.HasValue)
				return CharacterListLink.GetDescriptionScript().UpperFirst() + (CharacterListLink.IsList ? " get " : " gets ") + "<cv>" + Amount.GetValue().ToString("n0") + "</cv> to <info>" + Skill.GetSelectedItem().ToString() + "</info>";
			return null;
		}
	}
}
