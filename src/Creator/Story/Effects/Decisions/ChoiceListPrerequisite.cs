/*
 * A prerequisite that checks either that a linked context list holds enough elements or that a
 * single linked item resolves, and builds the coloured text shown for it. A ListLink picks the
 * target, a number node holds the required minimum, and an optional override string replaces the
 * generated text. The closed subclasses at the end bind it to each entity type.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
	abstract class ChoiceListPrerequisite<T> : ChoicePrerequisite where T : class
	{
		readonly ListLink<T> Link;
		readonly StoryNumberNode MinElements;
	
		readonly StoryStringNode OverrideText;

		public ChoiceListPrerequisite() : base(null, null)
		{
			Serialization.TextKeyName = "Prereq";

			string abilityHelp = "Make sure that the matcher you select here, and the previously chained \r\n" + 
				"matacher, are marked as available to text";
			AddFixedChild(Link = new ListLink<T>(null, abilityHelp, false));
			AddFixedChild(MinElements = new StoryNumberNode("Min Elements", 1f, 1f, 100f));

			string overrideHelpText = "If populated, this text will be shown instead of the automated prerequisite text.";
			AddFixedChild(OverrideText = new StoryStringNode(StringPropertySize.Small, true, null, "Override Text", overrideHelpText, null));
			OverrideText.Serialization.Mode = SerializationMode.TextAttribute;
		}
	
		/// <summary>
		/// For a list link, the minimum is rounded to an integer before comparing, so 2.6 requires
		/// 3 items and 2.5 (banker's rounding) requires 2. For a non-list link only resolution
		/// counts, and the minimum is ignored.
		/// </summary>
		public override bool IsMet()
		{
			if (Link.IsList)
			{
				return Link.NumItems >= (int)Math.Round(MinElements.GetValue());
			}
			return Link.HasValue;
		}
	
		/// <summary>
		/// Override text takes priority over generated text. In either case only the leading phrase
		/// is coloured by IsMet, and the link's explanation is appended after the closing colour
		/// tag.
		/// </summary>
		public override string GetDescriptionScript()
		{
			if (!string.IsNullOrEmpty(OverrideText.GetValue()))
			{
				return Wrap(OverrideText.GetValue(), IsMet());
			}
			else if (Link.IsList)
			{
				int minElements = (int)Math.Round(MinElements.GetValue());
				// Singular wording for a minimum of one. The non-list branch below reuses the same
				// phrase.
				if (minElements == 1)
				{
					return Wrap("Need at least <v>" + "1" + "</v> element in: ", IsMet()) + Link.GetExplanationScript();
				}
				else
				{
					return Wrap("Need at least <v>" + minElements.ToString() + "</v> elements in: ", IsMet()) + Link.GetExplanationScript();
				}
			}
			else
			{
				return Wrap("Need at least <v>" + "1" + "</v> element in: ", IsMet()) + Link.GetExplanationScript();
			}
		}
	}

	class CharacterListPrerequisite : ChoiceListPrerequisite<Character> { }

	class HouseListPrerequisite : ChoiceListPrerequisite<House> { }

	class StarSystemListPrerequisite : ChoiceListPrerequisite<StarSystem> { }
	
	class FactionListPrerequisite : ChoiceListPrerequisite<Faction> { }
	
	class LeagueListPrerequisite : ChoiceListPrerequisite<League> { }
}
