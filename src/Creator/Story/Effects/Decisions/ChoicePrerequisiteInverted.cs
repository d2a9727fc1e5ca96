/*
 * Mirror of the generic prerequisite: it is met when the linked item fails to resolve, or when the
 * resolved item fails the filter collection. Its children match the non-inverted form. Only the
 * truth test, the fallback message and the flag passed to the filter explanation differ. Closed
 * subclasses bind it to each entity type, including assignments.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
	abstract class ChoicePrerequisiteInverted<T> : ChoicePrerequisite where T : class
	{
		readonly Link<T> Link;
		readonly FilterCollection<T> FilterCollection;

		readonly StoryStringNode OverrideText;

		public ChoicePrerequisiteInverted() : base(null, null)
		{
			HelpInfo = "This prerequisite is met if it does NOT manage to resolve";
			Serialization.TextKeyName = "Prereq";

			AddFixedChild(Link = new Link<T>(null, "This should be based on a Mandatory context element", false));
			AddFixedChild(FilterCollection = new FilterCollection<T>());
			
			string overrideHelpText = "If populated, this text will be shown instead of the automated prerequisite text.";
			AddFixedChild(OverrideText = new StoryStringNode(StringPropertySize.Small, true, null, "Override Text", overrideHelpText, null));
			OverrideText.Serialization.Mode = SerializationMode.TextAttribute;
		}
	
		/// <summary>
		/// A null link counts as met without consulting filters. Otherwise the filter result is
		/// negated, so an item that passes the filters leaves this prerequisite unmet.
		/// </summary>
		public override bool IsMet()
		{
			T linkItem = Link.Get();
			if (linkItem == null) // No need to check filters
			{
				return true;
			}
			return !FilterCollection.PassesFilters(linkItem);
		}
	
		public override string GetDescriptionScript()
		{
			if (!string.IsNullOrEmpty(OverrideText.GetValue()))
			{
				return Wrap(OverrideText.GetValue(), IsMet());
			}
			else if (Link.Get() == null)
			{
				// Reached only when the link did not resolve, so IsMet normally returns true here
				// and the text takes the success colour.
				return Wrap("Inappropriate " + typeof(T).Name + " found", IsMet());
			}
			else
			{
				// Passes true to the filter explanation, where the non-inverted form passes false.
				return Link.GetDescriptionScript() + FilterCollection.GetExplanationScript(Link.Get(), true);
			}
		}
	}
	
	class CharacterPrerequisiteInverted : ChoicePrerequisiteInverted<Character> { }
	class HousePrerequisiteInverted : ChoicePrerequisiteInverted<House> { }
	class StarSystemPrerequisiteInverted : ChoicePrerequisiteInverted<StarSystem> { }
	class FactionPrerequisiteInverted : ChoicePrerequisiteInverted<Faction> { }
	class LeaguePrerequisiteInverted : ChoicePrerequisiteInverted<League> { }
	class AssignmentPrerequisiteInverted : ChoicePrerequisiteInverted<Assignment> { }
}
