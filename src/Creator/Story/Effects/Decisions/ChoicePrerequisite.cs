/*
 * Defines the base for decision-choice prerequisites, which report whether they are met and give a
 * coloured description. It also holds a generic form that resolves one linked context item and
 * runs it through a filter collection. Wrap chooses the success or failure colour from the met
 * state. The generic form's IsMet and GetDescriptionScript both resolve the link again on every
 * call. Closed subclasses bind the generic form to each entity type.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
	abstract class ChoicePrerequisite : StoryParentNode
	{
		protected static readonly RGBColor FailedColor = ColorLibrary.Negative;
		protected static readonly RGBColor SuccessColor = ColorLibrary.Positive;

		public abstract bool IsMet();

		public abstract string GetDescriptionScript();

		/// <summary>
		/// Builds "&lt;colour&gt;" + text + "&lt;/color&gt;". rtnStr starts as null, but string
		/// concatenation treats null as empty, so nothing precedes the opening tag.
		/// </summary>
		protected static string Wrap(string str, bool isMet)
		{
			string rtnStr = null;
			if (isMet)
			{
				rtnStr += "<" + SuccessColor.ToString() + ">";
			}
			else
			{
				rtnStr += "<" + FailedColor.ToString() + ">";
			}
			rtnStr += str;
			rtnStr += "</color>";
			return rtnStr;
		}

		public ChoicePrerequisite(string name = null, string helpInfo = null) : base(name, helpInfo)
		{
		}
	}

	abstract class ChoicePrerequisite<T> : ChoicePrerequisite where T : class
	{
		readonly Link<T> Link;
		readonly FilterCollection<T> FilterCollection;

		readonly StoryStringNode OverrideText;

		public ChoicePrerequisite() : base(null, null)
		{
			Serialization.TextKeyName = "Prereq";

			AddFixedChild(Link = new Link<T>(null, "This should be based on a Mandatory context element", false));
			AddFixedChild(FilterCollection = new FilterCollection<T>());
			
			string overrideHelpText = "If populated, this text will be shown instead of the automated prerequisite text.";
			AddFixedChild(OverrideText = new StoryStringNode(StringPropertySize.Small, true, null, "Override Text", overrideHelpText, null));
			OverrideText.Serialization.Mode = SerializationMode.TextAttribute;
		}
	
		/// <summary>
		/// An unresolved link fails outright without consulting filters. Otherwise the result is
		/// whatever the filter collection reports for the item.
		/// </summary>
		public override bool IsMet()
		{
			T linkItem = Link.Get();
			if (linkItem == null) // No need to check filters
			{
				return false;
			}
			return FilterCollection.PassesFilters(linkItem);
		}
	
		/// <summary>
		/// Checks run in order: override text first, then a failure message naming the type (for
		/// example "Could not find appropriate House"). Only when the item resolves does the link's
		/// own description appear, followed by the filters' explanation with false passed where the
		/// inverted form passes true.
		/// </summary>
		public override string GetDescriptionScript()
		{
			if (!string.IsNullOrEmpty(OverrideText.GetValue()))
			{
				return Wrap(OverrideText.GetValue(), IsMet());
			}
			else if (Link.Get() == null)
			{
				// The link just failed to resolve, so IsMet, which resolves it again, normally
				// returns false here and the failure colour is used.
				return Wrap("Could not find appropriate " + typeof(T).Name, IsMet());
			}
			else
			{
				return Link.GetDescriptionScript() + FilterCollection.GetExplanationScript(Link.Get(), false);
			}
		}
	}

	class CharacterPrerequisite : ChoicePrerequisite<Character> { }

	class HousePrerequisite : ChoicePrerequisite<House> { }

	class StarSystemPrerequisite : ChoicePrerequisite<StarSystem> { }
	
	class FactionPrerequisite : ChoicePrerequisite<Faction> { }
	
	class LeaguePrerequisite : ChoicePrerequisite<League> { }
}
